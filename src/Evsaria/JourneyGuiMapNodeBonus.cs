/*
 * Bonus map node: a Level node whose scene and star requirement come from the bonus lists in
 * GlobalConfig, with a label showing progress toward that requirement.
 */
using UnityEngine;
using Parse;

//----------------------------------------------------------------------------------------------------------------------------------

namespace Evsaria
{
	// --------------------------------------------------------------------------------------------------------------------------------

	[ExecuteInEditMode]
	public class JourneyGuiMapNodeBonus : JourneyGuiMapNodeLevel
	{
		[SerializeField] UILabel m_StarReqLabel;

		/// <summary>
		/// Stays 0 if Init cannot map the node name to a bonus entry.
		/// </summary>
		int m_StarReq;

		protected override void Init()
		{
			int bonusNumber = -1;
			// A number of n reads index n-1 of both lists. For example, 2 gives index 1; numbers
			// outside 1..Count leave the scene name and requirement unset.
			if( Lanviria.Helpers.ExtractIntFromString( m_JourneyNodeName, ref bonusNumber ) )
			{
				if( bonusNumber > 0 && bonusNumber <= GlobalConfig.instance.bonusOrderList.Count )
				{
					m_SceneName = GlobalConfig.instance.bonusOrderList[bonusNumber - 1];
					m_StarReq = GlobalConfig.instance.bonusStarReqList[bonusNumber - 1];
				}
			}
		}

		protected override void SetStatusToProgression()
		{
			// The base call sets m_State first, so the label below reflects the new state.
			base.SetStatusToProgression();

		    if (Main.instance.user.isFullyLoggedIn && Main.instance.user.progression.isLocalReady)
			{
			    if (m_State == State.Locked)
			    {
			        // Shows lifetime stars earned against the requirement, for example "7/12".
			        m_StarReqLabel.text = Main.instance.user.progression.lifetimeNumStarsEarned + "/" + m_StarReq;
			    }
                else if (m_State == State.Exposed)
                {
                    m_StarReqLabel.text = "Unlocked!";
                    Lanviria.PresentationEffect.TriggerAll(m_StarReqLabel.gameObject, "Pulse");
                }
                else
                {
                    m_StarReqLabel.text = string.Empty;
                }
			}
		}

	}
}
