/*
 * Shows a profile picture for a baas id. A placeholder sprite is shown while the profile cache is
 * asked for the profile. When a refresh event for that profile arrives, its picture is set on the
 * texture and the real assets replace the placeholder. A null id skips the request and shows only
 * the placeholder.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria {
public class UniversalGuiProfileImage : MonoBehaviour {
	public enum State {
		None,
		Hidden,
		Prepping,
		ShowingStandin,
		ShowingActual
	}
	
	private static readonly string TAG = typeof(UniversalGuiProfileImage).Name;
	
	private State m_State = State.None;
	
	private string m_FbId;
	private string m_BaasId;
	
	[SerializeField] private GameObject m_ActualProfileAssets = null;
	[SerializeField] private UISprite m_StandinSprite = null;
	[SerializeField] private UITexture m_ProfileTexture = null;
	
	private void OnEnable() {
		ProfileCache.RefreshedProfileEvent += HandleRefreshedProfileEvent;
	}
	
	private void OnDisable() {
		ProfileCache.RefreshedProfileEvent -= HandleRefreshedProfileEvent;
	}
	
	private void HandleRefreshedProfileEvent(EventArgsProfile args_) {
		if (args_.profile != null) {
			// Matches on either id; m_FbId is always cleared by PopulateWithBaasId, so in this
			// code the match is by baas id (a cleared fb id matches no profile).
			if ((m_FbId != null && args_.profile.fbId == m_FbId) || (args_.profile.baasId == m_BaasId)) {
				Helpers.Log(TAG + ": HandleRefreshedProfileEvent Refreshing our stuffs: m_FbId: " + m_FbId + ", m_BaasId: " + m_BaasId);
				// The picture is assigned before the state change that makes the real assets
				// visible.
				m_ProfileTexture.mainTexture = args_.profile.picture;
				ChangeState(State.ShowingActual);
			}
		}
	}
	
	/// <summary>
	/// The texture is cleared so a reused image does not keep the previous profile's picture.
	/// Because m_BaasId changes first, a late refresh for the old id no longer matches.
	/// </summary>
	public void PopulateWithBaasId(string baasId_) {
		Helpers.Log(TAG + ": PopulateWithBaasId called with baasId_ " + baasId_);
		m_FbId = null;
		if (baasId_ != null) {
			m_BaasId = baasId_;
			m_ProfileTexture.mainTexture = null;
			ChangeState(State.Prepping);
			Lanviria.ProfileCache.instance.RequestProfileByBaasId(m_BaasId);
		}
		else {
			m_BaasId = null;
			m_ProfileTexture.mainTexture = null;
			ChangeState(State.ShowingStandin);
		}
	}
	
	public void Hide() {
		ChangeState(State.Hidden);
	}
	
    /// <summary>
    /// Returns false with no side effects when the state is unchanged. Prepping and ShowingStandin
    /// look the same, and both show only the placeholder.
    /// </summary>
    private bool ChangeState(State state_) {
        if (m_State != state_) {
            m_State = state_;
            switch (m_State) {
            case State.Hidden:
				NGUITools.SetActive(m_ActualProfileAssets, false);
				NGUITools.SetActive(m_StandinSprite.gameObject, false);
                break;
            case State.Prepping:
	            NGUITools.SetActive(m_ActualProfileAssets, false);
	            NGUITools.SetActive(m_StandinSprite.gameObject, true);
				break;
            case State.ShowingStandin:
	            NGUITools.SetActive(m_ActualProfileAssets, false);
	            NGUITools.SetActive(m_StandinSprite.gameObject, true);
				break;
            case State.ShowingActual:
				NGUITools.SetActive(m_ActualProfileAssets, true);
				NGUITools.SetActive(m_StandinSprite.gameObject, false);
                break;
            }
            return true;
        }
        return false;
    }
}

}
