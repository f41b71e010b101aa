/*
 * Pod power-up, triggered by a cannon shot through Ball; it shows its visuals for m_Duration and
 * hides them when Finished runs.
 */
using Lanviria;

using UnityEngine;

namespace Evsaria
{
    public class BallModifierPod : BallModifier
    {
        private static readonly string TAG = typeof(BallModifierPod).Name;
        
        protected override void Awake()
        {
            base.Awake();

            m_Style = Style.Pod;

            m_VisualsGob.SetActive(false);
        }
        
        protected void Start()
        {
        }
        
        public override bool Trigger()
        {
            Helpers.Log(TAG + ": Triggered");

            m_VisualsGob.SetActive(true);
            
            // The Ball's queue depends on this wait ending in Finished.
            StartCoroutine(WaitUntilFinished(m_Duration));
            
            return base.Trigger();
        }
        
        protected override void Finished()
        {
            Helpers.Log(TAG + ": Finished");

            m_VisualsGob.SetActive(false);
            
            base.Finished();
        }
    }
}
