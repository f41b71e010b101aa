/*
 * Gate map node: it takes its state from the progression entry for its name, and raises static
 * events when exposed by the path animation and when clicked while exposed. The gate button is
 * clickable only in Exposed. After the path animation there is a one-second pause, then the clone
 * is removed, the gate becomes Exposed and GateButtonExposedEvent fires.
 */
using UnityEngine;
using System.Collections;
using Lanviria;

//----------------------------------------------------------------------------------------------------------------------------------

namespace Evsaria
{
	// --------------------------------------------------------------------------------------------------------------------------------

	[ExecuteInEditMode]
    public class JourneyGuiMapNodeGate : JourneyGuiMapNode
	{
		//------------------------------------------------------------------------------------------------------------------------------------

        public static event JourneyGuiMapNodeEventHandler<EventArgsString> GateButtonExposedEvent;
        /// <summary>
        /// Both events are static and shared by every gate; subscribers receive the gate's node
        /// name.
        /// </summary>
        public static event JourneyGuiMapNodeEventHandler<EventArgsString> GateButtonClickedEvent;

		//------------------------------------------------------------------------------------------------------------------------------------

		protected override void Init()
		{
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		public override void OnButtonClick( GameObject gob_ )
		{
			// Clicks count only in Exposed, the one state that sets m_IsExposed, and only when the
			// node has a name.
			if( m_IsExposed && !string.IsNullOrEmpty( m_JourneyNodeName ) )
			{
				SafeSendEvent<EventArgsString>( GateButtonClickedEvent, new EventArgsString( m_JourneyNodeName ) );
			}
		}

        //------------------------------------------------------------------------------------------------------------------------------------

		protected override void SetStatusToProgression()
		{
            if (Application.isPlaying)
			{
				// A missing entry means Locked, an incomplete entry means Exposed, and a complete
				// entry means Unlocked.
				ProgressionJourneyEntry entry = Main.instance.user.progression.FindEntryByNodeName( m_JourneyNodeName );
				if( entry != null )
				{
					if( entry.isComplete )
					{
						ChangeState( State.Unlocked );
					}
					else
					{
						ChangeState( State.Exposed );
					}
				}
				else
				{
					ChangeState( State.Locked );
				}
			}
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		protected override void AnimateExtendingPathFinished()
		{
			base.AnimateExtendingPathFinished();
			// The one-second pause comes after the path finishes growing and before the button
			// becomes usable.
			StartCoroutine( DelayExposeButton( 1f ) );
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		private IEnumerator DelayExposeButton( float delay_ )
		{
			yield return new WaitForSeconds( delay_ );

			// Removes the animated clone; the original spline then shows the exposed material via
			// ExposePath(true).
			Destroy( m_AnimatedCurvySplineGob.gameObject );

			ChangeState( State.Exposed );

            SafeSendEvent<EventArgsString>( GateButtonExposedEvent, new EventArgsString( m_JourneyNodeName ) );
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		protected override bool ChangeState( State state_ )
		{
			// Setting the same state again does nothing and returns false, so repeated load events
			// do not replay effects such as the Unlock effect.
			if( m_State != state_ )
			{
				m_State = state_;
				switch( m_State )
				{
				case State.Locked:
					ExposePath( false );
					m_IsExposed = false;
					m_Button.isEnabled = false;
					break;

				case State.Exposing:
					// The path keeps the locked material until the animation finishes.
					ExposePath( false );
					m_IsExposed = false;
					m_Button.isEnabled = false;
					StartExposingEffects();
					break;

				case State.Exposed:
					ExposePath( true );
					m_IsExposed = true;
					m_Button.isEnabled = true;
					break;

				case State.Unlocking:
					ExposePath( true );
					// Unlocking and Unlocked both leave the gate button disabled.
					m_IsExposed = false;
					m_Button.isEnabled = false;
					break;

				case State.Unlocked:
					ExposePath( true );
					m_IsExposed = false;
					m_Button.isEnabled = false;
                    // Plays whenever the gate enters Unlocked, including on the first status set
                    // after loading.
                    PresentationEffect.TriggerAll( this.gameObject, "Unlock" );
					break;

				default:
					break;
				}

				return true;
			}
			return false;
		}
	}
}
