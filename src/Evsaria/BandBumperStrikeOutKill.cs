using UnityEngine;
using Lanviria;

namespace Evsaria
{
	// Blank for zero hits, then show cracked another level for each subsequent hit.
	// Hit the sides up to (m_BenignNames.Length - 1) times
	// After that, on the next sideways hit, Kill the ball minigame!
	
	public class BandBumperStrikeOutKill : BandBumper
	{
		public enum State
		{
			None,
			Benign,
			Kill,
		}
		
		private State m_State;
		
		[SerializeField]
		private tk2dSprite m_BandSprite;
		[SerializeField]
		private tk2dSprite m_BenignCoverSprite;
		[SerializeField]
		private string[] m_BenignSpriteNames;

		[SerializeField]
		private tk2dSprite m_KillCoverSprite;
		[SerializeField]
		private Color m_KillBandColor;
		
		private Color m_DefaultBandColor;
		

		private int m_HitCount;
		private int m_NumHitsBeforeSwitchToKill = 2;
		
		[SerializeField]
		private string m_SfxActivate;

		
		#region Functionality
		
		private void HandleGameResetEvent( System.EventArgs args_ )
		{
			GameReset();
		}

		protected override void Start()
		{
			// The hit limit equals the benign sprite count; hit N switches to Kill when N reaches
			// that length, and an empty array breaks the Benign setup at index 0.
			m_NumHitsBeforeSwitchToKill = m_BenignSpriteNames.Length;
			m_DefaultBandColor = m_BandSprite.color;
			GameReset();
		}
		
		protected override void GameReset()
		{
			m_HitCount = 0;
			// From no state, so ChangeState sets the Benign visuals up again even when already Benign.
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
					
					if( m_HitCount < m_NumHitsBeforeSwitchToKill ) {
						m_BenignCoverSprite.SetSprite( m_BenignSpriteNames[ m_HitCount ] );
					}
					else {
						ChangeState( State.Kill );
					}
				}
				else if( m_State == State.Kill ) {
					// Only the collider's own object is searched for Ball.
					Ball ball = collision_.collider.gameObject.GetComponent< Ball >();  // may be prefab.  don't use GetComponentInChildren
					if( ball != null ) {
						if( ! ball.GetIsInvincible() ) {
							// Capture proceeds only if the game accepts the Captured control
							// state; otherwise the ball passes without bump or kill.
							if( Game.instance.ChangeControlState( Game.ControlState.Captured ) ) {
								// Marks this bumper as the ball's capturer so release logic
								// elsewhere knows who holds it.
								ball.capturerToy = this;
								// Made kinematic and pinned at its current position so it stops
								// where it hit before Die runs.
								ball.rigidbody2D.isKinematic = true;
								ball.SetPlayerControlledPosition( ball.transform.position );
								ball.Die();
								
								PresentationEffect.TriggerAll( gameObject, "Kill" );
							}
						}
						else {
							// Special case.  Just bump.
							base.OnCollisionEnter2D( collision_ );
						}
					}
				}
			}
		}
		
		protected bool ChangeState( State state_ )
		{
			if( m_State != state_ ) {
				m_State = state_;
				
				// We don't use m_State in a switch anywhere,
				// so it's OK to assume/force initialization/reset here
				switch( m_State ) {
				case State.Benign:
					m_BenignCoverSprite.gameObject.SetActive( true );
					m_BenignCoverSprite.SetSprite( m_BenignSpriteNames[ 0 ] );
					m_KillCoverSprite.gameObject.SetActive( false );
					m_BandSprite.color = m_DefaultBandColor;
					break;
				case State.Kill:
					new PoolableReference< AudioObject >( AudioController.Play( m_SfxActivate ) );
					m_BenignCoverSprite.gameObject.SetActive( false );
					m_KillCoverSprite.gameObject.SetActive( true );
					m_BandSprite.color = m_KillBandColor;
					
					break;
				}
				return true;
			}
			return false;
		}
		#endregion
	}
}
