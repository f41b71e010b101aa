/*
 * Destroys its game object after a delay, which starts either from Start when triggerAutomatically
 * is set or from a call to Trigger. Trigger(float) also stores the delay for later Trigger()
 * calls, and each call starts its own coroutine.
 */
using System.Collections;

using UnityEngine;



namespace Lanviria
{
	public class DelayedSelfDestruct : MonoBehaviour
	{
		[SerializeField] private bool	m_TriggerAutomatically;
		[SerializeField] private float	m_Delay	= 1.0f;


		//
		// Properties
		//
		public float		delay { get { return m_Delay; } }
		public bool		triggerAutomatically { get { return m_TriggerAutomatically; } set { m_TriggerAutomatically = value; } }
		


		//
		// SuperClass overrides
		//
		private void Start () {
			if( m_TriggerAutomatically ) {
				Trigger();
			}
		}



		//
		// Public methods
		//
		public void Trigger() {
			StartCoroutine( WaitUntilSelfDestruct( m_Delay ) );
		}

		public void Trigger(float delay_) {
			m_Delay	= delay_;
			Trigger();
		}



		//
		// Private methods
		//

		private IEnumerator WaitUntilSelfDestruct( float delay_ ) {
			yield return new WaitForSeconds( delay_ );
			Destroy( this.gameObject );
		}
	}
}
