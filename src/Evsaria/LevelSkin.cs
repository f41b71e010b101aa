/*
 * Drives a level's sound and effects from static game events and exposes the camera clear color
 * and m_PrefabDiscoBallFx to other code through the static instance that Awake sets. Start plays
 * the level's music. A green pin goal plays spec 0's open sound, pauses the music, and rewinds and
 * unpauses it after that spec's delay. A game-ending collector bucket that takes a ball gets its
 * spec's effect spawned under it. A game reset closes every spec, cancels a pending restart and
 * unpauses the music.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Evsaria
{
    public class LevelSkin : MonoBehaviour
    {
        /// <summary>
        /// Inspector-edited entry per bucket, indexed as spec 0 for the green goal and exitTier
        /// minus one for collector buckets. m_IsOpen is private and has no SerializeField, so Unity
        /// does not save it and it starts false on each run.
        /// </summary>
        [System.Serializable]
        public class BucketFxSpec
        {
            public string       sfxOpen;
            public float        musicDelay;
            public GameObject   prefabCollectorFx;

            private bool        m_IsOpen = false;

            //-- Property ----------------------------------------//
            //
            public bool isOpen
            {
                get { return m_IsOpen; }
                set { m_IsOpen = value; }
            }
        }

        //-- Property ----------------------------------------//
        //
        public static LevelSkin instance
        {
            get {
                    // Logs an error but still returns null when no level has set the instance;
                    // isInstanceValid makes the same check without logging.
                    if (m_Instance == null)
                    {
                        Lanviria.Helpers.LogError("No LevelSkin instance.  Can only get an instance by being placed in a level");
                    }

                    return m_Instance;
            }
        }

        public static bool isInstanceValid
        {
            get { return m_Instance != null; }
        }

        public Color cameraClearColor
        {
            get { return m_CameraClearColor; }
        }

        public GameObject prefabDiscoBallFx
        {
            get { return m_PrefabDiscoBallFx; }
        }

        /// <summary>
        /// Set by Awake, so when several LevelSkins wake, the last one wins.
        /// </summary>
        private static LevelSkin    m_Instance = null;

        //-- Inspector ---------------------------------------//
        //
        [SerializeField]
        private Color               m_CameraClearColor;
        [SerializeField]
        private string              m_MusicName;
        [SerializeField]
        private BucketFxSpec[]      m_BucketFxSpecs = null;
        [SerializeField]
        private GameObject          m_PrefabDiscoBallFx = null;

        //==========================================================================================
        // UNITY
        //
        //-- Awake/Start/Destroy -----------------------------//
        //
        //
        private void OnEnable()
        {
            // These five subscriptions must stay paired with the removals in OnDisable. The events
            // are static and would otherwise keep calling this component after it is disabled or
            // destroyed.
            ScoringSystem.StarScoreThresholdReachedEvent += HandleStarScoreThresholdReachedEvent;
            GoalCollectPins.CollectPinsGoalMetEvent += HandleCollectPinsGoalMetEvent;
            Game.ResetEvent += HandleGameResetEvent;
            HudGuiGameOver.SuccessTallyStarScoreThresholdReachedEvent += HandleStarScoreThresholdReachedEvent;
            CollectorBucket.CollectorBucketCollectedBallEvent += HandleCollectorBucketCollectedBallEvent;
        }

        //-- Functions ---------------------------------------//
        //
        private void OnDisable()
        {
            ScoringSystem.StarScoreThresholdReachedEvent -= HandleStarScoreThresholdReachedEvent;
            GoalCollectPins.CollectPinsGoalMetEvent -= HandleCollectPinsGoalMetEvent;
            Game.ResetEvent -= HandleGameResetEvent;
            HudGuiGameOver.SuccessTallyStarScoreThresholdReachedEvent -= HandleStarScoreThresholdReachedEvent;
            CollectorBucket.CollectorBucketCollectedBallEvent -= HandleCollectorBucketCollectedBallEvent;
        }

        //-- Event Handlers ----------------------------------//
        //
        protected void HandleStarScoreThresholdReachedEvent(Lanviria.EventArgsInt args_)
        {
        }

        protected void HandleCollectPinsGoalMetEvent(Lanviria.EventArgsInt args_)
        {
            if (!enabled)
            {
                return;
            }

            // Only the Green goal opens a bucket, and it is always spec 0. Any other value is
            // ignored.
            if ((int)GoalCollectPins.GoalPinStyle.Green == args_.i)
            {
                // Open largest bucket
                TriggerBucketOpenFx(0);
            }
        }

        private void HandleCollectorBucketCollectedBallEvent(EventArgsBallCollectorBucket args_)
        {
            // exitTier counts from 1, so exitTier 1 uses spec 0 and exitTier 3 uses spec 2. An
            // exitTier of 0, or one above the spec count, indexes outside the array and throws.
            if (args_.collectorBucket.isGameEnder)
            {
                TriggerBucketCollectorFx(args_.collectorBucket.exitTier-1, args_.collectorBucket.transform);
            }
        }

        //-- Utility Functions ------------------------------//
        //
        private void TriggerBucketOpenFx(int index_)
        {
            // The open flag lets this run once per spec until HandleGameResetEvent clears it. A
            // repeated green goal event neither replays the sound nor restarts the delay.
            if (!m_BucketFxSpecs[index_].isOpen)
            {
                m_BucketFxSpecs[index_].isOpen = true;

                // Play the sounds
                PoolableReference<AudioObject> sfxOpenAudioObjectRef = new PoolableReference<AudioObject>(AudioController.Play(m_BucketFxSpecs[index_].sfxOpen));

                // Stop music
                AudioController.PauseMusic(0.0f);

                // And fire in a bit
                StartCoroutine(DelayRestartMusic(m_BucketFxSpecs[index_].musicDelay));
            }
        }

        private void TriggerBucketCollectorFx(int index_, Transform parent_)
        {
            // A spec without a prefab spawns nothing. The effect is created at the bucket's
            // position and rotation, then parented to it so it follows the bucket.
            if (null != m_BucketFxSpecs[index_].prefabCollectorFx)
            {
                GameObject bucketCollectorFx = Instantiate(m_BucketFxSpecs[index_].prefabCollectorFx, parent_.position, parent_.rotation) as GameObject;
                if (null != bucketCollectorFx)
                {
                    bucketCollectorFx.transform.parent = parent_;
                }
            }
        }

        //-- Coroutines  -------------------------------------//
        //
        private IEnumerator DelayRestartMusic(float delay_)
        {
            // Times the wait with realtimeSinceStartup, so pausing or scaling Time.timeScale does
            // not stretch it. Example: started at 10.0 with a delay of 2.0, the music restarts on
            // the first frame at or after 12.0. A delay of 0 or less skips the loop and restarts
            // at once.
            float startTime = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < (startTime + delay_))
            {
                yield return null;
            }

            // Rewinds the current music to 0 before unpausing, so it resumes from its beginning
            // rather than where the pause left it.
            AudioObject musicAudioObject = AudioController.GetCurrentMusic();
            if (null != musicAudioObject)
            {
                musicAudioObject.audioTime = 0.0f;
            }

            AudioController.UnpauseMusic(0.0f);
        }

        protected void HandleGameResetEvent(System.EventArgs args_)
        {
            for (int i=0; i<m_BucketFxSpecs.Length; i++)
            {
                m_BucketFxSpecs[i].isOpen = false;
            }

            // Cancels any pending DelayRestartMusic so music is not rewound after the reset, and
            // unpauses the music it would have restarted.
            StopAllCoroutines();
            AudioController.UnpauseMusic(0.0f);
        }

        //==========================================================================================
        // MONOBEHAVIOUR
        //
        private void Awake()
        {
            m_Instance = this;
        }

        //==========================================================================================
        // MONOBEHAVIOUR
        //
        private void Start()
        {
            AudioController.PlayMusic(m_MusicName);
        }
    }
}
