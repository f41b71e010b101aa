/*
 * Pushes a colliding body that has a rigidbody along its negated first contact normal, scaled by
 * m_BumpForce, then fires this object's "Bump" presentation effect.
 */
using UnityEngine;

namespace Evsaria
{
	public class BandBumper : Toy
	{
		[SerializeField]
		private float m_BumpForce = 2000;
		
		#region Functionality
		protected virtual void OnCollisionEnter2D( Collision2D collision_ )
		{
			// This one just bumps the ball away
			
			Vector2 force = - collision_.contacts[0].normal * m_BumpForce;

			if ( collision_.collider.rigidbody2D != null ) {
				collision_.collider.rigidbody2D.AddForce( force );

				Lanviria.PresentationEffect.TriggerAll( gameObject, "Bump" );
			}
		}
		#endregion
	}
}
