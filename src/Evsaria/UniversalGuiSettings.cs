/*
 * Drives the settings button and menu through a small state machine held in m_State. Static events
 * from the platform, settings, user and scene GUIs are subscribed in OnEnable and removed in
 * OnDisable. Scene load events pick Hidden or ShowingButton, while the settings button and the HUD
 * pause event open the menu. Opening the menu refreshes the toggles, the version and user id
 * labels and the Facebook reward display, then raises OpenEvent. Cancel raises CloseEvent and then
 * either returns to the button or hides everything, depending on which menu state was open.
 */
using UnityEngine;
using System;
using Lanviria;

namespace Evsaria
{
	// Displays the settings menu button, and handles the behavior of the settings menu and its buttons
	public class UniversalGuiSettings : MonoBehaviour
	{
		//  Public Delegates
		public delegate void UniversalGuiSettingsEventHandler<T>( T args_ );
		
		// Public events
		public static event UniversalGuiSettingsEventHandler<EventArgs> OpenEvent;
		/// <summary>
		/// CloseEvent is raised on cancel before the state changes, while OpenEvent is raised only
		/// after the menu anchor is active and its labels are filled.
		/// </summary>
		public static event UniversalGuiSettingsEventHandler<EventArgs> CloseEvent;
		
		/// <summary>
		/// None is only the starting value, so the first requested state always differs from it and
		/// takes effect.
		/// </summary>
		public enum State
		{
			None,
			Hidden,
			ShowingButton,
			ShowingMenuInFrontEnd,
			ShowingMenuInJourney,
			ShowingMenuInHud,
		}
		
		// Protected members
		State m_State = State.None;

		/// <summary>
		/// ChangeState shows the button anchor only in ShowingButton, and the menu anchor only in
		/// the two menu states it handles.
		/// </summary>
		[SerializeField] UIAnchor m_ButtonAnchor;
		[SerializeField] UIAnchor m_MenuAnchor;
		
		[SerializeField] UIButton 	m_FacebookButton;
		[SerializeField] UILabel	m_FacebookButtonLabel;
		[SerializeField] UILabel	m_FacebookRewardLabel;	// the letters, e.g. "Receive this Large Golden Chest ..."
		[SerializeField] UILabel	m_FacebookRewardQuantityLabel;	// the number, e.g. "... containing 7,500 Coins."
		
		[SerializeField] UIToggle	m_MusicToggle;
		[SerializeField] UIToggle 	m_SfxToggle;

		/// <summary>
		/// Deactivated every time a menu state is entered, whatever the notifications setting is.
		/// </summary>
		[SerializeField] GameObject m_NotificationsGob;
		[SerializeField] UIToggle 	m_NotificationsToggle;

		[SerializeField] UILabel m_UserIdLabel;
		[SerializeField] UILabel m_VersionLabel;
				
		// Invokes the given event if it has subscribers
		protected void SafeSendEvent<T>( UniversalGuiSettingsEventHandler<T> event_, T args_ )
		{
			// A static event with no subscribers is null, and invoking it directly would throw a
			// NullReferenceException.
			if ( event_ != null )
			{
				event_( args_ );
			}
		}
			   
		// MonoBehaviour functions
		
		void OnEnable()
		{	
			// These are static events, so each subscription must be removed in OnDisable;
			// otherwise they would keep calling into a disabled or destroyed component.
			Platform.DataLoadedEvent += HandlePlatformDataLoadedEvent;
			Lanviria.Settings.SettingsLoadedEvent	+= HandleSettingsLoadedEvent;
			
			User.LinkedWithFacebookEvent += HandleUserLinkedWithFacebookEvent;
			User.UnlinkedWithFacebookEvent += HandleUserUnlinkedWithFacebookEvent;
			
			JourneyGui.LoadingCompleteEvent += HandleInitInJourneyEvent;	
			HudGui.LoadingCompleteEvent += HandleInitInHudEvent;
			HudGuiPause.SettingsEvent += HandleShowMenuInHudEvent;
			
			FrontEndGui.FrontEndLoadedEvent += HandleInitInFrontEndEvent;
		}
		
		void OnDisable()
		{		
			Platform.DataLoadedEvent -= HandlePlatformDataLoadedEvent;
			Lanviria.Settings.SettingsLoadedEvent	-= HandleSettingsLoadedEvent;
			
			User.LinkedWithFacebookEvent -= HandleUserLinkedWithFacebookEvent;
			User.UnlinkedWithFacebookEvent -= HandleUserUnlinkedWithFacebookEvent;
			
			JourneyGui.LoadingCompleteEvent			-= HandleInitInJourneyEvent;	
			HudGui.LoadingCompleteEvent 		-= HandleInitInHudEvent;
			HudGuiPause.SettingsEvent			-= HandleShowMenuInHudEvent;
			
			FrontEndGui.FrontEndLoadedEvent			-= HandleInitInFrontEndEvent;
		}
		
		// Platform event handlers
		
		void HandlePlatformDataLoadedEvent( EventArgs args_ )
		{
			UpdateFacebookSettings();
		}
		
		void HandleSettingsLoadedEvent(EventArgs args_)
		{
			// Runs SetStatusToSettings again once settings finish loading, since earlier calls
			// skip the toggles while the instance is not ready.
			SetStatusToSettings();
		}
		
		void HandleUserLinkedWithFacebookEvent(EventArgsUser args_)
		{
			UpdateFacebookSettings();
		}

		void HandleUserUnlinkedWithFacebookEvent(EventArgsUser args_)
		{
			UpdateFacebookSettings();
		}											
		
		void HandleInitInJourneyEvent(EventArgs args_)
		{
			ChangeState( State.ShowingButton );
		}

		void HandleInitInHudEvent(EventArgs args_)
		{
			// Entering the HUD hides both anchors; there the menu is reached only through the
			// pause screen's settings event.
			ChangeState( State.Hidden );
		}
		
		void HandleShowMenuInHudEvent(EventArgs args_)
		{
			ChangeState( State.ShowingMenuInHud );
		}
		
		void HandleInitInFrontEndEvent(EventArgs args_)
		{
			ChangeState( State.ShowingButton );
		}
							
		// NGUI event handlers
		
		public void OnSettingsButtonClick(GameObject gob_)
		{
			// Opening from the button uses the Journey menu state, which makes cancel bring the
			// button back.
			ChangeState( State.ShowingMenuInJourney );
		}

		public void OnFbButtonClick(GameObject gob_)
		{
			var uiFbPrompt = UniversalGuiPopupFacebookPrompt.Create(transform);
			uiFbPrompt.Trigger();
		}
		
		public void OnMusicButtonClick(GameObject gob_)
		{
			// The toggle is flipped here by hand, and the new value is then pushed to the settings
			// instance.
			m_MusicToggle.value = !m_MusicToggle.value;
			Lanviria.Settings.instance.SetIsMusicEnabled(m_MusicToggle.value, true);
		}
		
		public void OnSfxButtonClick(GameObject gob_)
		{
			m_SfxToggle.value = !m_SfxToggle.value;
			Lanviria.Settings.instance.SetIsSfxEnabled(m_SfxToggle.value, true);
		}

		public void OnNotificationsButtonClick(GameObject gob_)
		{
			m_NotificationsToggle.value = !m_NotificationsToggle.value;
			Lanviria.Settings.instance.SetIsNotificationsEnabled(m_NotificationsToggle.value, true);
		}
		
		public void OnCancelButtonClick(GameObject gob_)
		{		
			SafeSendEvent(CloseEvent, EventArgs.Empty);
			
			// For example, ShowingMenuInJourney goes back to ShowingButton, while
			// ShowingMenuInHud, or any other state, goes to Hidden.
			if(m_State == State.ShowingMenuInJourney)
			{
				ChangeState(State.ShowingButton);			
			}
			else
			{
				ChangeState(State.Hidden);			
			}
		}
		
		public void OnTosButtonClick(GameObject gob_)
		{
			Helpers.Log("Showing Terms of Service web view");

			ShowWebView("http://prilabex.com/terms-service");			
		}

		public void OnPrivacyPolicyButtonClick(GameObject gob_)
		{
			Helpers.Log("Showing Privacy Polich web view");

			ShowWebView("http://prilabex.com/privacy-policy");	
		}
		
		public void OnHowToPlayButtonClick(GameObject gob_)
		{
			Helpers.Log("Showing How To Play web view");

			ShowWebView("http://prilabex.com/game/howtoplay.html");			
		}

		public void OnEmailSupportButtonClick(GameObject gob_)
		{
			Helpers.Log("Showing email support");
			ShowEmailSupport();
		}
		
		// Private functions
		
		void ShowWebView(string url_)
		{
 			EtceteraBinding.showWebPage(url_, false);
		}
		
		void ShowEmailSupport()
		{
   			// If the device cannot send mail, the click does nothing.
   			if(EtceteraBinding.isEmailAvailable())
  			{
				string subject;
				string body;
				
				// Logged-in users get their hex id in the subject and in the grey footer;
				// otherwise the subject is generic and the footer holds only the version.
				if (Main.instance.user.isFullyLoggedIn)
				{
					subject = "User " + Main.instance.user.baasIdAsHex + " needs help";
					body = "*enter text here*" + "<br><br><br><br><br>" + "<font color=\"AAAAAA\">\"" + "Riff the Robot" + "\"" + "<br>" + "User Id: " + Main.instance.user.baasIdAsHex + "<br>" + "version " + CurrentBundleVersion.version+"</font>";				
				}
				else
				{
					subject = "I need help";
					body = "*enter text here*" + "<br><br><br><br><br>" + "<font color=\"AAAAAA\">\"" + "Riff the Robot" + "\"" + "<br>" + "version " + CurrentBundleVersion.version +"</font>";
				}
				
				EtceteraBinding.showMailComposer( "support@prilabex.com", subject, body, true );
  			} 
		}
		
		void SetStatusToSettings()
		{
			// Before settings load, the toggles keep whatever values they had.
			if (Lanviria.Settings.instance.isReady)
			{
				m_MusicToggle.value = Lanviria.Settings.instance.isMusicEnabled;
				m_SfxToggle.value = Lanviria.Settings.instance.isSfxEnabled;
				m_NotificationsToggle.value = Lanviria.Settings.instance.isNotificationsEnabled;
			}
		}
		
		void UpdateFacebookSettings()
		{		
			// When logged out, the button is disabled and the reward text is hidden; when logged
			// in, the reward text shows only for users who have never linked.
			if (Main.instance.user.isFullyLoggedIn)
			{
				m_FacebookButton.isEnabled = true;
				
				if (Main.instance.user.progression.hasEverConnectedToFacebook == false)
				{
					m_FacebookRewardLabel.gameObject.SetActive(true);
					
					int rewardQty = 0;
					
					if( Platform.instance.TryGetFacebookLinkCoinRewardQuantity( out rewardQty ) )
					{
						// The format groups thousands, so 7500 becomes 7,500 with the current
						// culture's separator, and 0 stays 0.
						m_FacebookRewardQuantityLabel.text = string.Format( "{0:#,###0}", rewardQty );
					}
				}
				else
				{
					m_FacebookRewardLabel.gameObject.SetActive(false);
				}			
			}
			else
			{
				m_FacebookButton.isEnabled = false;
				m_FacebookRewardLabel.gameObject.SetActive(false);
			}
		}
				
		bool ChangeState( State state_ )
		{
			// Requesting the current state returns false and does nothing, so a repeated event
			// does not replay the intro effect or resend OpenEvent.
			if ( m_State != state_ )
			{
				m_State = state_;
				
				switch ( m_State )
				{
				case State.Hidden:
					NGUITools.SetActive( m_ButtonAnchor.gameObject, false );
					NGUITools.SetActive( m_MenuAnchor.gameObject, false );
					break;
				
				case State.ShowingButton:
					NGUITools.SetActive( m_ButtonAnchor.gameObject, true );
					NGUITools.SetActive( m_MenuAnchor.gameObject, false );
					PresentationEffect.TriggerAll( m_ButtonAnchor.gameObject, "Intro", PresentationEffect.PlayWhilePaused.Yes );
					break;
				
				case State.ShowingMenuInJourney:
				// Both menu states share this setup and differ only in where OnCancelButtonClick
				// goes afterwards.
				case State.ShowingMenuInHud:
					
					// Refreshed on every open, so the toggles match the settings instance at the
					// moment the menu appears.
					SetStatusToSettings();
					m_VersionLabel.text = "version " + CurrentBundleVersion.version;
					
					if (Main.instance.user.isFullyLoggedIn)
					{
						NGUITools.SetActiveSelf( m_UserIdLabel.gameObject, true );
						m_UserIdLabel.text = "User Id: " + Main.instance.user.baasIdAsHex;
					}
					else
					{
						NGUITools.SetActiveSelf( m_UserIdLabel.gameObject, false );
					}
									
					NGUITools.SetActive( m_ButtonAnchor.gameObject, false );
					NGUITools.SetActive( m_MenuAnchor.gameObject, true );
					
					m_NotificationsGob.SetActive( false );
					
					UpdateFacebookSettings();
					
					PresentationEffect.TriggerAll( m_MenuAnchor.gameObject, "Intro", PresentationEffect.PlayWhilePaused.Yes );
					
					SafeSendEvent( OpenEvent, EventArgs.Empty );
					break;
				}
				return true;
			}
			
			return false;
		}

	}
} // namespace Evsaria
