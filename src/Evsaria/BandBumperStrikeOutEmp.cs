using UnityEngine;
using System.Collections;
using Lanviria;

namespace Evsaria
{
	// Blank for zero hits, then show cracked another level for each subsequent hit.
	// Hit the sides up to (m_BenignNames.Length - 1) times
	// After that, on the next sideways hit, Emp the ball!
	
	public class BandBumperStrikeOutEmp : BandBumper
	{
		public enum State
		{
			None,
			Benign,
			Emp,
		}
		
		private State m_State;
		
		[SerializeField]
		private tk2dSprite m_BandSprite;
		[SerializeField]
		private tk2dSprite m_BenignCoverSprite;
		[SerializeField]
		private string[] m_BenignSpriteNames;

		[SerializeField]
		private tk2dSprite m_EmpCoverSprite;
		[SerializeField]
		private Color m_EmpBandColor;
		
		private Color m_DefaultBandColor;
		

		private int m_HitCount;
		private int m_NumHitsBeforeSwitchToEmp = 2;
		
		[SerializeField]
		private string m_SfxActivate;

		[SerializeField]
		private tk2dSpriteAnimator m_EmpSpriteAnimator;
		
		
		#region Functionality
		
		private void HandleGameResetEvent( System.EventArgs args_ )
		{
			GameReset();
		}

		protected override void Start()
		{
			// The hit limit equals the number of benign sprites, so with 3 names hits 1 and 2 show
			// sprites 1 and 2 and hit 3 switches to Emp. An empty array would make the first hit
			// switch and ChangeState(Benign) index 0 out of range.
			m_NumHitsBeforeSwitchToEmp = m_BenignSpriteNames.Length;
			m_DefaultBandColor = m_BandSprite.color;

			GameReset();
		}

		protected override void GameReset()
		{
			// Reset clears hits and the state before ChangeState, so sprite 0 is reapplied even when
			// the state was already Benign.
			m_HitCount = 0;
			m_EmpSpriteAnimator.Stop();
			m_State = State.None;
			ChangeState( State.Benign );
		}
		
		protected override void OnCollisionEnter2D( Collision2D collision_ )
		{
			// The specific strikeout behavior of this band bumper.
			
			if( collision_.collider.tag == "Ball" ) {
				
				if( m_State == State.Benign ) {
					m_HitCount ++;
					
					// Just bump the ball away
					base.OnCollisionEnter2D( collision_ );
					
					// m_HitCount is always at least 1 here, so sprite index 0 is only shown on
					// entering Benign.
					if( m_HitCount < m_NumHitsBeforeSwitchToEmp ) {
						m_BenignCoverSprite.SetSprite( m_BenignSpriteNames[ m_HitCount ] );
					}
					else {
						ChangeState( State.Emp );
					}
				}
				else if( m_State == State.Emp ) {
					Ball ball = collision_.collider.GetComponent< Ball >();
					if( ball != null ) {
						// A ball already knocked out is ignored entirely, neither bumped nor
						// re-Ko'd.
						if( ! ball.GetIsInvincible() && ! ball.GetIsKo() ) {
							// Ko returns how long the ball stays out; the animator restarts after
							// that delay.
							float waitTime = ball.Ko();
							m_EmpSpriteAnimator.StopAndResetFrame();
							
							StartCoroutine( DelayRestartAnimation( waitTime ) );
							
							PresentationEffect.TriggerAll( gameObject, "Emp" );
						}
						else if( ball.GetIsInvincible() ) {
							// Special case.  Just bump.
							base.OnCollisionEnter2D( collision_ );
						}
					}
				}
			}
		}

		protected IEnumerator DelayRestartAnimation( float delay_ )
		{
			yield return new WaitForSeconds( delay_ );
			m_EmpSpriteAnimator.Play();
		}
		
		protected bool ChangeState( State state_ )
		{
			// Returns false and skips all visual setup when the state is unchanged.
			if( m_State != state_ ) {
				m_State = state_;
				
				// We don't use m_State in a switch anywhere,
				// so it's OK to assume/force initialization/reset here
				switch( m_State ) {
				case State.Benign:
					m_BenignCoverSprite.gameObject.SetActive( true );
					m_BenignCoverSprite.SetSprite( m_BenignSpriteNames[ 0 ] );
					m_EmpCoverSprite.gameObject.SetActive( false );
					m_BandSprite.color = m_DefaultBandColor;
					break;
				case State.Emp:
					new PoolableReference< AudioObject >( AudioController.Play( m_SfxActivate ) );
					m_BenignCoverSprite.gameObject.SetActive( false );
					m_EmpSpriteAnimator.Play();
					m_EmpCoverSprite.gameObject.SetActive( true );
					m_BandSprite.color = m_EmpBandColor;
					
					break;
				}
				return true;
			}
			return false;
		}
		#endregion
	}
}
