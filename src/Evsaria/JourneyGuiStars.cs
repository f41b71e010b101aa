/*
 * Keeps a label showing the user's lifetime star count. Start shows the count if local progression
 * is ready and 0 otherwise.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
	public class JourneyGuiStars : MonoBehaviour
	{
		[SerializeField] private UILabel m_StarCountLabel;

		// Hook up our event handlers.
		void OnEnable()
		{
			Progression.LocalProgressionLoadedEvent += HandleProgressionLoadedEvent;
			Progression.ServerProgressionLoadedEvent += HandleProgressionLoadedEvent;
		}

		void OnDisable()
		{
			Progression.LocalProgressionLoadedEvent -= HandleProgressionLoadedEvent;
			Progression.ServerProgressionLoadedEvent -= HandleProgressionLoadedEvent;
		}

		// called by events we subscribe to
		private void HandleProgressionLoadedEvent(EventArgsUserBoolString args_)
		{
			// Progression loads update the label only when their flag is true; otherwise the
			// current number stays on it.
			if (args_.b == true)
			{
				UpdateStarLabel(Main.instance.user.progression.lifetimeNumStarsEarned);
			}
		}

		// Use this for initialization
		void Start ()
		{
			if (Main.instance.user.progression.isLocalReady)
			{
				UpdateStarLabel(Main.instance.user.progression.lifetimeNumStarsEarned);
			}
			else
			{
				UpdateStarLabel(0);
			}
		}

		void UpdateStarLabel (uint quantity_)
		{
			m_StarCountLabel.text = quantity_.ToString();
		}
	}
}
