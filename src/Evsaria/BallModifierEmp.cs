/*
 * KO power-up. On trigger it stops the ball dead, hides its eyes, muffles the music with a
 * low-pass filter, shows its visuals and plays the "Emp" effects for m_Duration. Finished restores
 * the eyes, music and visuals.
 */
using Lanviria;

using UnityEngine;

namespace Evsaria
{
    public class BallModifierEmp : BallModifier
    {
        private static readonly string TAG = typeof(BallModifierEmp).Name;
        
        protected override void Awake()
        {
            base.Awake();

            m_Style = Style.Emp;
            
            m_VisualsGob.SetActive(false);
        }

        public override bool Trigger()
        {
            Helpers.Log(TAG + ": Triggered");

            // Clears both linear and angular motion so the ball stops dead.
            m_Ball.rigidbody2D.velocity = Vector2.zero;
            m_Ball.rigidbody2D.angularVelocity = 0.0f;
            
            m_Ball.HideEyes();
            
            Main.instance.EnableMusicLowPassAudioFilter(true);
            
            m_VisualsGob.SetActive(true);
            
            PresentationEffect.TriggerAll(m_Ball.gameObject, "Emp");
            
            StartCoroutine(WaitUntilFinished(m_Duration));
            
            // Returns true from the base class.
            return base.Trigger();
        }
        
        protected override void Finished()
        {
            Helpers.Log(TAG + ": Finished");

            m_Ball.ShowEyes();
            
            Main.instance.EnableMusicLowPassAudioFilter(false);

            m_VisualsGob.SetActive(false);
            
            base.Finished();
        }
    }
}
