/*
 * Passes collisions on the spinning core to the parent SpinFlinger. Any collider tagged "Ball"
 * goes to CaptureBall on both enter and stay, so a refused capture is retried while contact lasts.
 */
using UnityEngine;

namespace Evsaria
{
	/// <summary>
	/// Minder for the core of the spin flinger.
	/// </summary>
	public class SpinFlingerCore : MonoBehaviour
	{
		//
		// Members..
		//

		private SpinFlinger			m_SpinFlinger;


		//
		// Unity methods..
		//

		private void Awake()
		{
			m_SpinFlinger = transform.parent.GetComponent<SpinFlinger>();
		}

		private void OnCollisionEnter2D( Collision2D collision_ )
		{
			if ( collision_.collider.tag == "Ball" )
			{
				Ball _ball = collision_.collider.GetComponent<Ball>();
				m_SpinFlinger.CaptureBall( _ball );
			}
		}

		private void OnCollisionStay2D( Collision2D collision_ )
		{
			if ( collision_.collider.tag == "Ball" )
			{
				Ball _ball = collision_.collider.GetComponent<Ball>();
				m_SpinFlinger.CaptureBall( _ball );
			}
		}
	}
}
