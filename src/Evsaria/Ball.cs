/*
 * Drives the player ball. It caps the ball's speed, raises static lifecycle events, and runs a
 * limited-use sideways thruster that recharges over time. It also keeps a queue of child
 * BallModifier power-ups; the head of m_ModifierActiveQueue decides the speed cap, trail, KO,
 * wrecking-ball and invincible states, while teleport status is checked across the whole queue.
 * Pins, cannon shots, Ko and AttemptUsePowerup add modifiers. A modifier leaves the queue when its
 * FinishedEvent names this ball, and the new head is then triggered. While captured by a Toy, the
 * ball follows player-controlled positions, cannot thrust and has its thruster uses refilled.
 */
using System.Collections.Generic;

using Lanviria;

using UnityEngine;

namespace Evsaria
{
    public class Ball : MonoBehaviour
    {
        public delegate void BallEventHandler<T>(T args_);
        
        /// <summary>
        /// These events are static, so subscribers hear every Ball; EventArgsBall carries the
        /// sending ball.
        /// </summary>
        public static event BallEventHandler<EventArgsBall>     SpawnEvent;
        public static event BallEventHandler<EventArgsBall>     DeathEvent;
        public static event BallEventHandler<EventArgsBall>     ThrusterUsedEvent;
        public static event BallEventHandler<EventArgsBall>     ThrusterEmptyEvent;
        public static event BallEventHandler<EventArgsBall>     ThrusterRechargedEvent;
        public static event BallEventHandler<EventArgsBall>     ReleaseCaptureEvent;

        private Toy             m_CapturerToy;
                                
        /// <summary>
        /// Can be true with no capturer, because the isCaptured setter changes only this flag.
        /// </summary>
        private bool            m_IsCaptured;
        private bool            m_IsDying;
                                
        private CircleCollider2D m_CircleCollider;
                                
        [SerializeField]        
        private GameObject      m_VisualsGob;
        [SerializeField]
        private GameObject      m_VisualsEyeLeftGob;
        [SerializeField]
        private GameObject       m_VisualsEyeRightGob;

        [SerializeField]
        private float           m_ThursterHorzUpFudgeAngle = 10.0f;

        [SerializeField]
        private bool            m_ThrusterKeepVisualsLevel = true;

        [SerializeField]        
        private float           m_ThrusterForce = 3300.0f;
        [SerializeField]        
        private float           m_ThrusterDuration = 0.1f;
        [SerializeField]        
        private int             m_ThrusterMaxUses = 4;
        [SerializeField]        
        private float           m_ThrusterRechargeDuration = 1.0f;
        
        /// <summary>
        /// Unit direction chosen by DoThruster, tilted upward from horizontal; Update reads only
        /// its x sign to orient the flame.
        /// </summary>
        private Vector2         m_ThrusterDirection;
        /// <summary>
        /// Seconds of flame left. It drives only the visuals, since the push itself is a single
        /// AddForce in DoThruster.
        /// </summary>
        private float           m_ThrusterTimer;
        /// <summary>
        /// Uses left, starting full in Awake and never above m_ThrusterMaxUses.
        /// </summary>
        private int             m_ThrusterUses;
        /// <summary>
        /// Countdown to the next single recharge; DoThruster resets it on every successful use.
        /// </summary>
        private float           m_ThrusterRechargeTimer;
        [SerializeField]        
        private GameObject      m_VisualsThrusterGob;
        [SerializeField]        
        private GameObject      m_VisualsWallCollisionGob;
        [SerializeField]        
        private GameObject      m_VisualsFireTrailGob;
        
        [SerializeField]
        private float           m_SpeedMax = 40.0f;
        /// <summary>
        /// Speed above which the fire trail is shown in Update; exposed through
        /// breakSpeedThreshold.
        /// </summary>
        private float           m_BreakSpeedThreshold = 12.5f;
        
        private float           m_SpeedCurrent;
        private Vector3         m_LastPosition;
        
        /// <summary>
        /// Index 0 is the leading modifier. The same modifier instance can appear more than once,
        /// and IndexOf and RemoveAt then act on its first entry.
        /// </summary>
        private List<BallModifier>  m_ModifierActiveQueue = new List<BallModifier>(1);
        private BallModifier[]      m_Modifiers;
        /// <summary>
        /// Running count of white pins; it is never reset here.
        /// </summary>
        private int                 m_ModifierNumPinsCollected;
        private int                 m_ModifierNumPinsRequired = 1;
        
        [SerializeField]
        private string              m_SfxWallImpact;
        [SerializeField]
        private string              m_SfxCollectorImpact;
        [SerializeField]
        private string              m_SfxThrusterFull;
        [SerializeField]
        private string              m_SfxThrusterLow;
        [SerializeField]
        private string              m_SfxThrusterEmpty;
        [SerializeField]
        private string              m_SfxDeathFall;

        /// <summary>
        /// Counts overlapping slingshot ranges, so leaving one of two keeps isInSlingshotRange
        /// true.
        /// </summary>
        private int                 m_NumSlingshotsInRange;

        public Toy capturerToy
        {
            get { return m_CapturerToy; }
            // Setting a non-null toy marks the ball captured and null releases it, without raising
            // ReleaseCaptureEvent.
            set
            {
                m_CapturerToy = value;
                m_IsCaptured = m_CapturerToy != null;
            }
        }

        public bool isCaptured
        {
            get { return m_IsCaptured; }
            set { m_IsCaptured = value; }
        }

        public bool isDying
        {
            get { return m_IsDying; }
        }

        /// <summary>
        /// Collider radius in world units, scaled by the x scale only; 0 when no CircleCollider2D
        /// was found in Awake.
        /// </summary>
        public float radius
        {
            get
            {
                if (null != m_CircleCollider)
                {
                    return m_CircleCollider.radius * transform.localScale.x;
                }
                else
                {
                    return 0.0f;
                }
            }
        }

        public int thrusterMaxUses
        {
            get { return m_ThrusterMaxUses; }
        }

        public int thrusterUses
        {
            get { return m_ThrusterUses; }
        }

        public float speedMax
        {
            get { return m_SpeedMax; }
        }
        
        public Vector3 lastPosition
        {
            get { return m_LastPosition; }
        }
        
        public float breakSpeedThreshold
        {
            get { return m_BreakSpeedThreshold; }
        }

        public bool isInSlingshotRange
        {
            get
            {
                return m_NumSlingshotsInRange > 0;
            }
        }
        
        /// <summary>
        /// Skips the call when the event has no subscribers.
        /// </summary>
        protected void SafeSendEvent<T>(BallEventHandler<T> event_, T args_)
        {
            if (null != event_)
            {
                event_.Invoke(args_);
            }
        }

        private void OnEnable()
        {
            // Handlers are attached only while enabled and detached in OnDisable, so a disabled
            // ball ignores pins, cannons and slingshots.
            Pin.PinCollectEvent += HandlePinBreakEvent;
            BallModifier.FinishedEvent += HandleBallModifierFinishedEvent;
            Cannon.ShootEvent += HandleShootCannonEvent;
            Slingshot.EnterSlingshotRangeEvent += HandleEnterSlingshotRangeEvent;
            Slingshot.ExitSlingshotRangeEvent += HandleExitSlingshotRangeEvent;
        }
        
        private void OnDisable()
        {
            Pin.PinCollectEvent -= HandlePinBreakEvent;
            BallModifier.FinishedEvent -= HandleBallModifierFinishedEvent;
            Cannon.ShootEvent -= HandleShootCannonEvent;
            Slingshot.EnterSlingshotRangeEvent -= HandleEnterSlingshotRangeEvent;
            Slingshot.ExitSlingshotRangeEvent -= HandleExitSlingshotRangeEvent;
        }
        
        /// <summary>
        /// Only white pins count; every m_ModifierNumPinsRequired of them queues the Fire modifier.
        /// With the default of 1, every white pin does.
        /// </summary>
        private void HandlePinBreakEvent(EventArgsPin args_)
        {
            if (args_.pin.style == Pin.Style.White)
            {
                ++m_ModifierNumPinsCollected;
                if (m_ModifierNumPinsCollected % m_ModifierNumPinsRequired == 0)
                {
                    BallModifier ballModifier = GetModifierOfStyle(BallModifier.Style.Fire);
                    
                    m_ModifierActiveQueue.Add(ballModifier);
                    // A Fire queued behind another modifier waits until that one finishes and
                    // HandleBallModifierFinishedEvent triggers it.
                    if (m_ModifierActiveQueue.Count == 1)
                    {
                        // Only trigger if first in queue
                        ballModifier.Trigger();
                    }
                }
            }
        }
        
        private void HandleBallModifierFinishedEvent(EventArgsBallModifier args_)
        {
            // FinishedEvent is static and fires for every ball's modifiers, hence the check that
            // the sender is this ball.
            int index = m_ModifierActiveQueue.IndexOf(args_.ballModifier);
            if (this == args_.ball &&
                index >= 0)
            {
                // Remove the finished powerup
                m_ModifierActiveQueue.RemoveAt(index);
                
                // Activate now leading powerup in the queue, if the finished one was leading
                if (index == 0 &&
                    m_ModifierActiveQueue.Count > 0)
                {
                    // Example: two white pins give a queue of [Fire, Fire]. When the first run
                    // finishes, index 0 is removed and the same Fire modifier is triggered again
                    // for a second full duration.
                    m_ModifierActiveQueue[0].Trigger();
                }
            }
        }

        private void HandleEnterSlingshotRangeEvent(EventArgsSlingshot args_)
        {
            ++m_NumSlingshotsInRange;
        }

        private void HandleExitSlingshotRangeEvent(EventArgsSlingshot args_)
        {
            --m_NumSlingshotsInRange;
        }

        /// <summary>
        /// Returns false when no child modifier has this style, or when a non-teleport modifier is
        /// only queued behind another; in that case it still runs later, when it reaches the head.
        /// </summary>
        public bool AttemptUsePowerup(BallModifier.Style style_)
        {
            BallModifier modifier = GetModifierOfStyle(style_);
            if (null != modifier)
            {
                if (modifier.style != BallModifier.Style.Teleport)
                {
                    m_ModifierActiveQueue.Add(modifier);
                    if (m_ModifierActiveQueue.Count == 1)
                    {
                        return modifier.Trigger();
                    }
                }
                else
                {
                    // A second teleport is refused while a teleport already leads.
                    if (m_ModifierActiveQueue.Count == 0 ||
                        m_ModifierActiveQueue[0].style != BallModifier.Style.Teleport)
                    {
                        // Teleport powerup will happen immediately, even if the ball's current powerup is still going
                        m_ModifierActiveQueue.Insert(0, modifier);
                        // A teleport jumps ahead of the running power-up but does not stop it;
                        // each power-up's finish removes its own entry.
                        return modifier.Trigger();
                    }
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Reacts to any cannon's shot without looking at the args: the Pod modifier jumps to the
        /// head and triggers at once.
        /// </summary>
        private void HandleShootCannonEvent(EventArgsToy args_)
        {
            BallModifier ballModifier = GetModifierOfStyle(BallModifier.Style.Pod);
            m_ModifierActiveQueue.Insert(0, ballModifier);
            ballModifier.Trigger();
        }

        /// <summary>
        /// Loads the Ball prefab from Resources, drops the z of pos_, and raises SpawnEvent.
        /// Returns null if the instantiated object is not a GameObject.
        /// </summary>
        public static Ball Create(Vector3 pos_)
        {
            Ball ball = null;
            
            GameObject gob = Instantiate(Resources.Load("Prefabs/Ball"), new Vector3(pos_.x, pos_.y, 0.0f), Quaternion.identity) as GameObject;
            if (null != gob)
            {
                ball = gob.GetComponent<Ball>();

                ball.SafeSendEvent(SpawnEvent, new EventArgsBall(ball));
            }
            
            return ball;
        }
        
        private void Awake()
        {
            m_CircleCollider = GetComponent<CircleCollider2D>();
            
            // The thruster starts with every use available.
            m_ThrusterUses = m_ThrusterMaxUses;
            
            // Passing true includes inactive children, so modifiers are found even while their
            // objects are switched off.
            m_Modifiers = GetComponentsInChildren<BallModifier>(true);

            rigidbody2D.gravityScale = 1.0f;
        }

        private void Start()
        {
            m_VisualsGob.SetActive(true);
            m_VisualsThrusterGob.SetActive(false);
            
            // Switches every modifier object on.
            for (int i = 0; i < m_Modifiers.Length; ++i)
            {
                m_Modifiers[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Physics-step work: records speed and position, applies the speed cap and checks for a
        /// fall out of the world.
        /// </summary>
        private void FixedUpdate()
        {
            m_SpeedCurrent = rigidbody2D.velocity.magnitude;
            Vector2 direction = rigidbody2D.velocity / m_SpeedCurrent;

            m_LastPosition = transform.position;
            
            float speedMax = GetCurrentSpeedMax();
            // Example: with m_SpeedMax 40 and a leading modifier whose speedScalar is 0.5, the cap
            // is 20; a velocity of magnitude 30 is rescaled to 20 in the same direction.
            if (m_SpeedCurrent > speedMax)
            {
                // Limit speed
                rigidbody2D.velocity = direction * speedMax;
            }

            // Runs on each physics step the ball stays below y = -10, playing the sound and
            // raising DeathEvent each time.
            if (transform.position.y < -10.0f)
            {
                // Falling off the world - Display a death effect
                PoolableReference<AudioObject> sfxDeathFall = new PoolableReference<AudioObject>(AudioController.Play(m_SfxDeathFall));

                SafeSendEvent(DeathEvent, new EventArgsBall(this));
            }
        }

        /// <summary>
        /// Per-frame work: thruster recharge, thruster input, flame visuals and the speed trail.
        /// </summary>
        private void Update()
        {
            // Note: We only want to recharge thrusters once less than max is reached. Otherwise, we collect a buffer of thrusters over time
            if (m_ThrusterUses < m_ThrusterMaxUses &&
                GetIsKo() == false)
            {
                // Refilling while captured happens in one frame and raises ThrusterRechargedEvent
                // once.
                if (m_IsCaptured)
                {
                    // Thruster instantly fully recharges while captured
                    m_ThrusterUses = m_ThrusterMaxUses;
                    
                    SafeSendEvent(ThrusterRechargedEvent, new EventArgsBall(this));
                }
                else
                {
                    m_ThrusterRechargeTimer -= Time.deltaTime;
                    if (m_ThrusterRechargeTimer <= 0.0f)
                    {
                        ++m_ThrusterUses;
                        SafeSendEvent(ThrusterRechargedEvent, new EventArgsBall(this));
                        if (m_ThrusterUses < m_ThrusterMaxUses)
                        {
                            // Adding rather than assigning keeps any overshoot. Example: max 4, 2
                            // uses left, duration 1: after about 1 s there are 3 uses and the
                            // timer restarts; after about 2 s there are 4 and the timer is left
                            // alone.
                            m_ThrusterRechargeTimer += m_ThrusterRechargeDuration;
                        }
                    }
                }
            }

            // Thrust input is ignored while the level has no thruster, while captured, or while
            // KO.
            if (Level.instance.isThrusterAvailable &&
                false == isCaptured &&
                false == GetIsKo())
            {
                // Thruster condition 1: Swipe right or left
                // Thruster condition 2: No touch controls, but key is pressed
                if (InputController.instance.isSwipe ||
                    Input.GetKeyUp(KeyCode.A) ||
                    Input.GetKeyUp(KeyCode.D))
                {
                    Vector2 normalizedSwipe;
                    // A swipe takes priority over keys. The keys act on release: A thrusts left
                    // and D thrusts right.
                    if (InputController.instance.isSwipe)
                    {
                        normalizedSwipe = InputController.instance.GetVectorFromTouchDownToTouchUp();
                        normalizedSwipe.Normalize();
                    }
                    else if (Input.GetKeyUp(KeyCode.A))
                    {
                        normalizedSwipe = -Vector2.right;
                    }
                    else
                    {
                        normalizedSwipe = Vector2.right;
                    }
                    
                    DoThruster(normalizedSwipe);
                }
            }

            // Keeps the flame visible while m_ThrusterTimer is positive and orients it to the
            // thrust side.
            if (m_ThrusterTimer > 0.0f)
            {
                m_VisualsThrusterGob.SetActive(true);
                
                if (m_ThrusterDirection.x < 0.0f)
                {
                    if (true == m_ThrusterKeepVisualsLevel)
                    {
                        m_VisualsThrusterGob.transform.rotation = Quaternion.identity;
                    }
                    else
                    {
                        // Without keep-level, the flame tilts by the same fudge angle that
                        // DoThruster applied to the thrust.
                        m_VisualsThrusterGob.transform.rotation = Quaternion.AngleAxis(-m_ThursterHorzUpFudgeAngle, Vector3.forward);
                    }
                }
                else
                {
                    if (true == m_ThrusterKeepVisualsLevel)
                    {
                        m_VisualsThrusterGob.transform.rotation = Quaternion.AngleAxis(180.0f, Vector3.forward);
                    }
                    else
                    {
                        m_VisualsThrusterGob.transform.rotation = Quaternion.AngleAxis(180.0f + m_ThursterHorzUpFudgeAngle, Vector3.forward);
                    }
                }
                
                // Clamped at 0 so the else branch hides the flame on the next frame.
                m_ThrusterTimer -= Time.deltaTime;
                if (m_ThrusterTimer < 0.0f)
                {
                    m_ThrusterTimer = 0.0f;
                }
            }
            else
            {
                m_VisualsThrusterGob.SetActive(false);
            }
           
            // The speed read here is the one FixedUpdate stored last.
            if (m_ModifierActiveQueue.Count > 0 &&
                m_ModifierActiveQueue[0].isTrailReplacement)
            {
                // Trail effect is being replaced - DO NOT show speed based trail
                m_VisualsFireTrailGob.SetActive(false);
            }
            else
            {
                // Above m_BreakSpeedThreshold (12.5 by default) the trail shows, otherwise it is
                // hidden.
                if (m_SpeedCurrent > m_BreakSpeedThreshold)
                {
                    m_VisualsFireTrailGob.SetActive(true);
                }
                else
                {
                    m_VisualsFireTrailGob.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Same as DoThruster(dir_, true), which applies the physical push.
        /// </summary>
        public bool DoThruster(Vector2 dir_)
        {
            return DoThruster(dir_, true);
        }

        /// <summary>
        /// Snaps the direction to left or right, tilted upward, and spends one use. On success it
        /// also breaks any capture and returns control to the Default state. With doImpulse_ false
        /// every step runs except the force.
        /// </summary>
        public bool DoThruster(Vector2 dir_, bool doImpulse_)
        {
            bool success = false;
            
            int uses = 1;
            
            // Accepts directions within about 63 degrees of horizontal. Example: (1, 1.5) passes
            // because 1 > 0.75 and thrusts right; (1, 2.5) fails because 1 < 1.25, so the method
            // returns false with no sound.
            if (Mathf.Abs(dir_.x) > Mathf.Abs(dir_.y) * 0.5f)
            {
                uses = 1;
                if (dir_.x < 0.0f)
                {
                    m_ThrusterDirection = -Vector2.right;
                    
                    // Rotating (-1, 0) by the negative angle and (1, 0) by the positive angle both
                    // tilt the thrust upward.
                    m_ThrusterDirection = Quaternion.AngleAxis(-m_ThursterHorzUpFudgeAngle, Vector3.forward) * m_ThrusterDirection;
                }
                else
                {
                    m_ThrusterDirection = Vector2.right;
                    
                    m_ThrusterDirection = Quaternion.AngleAxis(+m_ThursterHorzUpFudgeAngle, Vector3.forward) * m_ThrusterDirection;
                }
            }
            else
            {
                // No valid swipe was detected - abort
                return false;
            }

            // The cost is always 1 here, so any remaining use is enough.
            if (m_ThrusterUses >= uses)
            {
                m_ThrusterTimer = m_ThrusterDuration;
                
                if (doImpulse_)
                {
                    // The body is made non-kinematic first; otherwise AddForce would not move it.
                    rigidbody2D.isKinematic = false;
                    rigidbody2D.AddForce(m_ThrusterDirection * m_ThrusterForce);
                }
                
                // Clears the capture directly, so ReleaseCaptureEvent is not raised on this path.
                m_IsCaptured = false;
                m_CapturerToy = null;
                
                Game.instance.ChangeControlState(Game.ControlState.Default);
                
                m_ThrusterUses -= uses;
                
                SafeSendEvent(ThrusterUsedEvent, new EventArgsBall(this));
                
                // Each successful use restarts the recharge wait in full.
                m_ThrusterRechargeTimer = m_ThrusterRechargeDuration;
                
                // Example with 4 max uses: 2 left after using one plays the full sound; 1 left
                // plays the low sound; 0 left plays the low sound and raises ThrusterEmptyEvent.
                if (m_ThrusterUses >= m_ThrusterMaxUses * 0.5f)
                {
                    PoolableReference<AudioObject> sfxThrusterFull = new PoolableReference<AudioObject>(AudioController.Play(m_SfxThrusterFull));
                }
                else
                {
                    PoolableReference<AudioObject> sfxThrusterLow = new PoolableReference<AudioObject>(AudioController.Play(m_SfxThrusterLow));

                    if (m_ThrusterUses == 0)
                    {
                        SafeSendEvent(ThrusterEmptyEvent, new EventArgsBall(this));
                    }
                }

                success = true;
            }
            else
            {
                // With no uses left, only the empty sound plays; the timer, capture and control
                // state are untouched.
                PoolableReference<AudioObject> sfxThrusterEmpty = new PoolableReference<AudioObject>(AudioController.Play(m_SfxThrusterEmpty));
            }
            
            return success;
        }
        
        /// <summary>
        /// Ignored unless captured; the ball keeps its own z.
        /// </summary>
        public void SetPlayerControlledPosition(Vector3 pos_)
        {
            if (isCaptured)
            {
                transform.position = new Vector3(pos_.x, pos_.y, transform.position.z);
            }
        }

        public void SetPlayerControlledPositionRotation(Vector3 pos_, Quaternion rot_)
        {
            if (isCaptured)
            {
                transform.position = new Vector3(pos_.x, pos_.y, transform.position.z);
                transform.rotation = rot_;
            }
        }
        
        /// <summary>
        /// Turns the wall-impact visual so its up axis follows the first contact normal.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D collision_)
        {
            m_VisualsWallCollisionGob.transform.up = collision_.contacts[0].normal;
        }

        private void OnCollisionStay2D(Collision2D collision_)
        {
            m_VisualsWallCollisionGob.transform.up = collision_.contacts[0].normal;
        }

        private void OnCollisionExit2D(Collision2D collision_)
        {
            m_VisualsWallCollisionGob.transform.up = collision_.contacts[0].normal;
        }
        
        /// <summary>
        /// DeathEvent is not raised here; OnDieEffectFinished raises it.
        /// </summary>
        public void Die()
        {
            m_IsDying = true;
            
            // Disable collisions during effect
            collider2D.enabled = false;

            // Freeze and just show effects
            rigidbody2D.isKinematic = true;

            PresentationEffect.TriggerAll(gameObject, "Die");
        }

        /// <summary>
        /// Places the EMP modifier at the head of the queue, where GetIsKo blocks thrusting and
        /// recharging, and returns its duration in seconds.
        /// </summary>
        public float Ko()
        {
            BallModifier ballModifier = GetModifierOfStyle(BallModifier.Style.Emp);
            m_ModifierActiveQueue.Insert(0, ballModifier);
            
            ballModifier.Trigger();
            return ballModifier.duration;
        }

        /// <summary>
        /// Unlike DoThruster and the capturerToy setter, this path raises ReleaseCaptureEvent.
        /// </summary>
        public void ReleaseCapture()
        {
            m_IsCaptured = false;
            m_CapturerToy = null;

            SafeSendEvent(ReleaseCaptureEvent, new EventArgsBall(this));
        }
        
        public void OnDieEffectFinished(GameObject gob_)
        {
            // Let everyone know
            SafeSendEvent(DeathEvent, new EventArgsBall(this));
        }
        
        /// <summary>
        /// Resets the visuals to unit scale.
        /// </summary>
        public void OnSpawnEffectFinished(GameObject gob_)
        {
            m_VisualsGob.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Returns the first child modifier with that style, or null.
        /// </summary>
        private BallModifier GetModifierOfStyle(BallModifier.Style style_)
        {
            for (int i = 0; i < m_Modifiers.Length; ++i)
            {
                if (m_Modifiers[i].style == style_)
                {
                    return m_Modifiers[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Triggers only when the queue was empty, before adding, so an added modifier starts
        /// immediately only if it becomes the head.
        /// </summary>
        private void AddModifierActiveQueueAndTrigger(BallModifier modifier_)
        {
            if (null != modifier_)
            {
                if (m_ModifierActiveQueue.Count == 0)
                {
                    modifier_.Trigger();
                }
                
                m_ModifierActiveQueue.Add(modifier_);
            }
        }
        
        /// <summary>
        /// Example: a leading modifier with speedScalar 1.5 and m_SpeedMax 40 give
        /// GetCurrentSpeedMax a cap of 60; an empty queue gives 40.
        /// </summary>
        public float GetCurrentSpeedScalar()
        {
            if (m_ModifierActiveQueue.Count > 0)
            {
                return m_ModifierActiveQueue[0].speedScalar;
            }
            return 1.0f;
        }

        public float GetCurrentSpeedMax()
        {
            return GetCurrentSpeedScalar() * m_SpeedMax;
        }

        public bool GetIsWreckingBall()
        {
            if (m_ModifierActiveQueue.Count > 0)
            {
                return m_ModifierActiveQueue[0].isWreckingBall;
            }
            return false;
        }
        
        public bool GetIsKo()
        {
            if (m_ModifierActiveQueue.Count > 0)
            {
                return m_ModifierActiveQueue[0].isKo;
            }
            return false;
        }

        /// <summary>
        /// The whole queue is scanned because a teleport may be running behind another entry.
        /// </summary>
        public bool GetIsTeleporting()
        {
            if (m_ModifierActiveQueue.Count > 0)
            {
                // Check entire queue when retreiving teleporting status. The queue order is non-standard b/c teleporting is made to cut the line.
                for (int i = m_ModifierActiveQueue.Count-1; i >= 0; --i)
                {
                    if (m_ModifierActiveQueue[i].isTeleporter)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        public bool GetIsInvincible()
        {
            if (m_ModifierActiveQueue.Count > 0)
            {
                return m_ModifierActiveQueue[0].isInvincible;
            }
            return false;
        }

        /// <summary>
        /// Toggles both eye objects; the EMP modifier hides them and shows them again when it
        /// finishes.
        /// </summary>
        public void ShowEyes()
        {
            m_VisualsEyeLeftGob.SetActive(true);
            m_VisualsEyeRightGob.SetActive(true);
        }

        public void HideEyes()
        {
            m_VisualsEyeLeftGob.SetActive(false);
            m_VisualsEyeRightGob.SetActive(false);
        }
    }
}
