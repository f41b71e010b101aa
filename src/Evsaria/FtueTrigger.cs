using UnityEngine;
using System;
using System.Collections;
using Lanviria;

namespace Evsaria {
/// <summary>
/// Tutorial trigger volume. The ball must first pass m_NumHitsBeforeTrigger times, and after
/// m_MaxNumUses activations the colliders are disabled until a game reset.
/// </summary>
public class FtueTrigger : MonoBehaviour
{
	public delegate void FtueTriggerEventHandler<T>( T args_ );
	public enum Style { ThrusterLeft, ThrusterRight, ThrusterEither };

	//	SERIALIZABLES
	[SerializeField] protected int m_MaxNumUses = 1;				//	how many times the ball is allowed to hit the trigger to activate something

	[SerializeField] protected FtueTrigger.Style m_Style;
	protected int m_CurrNumUses = 0;			//	if zero, active and ready. if greater then 0, we've been used
	[SerializeField] protected bool m_DoesPause = false;        //which Ftue trigger will pause the game?
	[SerializeField] protected int m_NumHitsBeforeTrigger = 0;	//	how many times the ball is allowed to roll on, over, or by the trigger without using it
	protected int m_CurrNumHits = 0;			//	how many times the ball has hit it so far without triggering the card

	protected void SafeSendEvent<T>( FtueTriggerEventHandler<T> event_, T args_ )
	{
		if ( event_ != null )
			event_( args_ );
	}

	//	listen for the game being reset
	protected virtual void OnEnable()
	{
		Game.ResetEvent += HandleGameResetEvent;
	}
	protected virtual void OnDisable()
	{
		Game.ResetEvent -= HandleGameResetEvent;
	}

	/// <summary>
	/// Reset restores both counters and re-enables the colliders, so the trigger works again from
	/// the start.
	/// </summary>
	protected virtual void HandleGameResetEvent( EventArgs args_ )
	{
        // Set usage count back to 0.
		m_CurrNumUses = 0;
   		m_CurrNumHits = 0;
		Lanviria.Helpers.EnableColliders2D( gameObject, true );
	}

	//	on possible activation event
	protected virtual void OnTriggerEnter2D( Collider2D other_ )
	{
		Hit(other_);
	}

	//	do hit or no
	protected virtual bool Hit( Collider2D other_ )
	{
		//	see if its a ball
		if ( other_.tag == "Ball" ) {
			m_CurrNumHits++;

			//	see if we've actually hit yet - only after the much number of times allowed to hit
			if ( m_CurrNumHits > m_NumHitsBeforeTrigger ) {
				//	if so, we're being used so mark it - this check must happen before collider disable to allows the trigger to get off the hit at least once
				m_CurrNumUses++;

				//	see if we've been used up to the max number of times
				if ( m_CurrNumUses >= m_MaxNumUses ) {
					//	by turning off the trigger boxes, the level will continue on past this point
					Lanviria.Helpers.EnableColliders2D( gameObject, false );
				}

				return true;
			}
		}

		return false;
	}
}

/// <summary>
/// Thruster tutorial trigger. It announces entry with its style, swipe count and pause flag, and
/// can announce exit after a delay.
/// </summary>
public class FtueTriggerThruster : FtueTrigger
{
	public static event FtueTriggerEventHandler<EventArgsIntIntBool> EnteredTriggerEvent;
	public static event FtueTriggerEventHandler<EventArgs> ExitedTriggerEvent;

	//	SERIAlIZABLES
	[SerializeField] private bool m_DisableIfSwipeCountReached = false;
	[SerializeField] private int m_DisableSwipeCount = 0;
	[SerializeField] private bool m_DisableIfExit = false;
	[SerializeField] private int m_ShowForSwipeCount = 1;
	[SerializeField] private float m_DisableIfExitDelay = 0.5f;  //how long after the exit before the exit event is sent

	protected override void OnEnable()
	{
		base.OnEnable();	//	for our base
		Ball.ThrusterUsedEvent += HandleThrusterUsedEvent;
	}
	protected override void OnDisable()
	{
		base.OnDisable();	//	for our base
		Ball.ThrusterUsedEvent -= HandleThrusterUsedEvent;
	}

	/// <summary>
	/// Disables the colliders once the game-wide thruster count reaches m_DisableSwipeCount. This
	/// is independent of m_CurrNumUses.
	/// </summary>
	void HandleThrusterUsedEvent ( EventArgsBall args_ )
	{
		//	if ftueard specified that we are disabled after a certain number of swips occur, then check if we've reached that number of swipes
		if ( m_DisableIfSwipeCountReached && Game.instance.numThrustersUsed >= m_DisableSwipeCount ) {
			Lanviria.Helpers.EnableColliders2D( gameObject, false );
		}
	}

	protected override bool Hit( Collider2D other_ )
	{
		// Stops a pending delayed exit event
		StopAllCoroutines();

		if ( base.Hit( other_ ) ) {
			SafeSendEvent( EnteredTriggerEvent, new EventArgsIntIntBool( (int)m_Style, m_ShowForSwipeCount, m_DoesPause ) );
			return true; //this is ftuetriggerthruster event
		}

		return false;
	}

	protected void OnTriggerExit2D( Collider2D other_ ) 
	{
		if ( m_DisableIfExit && other_.tag == "Ball" ) {
			// A delay of zero or less sends the exit event at once instead of starting a
			// coroutine.
			if ( m_DisableIfExitDelay <= 0 ) {
				SafeSendEvent( ExitedTriggerEvent, EventArgs.Empty );
			} else {
				StartCoroutine( DelaySendExitEvent() );
			}
		}
	}

	 protected IEnumerator DelaySendExitEvent()
	 {
		yield return new WaitForSeconds( m_DisableIfExitDelay );
		SafeSendEvent( ExitedTriggerEvent, EventArgs.Empty );
	}
}
}
