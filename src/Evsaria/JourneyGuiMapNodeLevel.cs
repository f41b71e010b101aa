/*
 * Level map node: Init maps the number in the node name to a scene in GlobalConfig's level order.
 * SetStatusToProgression sets the state and, for completed levels, the stars. A click while
 * exposed raises LevelButtonClickedEvent with the scene, node name and cutscene flag. The exposure
 * sequence runs the path animation, waits a second, switches to Exposed, plays the "Expose"
 * effect, waits the duration it returns, and then raises LevelButtonExposedEvent.
 */
using UnityEngine;
using System.Collections;
using Parse;
using Lanviria;

//----------------------------------------------------------------------------------------------------------------------------------

namespace Evsaria
{
	// --------------------------------------------------------------------------------------------------------------------------------

	[ExecuteInEditMode]
	public class JourneyGuiMapNodeLevel : JourneyGuiMapNode
	{
		[SerializeField] UISprite m_LockedButtonSprite;
		[SerializeField] UISprite m_ExposedButtonSprite;
        /// <summary>
        /// UpdateStars shows the first N of these sprites and hides the rest.
        /// </summary>
        [SerializeField] UISprite[] m_StarSprites = new UISprite[3];
		[SerializeField] UILabel m_ButtonLabel;
		[SerializeField] bool m_HasCutscene;

        /// <summary>
        /// Set by Init or through the sceneName setter; clicks are ignored while it is null or
        /// empty.
        /// </summary>
        protected string m_SceneName;
		
		/// <summary>
		/// Static, so one subscription covers every level node; the Bonus subclass raises the same
		/// events.
		/// </summary>
		public static event JourneyGuiMapNodeEventHandler<EventArgsStringStringBool> LevelButtonExposedEvent;
		public static event JourneyGuiMapNodeEventHandler<EventArgsStringStringBool> LevelButtonClickedEvent;

		public string sceneName
		{
			get { return m_SceneName; }
            set { m_SceneName = value; }
		}

		public bool hasCutscene
		{
			get { return m_HasCutscene; }
		}

		public override void OnButtonClick( GameObject gob_ )
		{
			// m_IsExposed is true in Exposed, Unlocking and Unlocked, so a level can be clicked
			// again after completion.
			if( m_IsExposed && !string.IsNullOrEmpty( m_SceneName ) )
			{
				SafeSendEvent<EventArgsStringStringBool>( LevelButtonClickedEvent, new EventArgsStringStringBool( m_SceneName, m_JourneyNodeName, m_HasCutscene ) );
			}
		}

        protected override void Init()
        {
            int levelNumber = -1;
            if (Lanviria.Helpers.ExtractIntFromString(m_JourneyNodeName, ref levelNumber))
            {
                // For example, levelNumber 3 selects levelOrderList[2]. Zero, negative or
                // too-large numbers leave m_SceneName unchanged.
                if (levelNumber > 0 && levelNumber <= GlobalConfig.instance.levelOrderList.Count)
                {
                    m_SceneName = GlobalConfig.instance.levelOrderList[levelNumber - 1];
                }
            }
        }

        //------------------------------------------------------------------------------------------------------------------------------------

        protected override void SetStatusToProgression()
		{
			if( Application.isPlaying )
			{
				ProgressionJourneyEntry entry = Main.instance.user.progression.FindEntryByNodeName( m_JourneyNodeName );
				if( entry != null )
				{
					if( entry.isComplete )
					{
						// This assumes a level node's entry is a ProgressionJourneyEntryLevel.
						// Stars are set before ChangeState, so they update even if the node is
						// already Unlocked and ChangeState does nothing.
						UpdateStars( ((ProgressionJourneyEntryLevel)entry).starRating );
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

		private void UpdateStars( int numStars_ )
		{
			// With three sprites and numStars_ 2, sprites 0 and 1 are shown and sprite 2 is
			// hidden; 0 or less hides all of them.
			for( int i = 0; i < m_StarSprites.Length; ++i )
			{
				if( i < numStars_ )
				{
					NGUITools.SetActive( m_StarSprites[i].gameObject, true );
				}
				else
				{
					NGUITools.SetActive( m_StarSprites[i].gameObject, false );
				}
			}
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		protected override void AnimateExtendingPathFinished()
		{
			base.AnimateExtendingPathFinished();
			StartCoroutine( DelayExposeButton( 1f ) );
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		private IEnumerator DelayExposeButton( float delay_ )
		{
			yield return new WaitForSeconds( delay_ );

			Destroy( m_AnimatedCurvySplineGob.gameObject );

			// The button must be Exposed before the "Expose" effect plays on it.
			ChangeState( State.Exposed );

			// The float returned by the effect is used as the wait before LevelButtonExposedEvent
			// fires.
			float delay = Lanviria.PresentationEffect.TriggerAll( this.gameObject, "Expose" );
			StartCoroutine( WaitForButtonToFinishExposing( delay ) );
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		private IEnumerator WaitForButtonToFinishExposing( float delay_ )
		{
			yield return new WaitForSeconds( delay_ );

			SafeSendEvent<EventArgsStringStringBool>( LevelButtonExposedEvent, new EventArgsStringStringBool( m_SceneName, m_JourneyNodeName, m_HasCutscene ) );
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		protected override bool ChangeState( State state_ )
		{
			// Returns false with no side effects when the state is unchanged. Locked and Exposing
			// show the locked sprite with no stars or highlight; the other states show the exposed
			// sprite.
			if( m_State != state_ )
			{
				m_State = state_;
				switch( m_State )
				{
				case State.Locked:
					ExposePath( false );
					NGUITools.SetActive( m_LockedButtonSprite.gameObject, true );
					NGUITools.SetActive( m_ExposedButtonSprite.gameObject, false );
					DestroyHighlight();
					UpdateStars( 0 );
					m_IsExposed = false;
					m_Button.isEnabled = false;
					break;

				case State.Exposing:
					ExposePath( false );
					// Stars are cleared here; Unlocking and Unlocked leave them as
					// SetStatusToProgression set them.
					UpdateStars( 0 );
					NGUITools.SetActive( m_LockedButtonSprite.gameObject, true );
					NGUITools.SetActive( m_ExposedButtonSprite.gameObject, false );
					DestroyHighlight();
					m_IsExposed = false;
					m_Button.isEnabled = false;
					StartExposingEffects();
					break;

				case State.Exposed:
					ExposePath( true );
					UpdateStars( 0 );
					NGUITools.SetActive( m_LockedButtonSprite.gameObject, false );
					NGUITools.SetActive( m_ExposedButtonSprite.gameObject, true );
					// Only the Exposed state gets a highlight, and only while the user is fully
					// logged in.
					CreateHighlight();
					m_IsExposed = true;
					m_Button.isEnabled = true;
					break;

				case State.Unlocking:
					ExposePath( true );
					NGUITools.SetActive( m_LockedButtonSprite.gameObject, false );
					NGUITools.SetActive( m_ExposedButtonSprite.gameObject, true );
					DestroyHighlight();
					m_IsExposed = true;
					m_Button.isEnabled = true;
					break;
					
				case State.Unlocked:
					ExposePath( true );
					NGUITools.SetActive( m_LockedButtonSprite.gameObject, false );
					NGUITools.SetActive( m_ExposedButtonSprite.gameObject, true );
					DestroyHighlight();
					m_IsExposed = true;
					m_Button.isEnabled = true;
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
