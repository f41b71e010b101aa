/*
 * Runs a Facebook link/unlink popup as a small state machine. Create loads the prefab from
 * Resources and starts it Hidden. Trigger then shows the unlink prompt when the user is both
 * linked and logged into Facebook, and otherwise the link prompt. The connect and deauthorize
 * buttons enter the Attempting states, which call into the user object. Its success events destroy
 * the popup, and its failure events return to the matching prompt. The coin reward label shows
 * only while the user has never connected to Facebook.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria {
public class UniversalGuiPopupFacebookPrompt : MonoBehaviour {
	/// <summary>
	/// Prefix for log lines, taken from the type name.
	/// </summary>
	private static readonly string TAG = typeof(UniversalGuiPopupFacebookPrompt).Name;
	
	public enum State {
		None,
		Hidden,
		ShowingLinkPrompt,
		AttemptingFbLink,
		ShowingUnlinkPrompt,
		AttemptingFbUnlink,
		ShowingSuccess
	}
	
	private State m_State = State.None;
	
	[SerializeField] UIAnchor m_Anchor = null;
	
	[SerializeField] private GameObject m_ConnectGob = null;
	[SerializeField] private GameObject m_DeauthorizeGob = null;
	
	[SerializeField] private UILabel m_FacebookRewardLabel = null;
	[SerializeField] private UILabel m_FacebookRewardQuantityLabel = null;
	
	private void OnEnable() {
		Platform.DataLoadedEvent += HandlePlatformDataLoadedEvent;
		User.LinkedWithFacebookEvent += HandleUserLinkedWithFacebookEvent;
		User.LinkWithFacebookFailedEvent += HandleUserLinkWithFacebookFailedEvent;
		User.UnlinkedWithFacebookEvent += HandleUserUnlinkedWithFacebookEvent;
		User.UnlinkWithFacebookFailedEvent += HandleUserUnlinkWithFacebookFailedEvent;
	}
	
	private void OnDisable() {
		Platform.DataLoadedEvent -= HandlePlatformDataLoadedEvent;
		User.LinkedWithFacebookEvent -= HandleUserLinkedWithFacebookEvent;
		User.LinkWithFacebookFailedEvent -= HandleUserLinkWithFacebookFailedEvent;
		User.UnlinkedWithFacebookEvent -= HandleUserUnlinkedWithFacebookEvent;
		User.UnlinkWithFacebookFailedEvent -= HandleUserUnlinkWithFacebookFailedEvent;
	}
	
	/// <summary>
	/// Re-reads the reward so that a quantity which could not be read when the prompt opened gets
	/// filled in.
	/// </summary>
	private void HandlePlatformDataLoadedEvent(System.EventArgs args_) {
		UpdateFacebookReward();
	}
	
	/// <summary>
	/// ShowingSuccess calls Destroy, which Unity defers to the end of the frame, so the reward
	/// update after it still runs on a live object. The handlers don't check the current state, so
	/// a result heard at any point moves the popup.
	/// </summary>
	private void HandleUserLinkedWithFacebookEvent(EventArgsUser args_) {
		ChangeState(State.ShowingSuccess);
		UpdateFacebookReward();
	}
	
	/// <summary>
	/// A failed link returns to the link prompt, and since the state differs the intro animations
	/// play again.
	/// </summary>
	private void HandleUserLinkWithFacebookFailedEvent(EventArgsUser args_) {
		ChangeState(State.ShowingLinkPrompt);
	}
	
	private void HandleUserUnlinkedWithFacebookEvent(EventArgsUser args_) {
		ChangeState(State.ShowingSuccess);
		UpdateFacebookReward();
	}
	
	private void HandleUserUnlinkWithFacebookFailedEvent(EventArgsUser args_) {
		ChangeState(State.ShowingUnlinkPrompt);
	}
	
	// Called by the connect button.
	public void OnConnectButtonClick(GameObject gob_) {
		// A second click while already in AttemptingFbLink is ignored by ChangeState, so
		// LinkWithFacebook is not called twice.
		ChangeState(State.AttemptingFbLink);
	}
	
	// Called by the deauthorize button.
	public void OnDeauthorizeButtonClick(GameObject gob_) {
		ChangeState(State.AttemptingFbUnlink);
	}
	
	// Called by the cancel button.
	public void OnCancelButtonClick(GameObject gob_) {
		SelfDestruct();
	}
	
	/// <summary>
	/// Moving from None to Hidden right away deactivates the anchor, so nothing is visible until
	/// Trigger is called.
	/// </summary>
	public static UniversalGuiPopupFacebookPrompt Create(Transform parent_) {
		UniversalGuiPopupFacebookPrompt prompt = null;
		GameObject gob = GameObject.Instantiate(Resources.Load("Prefabs/Gui/UniversalGuiPopupFacebookPrompt")) as GameObject;
		if (gob != null) {
			prompt = gob.GetComponent<UniversalGuiPopupFacebookPrompt>();
			prompt.transform.Reparent(parent_);
			prompt.ChangeState(State.Hidden);
		}
		return prompt;
	}
	
	public void Trigger() {
		if (Main.instance.user.isBaasLinkedWithFacebook && Main.instance.user.isLoggedIntoFb) {
			ChangeState(State.ShowingUnlinkPrompt);
		}
		else {
			ChangeState(State.ShowingLinkPrompt);
		}
	}
	
	/// <summary>
	/// If the quantity can't be read, the quantity label keeps whatever text it had. Once the user
	/// has ever connected, the whole reward label is hidden.
	/// </summary>
	private void UpdateFacebookReward() {
		if (!Main.instance.user.progression.hasEverConnectedToFacebook) {
			m_FacebookRewardLabel.gameObject.SetActive(true);
			
			int quantity = 0;
			if (Platform.instance.TryGetFacebookLinkCoinRewardQuantity(out quantity)) {
				m_FacebookRewardQuantityLabel.text = string.Format("{0:#,###0}", quantity);
			}
		}
		else {
			m_FacebookRewardLabel.gameObject.SetActive(false);
		}
	}
		
	private void SelfDestruct() {
		Destroy(gameObject);
	}
	
    /// <summary>
    /// The single-argument form always plays the intro animations.
    /// </summary>
    private bool ChangeState(State state_) {
	    return ChangeState(state_, true);
    }
	
    /// <summary>
    /// Returns false with no side effects when the state is unchanged. Showing states pick which of
    /// the connect or deauthorize groups is visible, then trigger the shared Intro effect and the
    /// prompt's own effect. Attempting states only start the request and leave the prompt on
    /// screen.
    /// </summary>
    private bool ChangeState(State state_, bool doAnimation_) {
        if (m_State != state_) {
            m_State = state_;
            switch (m_State) {
            case State.Hidden:
				Helpers.Log(TAG + ": Changing to Hidden");

				NGUITools.SetActive(m_Anchor.gameObject, false);
                break;
            case State.ShowingLinkPrompt:
				Helpers.Log(TAG + ": Changing to ShowingLinkPrompt");
			
	            NGUITools.SetActive(m_Anchor.gameObject, true);
				m_ConnectGob.SetActive(true);
				UpdateFacebookReward();
				m_DeauthorizeGob.SetActive(false);
                if (doAnimation_) {
					PresentationEffect.TriggerAll(m_Anchor.gameObject, "Intro");
					PresentationEffect.TriggerAll(m_Anchor.gameObject, "IntroConnect");
				}
                break;
            case State.AttemptingFbLink:
				Helpers.Log(TAG + ": Changing to AttemptingFbLink");
				
				Main.instance.user.LinkWithFacebook();
                break;
            case State.ShowingUnlinkPrompt:
				Helpers.Log(TAG + ": Changing to ShowingUnlinkPrompt");
			
	            NGUITools.SetActive(m_Anchor.gameObject, true);
				m_ConnectGob.SetActive(false);
				m_DeauthorizeGob.SetActive(true);
                if (doAnimation_) {
					PresentationEffect.TriggerAll(m_Anchor.gameObject, "Intro");
					PresentationEffect.TriggerAll(m_Anchor.gameObject, "IntroDeauthorize");
				}
                break;
            case State.AttemptingFbUnlink:
				Helpers.Log(TAG + ": Changing to AttemptingFbUnlink");
				
				Main.instance.user.UnlinkWithFacebook();
                break;
            case State.ShowingSuccess:
				Helpers.Log(TAG + ": Changing to ShowingSuccess");
				
				SelfDestruct();
                break;
            }
            return true;
        }
        return false;
    }
}

}
