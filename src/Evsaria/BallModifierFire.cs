/*
 * Fire power-up. It counts each use in the Game, shows its visuals and plays the "Fire" effects
 * for m_Duration. While it is active, LateUpdate fades an umbrella sprite in with the ball's speed
 * and points it along the velocity.
 */
using Lanviria;

using UnityEngine;

namespace Evsaria
{
    public class BallModifierFire : BallModifier
    {
        private static readonly string TAG = typeof(BallModifierFire).Name;

        [SerializeField]
        private GameObject          m_UmbreallaParent;
        [SerializeField]
        private tk2dSprite          m_UmbrellaSprite;
        /// <summary>
        /// Taken from the sprite's alpha in Start, so the sprite's starting alpha sets the maximum.
        /// </summary>
        private float               m_UmbreallaMaxAlpha;
        [SerializeField]
        private float               m_UmbreallaShowSpeedMin;
        [SerializeField]
        private float               m_UmbreallaShowSpeedMax;
        [SerializeField]
        private tk2dSprite          m_FlareSprite;
        
        protected override void Awake()
        {
            base.Awake();
            
            m_Style = Style.Fire;

            m_VisualsGob.SetActive(false);
        }

        protected void Start()
        {
            m_UmbreallaMaxAlpha = m_UmbrellaSprite.color.a;
        }
        
        public override bool Trigger()
        {
            Helpers.Log(TAG + ": Triggered");
            
            // The count goes up on every trigger, including repeat runs of the same queued
            // instance.
            ++Game.instance.numBallModifierFireUsed;

            m_VisualsGob.SetActive(true);
            
            PresentationEffect.TriggerAll(m_Ball.gameObject, "Fire");
            
            StartCoroutine(WaitUntilFinished(m_Duration));
            
            return base.Trigger();
        }
        
        protected override void Finished()
        {
            Helpers.Log(TAG + ": Finished");
            
            m_VisualsGob.SetActive(false);
            
            base.Finished();
        }
        
        /// <summary>
        /// Runs only while the visuals are active, after the frame's movement.
        /// </summary>
        private void LateUpdate()
        {
            if (m_VisualsGob.activeSelf)
            {
                float speed = m_Ball.rigidbody2D.velocity.magnitude;
                float umbreallaAlpha = 0.0f;
                // At or below the minimum speed the alpha is 0 and the umbrella's direction is not
                // updated; at or above the maximum the alpha is clamped at full.
                if (speed > m_UmbreallaShowSpeedMin)
                {
                    // With min 10, max 30 and speed 25 the alpha is 0.75 of the maximum.
                    float speedScaled = Mathf.Clamp(speed - m_UmbreallaShowSpeedMin, 0.0f, m_UmbreallaShowSpeedMax - m_UmbreallaShowSpeedMin);
                    float interval = m_UmbreallaShowSpeedMax - m_UmbreallaShowSpeedMin;
                    float umbrellaLerp = speedScaled / interval;
                    umbreallaAlpha = m_UmbreallaMaxAlpha * umbrellaLerp;

                    // Speed is above the minimum here and so positive, so the division gives a
                    // unit direction.
                    Vector3 normal = m_Ball.rigidbody2D.velocity / speed;
                    m_UmbreallaParent.transform.up = normal;
                }
                
                // Only the alpha is changed; the sprite's other colour channels stay as they are.
                Color umbrellaColor = m_UmbrellaSprite.color;
                umbrellaColor.a = umbreallaAlpha;
                m_UmbrellaSprite.color = umbrellaColor;
            }
        }
    }
}
