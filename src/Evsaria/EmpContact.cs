/*
 * Knocks out a ball that touches it unless the ball is invincible or already KO, and fires the
 * "Emp" effect.
 */
using UnityEngine;
using System.Collections;
using Lanviria;

namespace Evsaria
{
	public class EmpContact : Toy
	{
		[SerializeField]
		private tk2dSprite m_EffectSprite;
		private tk2dSpriteAnimator m_Animator;
		
		#region Functionality
		protected override void Start()
		{
			base.Start();
			m_Animator = m_EffectSprite.GetComponent< tk2dSpriteAnimator >();
		}
		
		private void OnCollisionEnter2D( Collision2D collision_ )
		{
			// Ignore collisions
			if( ! enabled ) {
				return;
			}
			
			if( collision_.collider.tag == "Ball" ) {
				Ball ball = collision_.collider.GetComponent< Ball >();
				if( ball != null  && ! ball.GetIsInvincible() && ! ball.GetIsKo() ) {	// need to be at least non-invincible, non-KO
					float waitTime = ball.Ko();
					// The effect animation is stopped at its first frame and replayed after the KO
					// duration that Ball.Ko returns.
					m_Animator.StopAndResetFrame();
					
					StartCoroutine( DelayRestartAnimation( waitTime ) );
					
					PresentationEffect.TriggerAll( gameObject, "Emp" );
				}
			}
		}

		protected IEnumerator DelayRestartAnimation( float delay_ )
		{
			yield return new WaitForSeconds( delay_ );
			m_Animator.Play();
		}
		#endregion
	}
}
