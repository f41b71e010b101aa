/*
 * Drives a flipper paddle from touch input and mirrors itself for right-side placement. Start
 * treats a negative x scale as the right side, flips its own scale, the bracket's scale and the
 * touch zone's scale back to positive x, and mirrors the bracket's position. It then configures
 * the paddle's hinge. Update keeps the paddle flipping while a valid touch is held.
 */
using UnityEngine;

namespace Evsaria
{
	public class Flipper : Toy
	{
		protected bool m_IsValidTouch;
		
		[SerializeField]
		protected FlipperPaddle m_FlipperPaddle;
		[SerializeField]
		protected GameObject m_BracketGob;
		
		[SerializeField]
		protected float m_PressedAngle = 45;
		[SerializeField]
		protected float m_RestAngle = -25;
		[SerializeField]
		protected float m_MotorSpeed = 1000;
		
		// These automatically flip the rest of themselves
		protected bool m_IsLeftSide = true;
		
		#region Functionality
		protected override void Start()
		{
			base.Start();
			// A positive x scale means the left side; e.g. a scale.x of -1 marks a right flipper
			// and is then reset to 1.
			m_IsLeftSide = ( transform.localScale.x > 0 );
			if( ! m_IsLeftSide ) {
				transform.localScale = new Vector3(
					- transform.localScale.x,
					transform.localScale.y,
					transform.localScale.z );
				m_BracketGob.transform.localScale = new Vector3(
					- m_BracketGob.transform.localScale.x,
					m_BracketGob.transform.localScale.y,
					m_BracketGob.transform.localScale.z );
				m_BracketGob.transform.localPosition = new Vector3(
					- m_BracketGob.transform.localPosition.x,
					m_BracketGob.transform.localPosition.y,
					m_BracketGob.transform.localPosition.z );
				if( m_TouchZoneGob != null )
				{
					m_TouchZoneGob.transform.localScale = new Vector3(
						- m_TouchZoneGob.transform.localScale.x,
						m_TouchZoneGob.transform.localScale.y,
						m_TouchZoneGob.transform.localScale.z );
				}
				
			}
			
			m_FlipperPaddle.Init( m_IsLeftSide, m_PressedAngle, m_RestAngle, m_MotorSpeed );
		}
		
		protected virtual void Update()
		{
			if( Game.instance.isFlippersEnabled && InputController.instance.touchCount > 0 ) {
				
				// In touch-toy-only mode, a new touch must hit this flipper's touch zone, and a
				// touch outside the zone stops the flipping. In the other mode, any new touch
				// anywhere counts.
				if( Main.instance.isTouchToyOnly ) {
					if( InputController.instance.IsGobInTouchHits( m_TouchZoneGob ) ) {
						if( InputController.instance.isTouchDown ) {
							m_IsValidTouch = true;
							Game.instance.PlayFlipperSound();
						}
					}
					else {
						m_IsValidTouch = false;
						m_FlipperPaddle.isFlipping = false;
					}
				}
				else if( InputController.instance.isTouchDown ) {
					m_IsValidTouch = true;
					Game.instance.PlayFlipperSound();
				}
				
				// A valid touch holds the paddle flipping until all touches end, flippers are
				// disabled or, in touch-toy-only mode, the touch leaves the zone.
				if( m_IsValidTouch ) {
					m_FlipperPaddle.isFlipping = true;
				}
			}
			else {
				m_IsValidTouch = false;
				m_FlipperPaddle.isFlipping = false;
			}
		}
		#endregion
	}
}
