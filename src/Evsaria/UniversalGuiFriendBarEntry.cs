/*
 * Shows one friend leaderboard row. PopulateWithBaasId fills the score and rank, blanks the name
 * and asks the profile cache for that id, and the nested profile image requests the same id for
 * its picture. A refresh event whose profile has this row's baas id fills the name and moves the
 * row to Showing. Refreshes are only heard while the component is enabled.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria {
public class UniversalGuiFriendBarEntry : MonoBehaviour {
	public enum State {
		None,
		Hidden,
		Prepping,
		Showing
	}
	
	private State m_State = State.None;
	
	private string m_BaasId = null;
	private string m_FbId = null;
	
	public string baasId { get { return m_BaasId; }}

	[SerializeField] private GameObject m_AnimationOriginGob = null;
	[SerializeField] private UniversalGuiProfileImage m_UniversaleGuiProfileImage = null;
	[SerializeField] private UILabel m_NameLabel = null;
	[SerializeField] private UILabel m_ScoreLabel = null;
	[SerializeField] private UILabel m_RankLabel = null;
	[SerializeField] private UIButton m_MailButton;
	
	/// <summary>
	/// Returns null if instantiation gives no GameObject, or if the prefab carries no
	/// UniversalGuiFriendBarEntry.
	/// </summary>
	public static UniversalGuiFriendBarEntry Create(GameObject prefab_, Transform parent_) {
		UniversalGuiFriendBarEntry entry = null;
		GameObject gob = GameObject.Instantiate(prefab_) as GameObject;
		if (gob != null) {
			entry = gob.GetComponent<UniversalGuiFriendBarEntry>();
			gob.transform.Reparent(parent_);
		}
		return entry;
	}
	
	private void OnEnable() {
		ProfileCache.RefreshedProfileEvent += HandleRefreshedProfileEvent;
	}
	
	private void OnDisable() {
		ProfileCache.RefreshedProfileEvent -= HandleRefreshedProfileEvent;
	}
	
	private void HandleRefreshedProfileEvent(EventArgsProfile args_) {
		if ((args_.profile != null) && (args_.profile.baasId == m_BaasId)) {
			m_NameLabel.text = args_.profile.friendlyName;
			ChangeState(State.Showing);
		}
	}

	public void PopulateWithBaasId(string baasId_, int score_, int rank_) {
		m_BaasId = baasId_;
		m_NameLabel.text = string.Empty;
		// Digit grouping with a trailing zero placeholder: 1234567 becomes "1,234,567" and 0
		// becomes "0".
		m_ScoreLabel.text = string.Format("{0:#,###0}", score_);
		m_RankLabel.text = string.Format("{0:#,###0}", rank_);
		m_MailButton.gameObject.SetActive(false);
		
		// Prepping is entered before the request, so a refresh raised during the request is not
		// overwritten by Prepping afterwards.
		ChangeState(State.Prepping);
		m_UniversaleGuiProfileImage.PopulateWithBaasId(m_BaasId);
		
		Lanviria.ProfileCache.instance.RequestProfileByBaasId(m_BaasId);
	}
	
	public void Hide() {
		ChangeState(State.Hidden);
	}
	
    /// <summary>
    /// Returns false and skips every side effect when the state is unchanged. Prepping and Showing
    /// both just activate the animation root.
    /// </summary>
    private bool ChangeState(State state_) {
        if (m_State != state_) {
            m_State = state_;
            switch (m_State) {
            case State.Hidden:
				NGUITools.SetActive(m_AnimationOriginGob.gameObject, false);
                break;
            case State.Prepping:
                NGUITools.SetActive(m_AnimationOriginGob.gameObject, true);
				break;
            case State.Showing:
                NGUITools.SetActive(m_AnimationOriginGob.gameObject, true);
				break;
            }
            return true;
        }
        return false;
    }
}

}
