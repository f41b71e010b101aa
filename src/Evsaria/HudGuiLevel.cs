/*
 * Shows the level name and an optional MM:SS board timer while the board is in play. Both are
 * hidden whenever one of the first-time explanation panels starts, and shown again when that panel
 * finishes or the board is shown. The timer is refreshed every frame from the game's board timer
 * and dimmed while that timer is paused, as long as the main settings ask for a timer.
 */
using System;
using System.Text;
using UnityEngine;

namespace Evsaria
{
  public class HudGuiLevel : MonoBehaviour
  {
    #region States

    public enum State
    {
      None,
      Hidden,
      Showing,
    }

    /// <summary>
    /// Starts as None so the Hidden request from Start is a real change.
    /// </summary>
    private State m_State;

    #endregion

    /// <summary>
    /// Every Started event hides the HUD and every Finished event shows it, so the HUD is out of
    /// the way only while an explanation is on screen; OnDisable undoes each subscription.
    /// </summary>
    void OnEnable()
    {
      Game.ShowingBoardEvent += HandleShowEvent;
      Game.ResetEvent += HandleGameResetEvent;
      HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent += HandleHideEvent;
      HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent += HandleShowEvent;
      HudGuiFtueScoring.StartedExplainingScoringEvent += HandleHideEvent;
      HudGuiFtueScoring.FinishedExplainingScoringEvent += HandleShowEvent;
      HudGuiFtueMultiplierTimedOut.StartedExplainingMultiplierTimedOutEvent += HandleHideEvent;
      HudGuiFtueMultiplierTimedOut.FinishedExplainingMultiplierTimedOutEvent += HandleShowEvent;
      HudGuiFtueMultiplierSuspended.StartedExplainingMultiplierSuspendedEvent += HandleHideEvent;
      HudGuiFtueMultiplierSuspended.FinishedExplainingMultiplierSuspendedEvent += HandleShowEvent;
      HudGuiFtuePinValues.StartedExplainingPinValuesEvent += HandleHideEvent;
      HudGuiFtuePinValues.FinishedExplainingPinValuesEvent += HandleShowEvent;
    }

    void OnDisable()
    {
      Game.ShowingBoardEvent -= HandleShowEvent;
      Game.ResetEvent -= HandleGameResetEvent;
      HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent -= HandleHideEvent;
      HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent -= HandleShowEvent;
      HudGuiFtueScoring.StartedExplainingScoringEvent -= HandleHideEvent;
      HudGuiFtueScoring.FinishedExplainingScoringEvent -= HandleShowEvent;
      HudGuiFtueMultiplierTimedOut.StartedExplainingMultiplierTimedOutEvent -= HandleHideEvent;
      HudGuiFtueMultiplierTimedOut.FinishedExplainingMultiplierTimedOutEvent -= HandleShowEvent;
      HudGuiFtueMultiplierSuspended.StartedExplainingMultiplierSuspendedEvent -= HandleHideEvent;
      HudGuiFtueMultiplierSuspended.FinishedExplainingMultiplierSuspendedEvent -= HandleShowEvent;
      HudGuiFtuePinValues.StartedExplainingPinValuesEvent -= HandleHideEvent;
      HudGuiFtuePinValues.FinishedExplainingPinValuesEvent -= HandleShowEvent;
    }

    void HandleShowEvent(System.EventArgs args_)
    {
      ChangeState(State.Showing);
    }

    void HandleHideEvent(System.EventArgs args_)
    {
      ChangeState(State.Hidden);
    }

    void HandleGameResetEvent(System.EventArgs args_)
    {
    }

    #region Data

    [SerializeField] UIAnchor m_NameAnchor = null;
    [SerializeField] UILabel m_NameLabel = null;

    [SerializeField] UIAnchor m_TimerAnchor = null;
    [SerializeField] UILabel m_TimerLabel = null;
    float m_TimerStartingAlpha = 0.0f;
    StringBuilder m_TimerStringBuilder = new StringBuilder(6); // MM:SS.

    #endregion

    // Unity.
    void Start()
    {
      ChangeState(State.Hidden);
      // Levels reached through a journey node show a friendly name for that node; otherwise the
      // raw scene name is shown.
      if (string.IsNullOrEmpty(Main.instance.loadedJourneyNodeName))
        m_NameLabel.text = Main.instance.loadedSceneName;
      else
        m_NameLabel.text = EvsariaHelpers.FriendlyLevelName(Main.instance.loadedJourneyNodeName);
      // Kept as the normal alpha, restored after a pause has dimmed the label.
      m_TimerStartingAlpha = m_TimerLabel.alpha;
    }

 	/// <summary>
 	/// Switches only the timer anchor and leaves the state alone, so a later change to Showing or
 	/// Hidden can override it.
 	/// </summary>
 	public void ShowTimer(bool isShow_)
    {
        NGUITools.SetActive(m_TimerAnchor.gameObject, isShow_);
    }

    /// <summary>
    /// Runs while the anchor is hidden as well, so the label is already current when it appears.
    /// </summary>
    void Update()
    {
      if (Main.instance.isShowTimer)
      {
		// Timer.
		TimeSpan timeSpan = TimeSpan.FromSeconds(Game.instance.boardTimer);
		// Clearing and refilling one builder avoids creating a new one every frame.
		m_TimerStringBuilder.Length = 0;
		// Minutes and Seconds are components of the span, so hours are dropped and fractions cut:
		// 3725 seconds shows as 02:05, and 75.6 seconds as 01:15.
		m_TimerStringBuilder.AppendFormat("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
		m_TimerLabel.text = m_TimerStringBuilder.ToString();
		if (Game.instance.isBoardTimerPaused)
		{
		  m_TimerLabel.alpha = 0.5f;
		}
		else
		{
		  m_TimerLabel.alpha = m_TimerStartingAlpha;
		}
      }
    }

    private bool ChangeState(State state_)
    {
      if (m_State != state_)
      {
        m_State = state_;
        switch (m_State)
        {
        case State.Hidden:
          NGUITools.SetActive(m_NameAnchor.gameObject, false);
          NGUITools.SetActive(m_TimerAnchor.gameObject, false);
          break;
        case State.Showing:
          NGUITools.SetActive(m_NameAnchor.gameObject, true);
          // Without the timer setting, the timer anchor stays as the Hidden state left it, which
          // is off.
          if (Main.instance.isShowTimer)
          {
            NGUITools.SetActive(m_TimerAnchor.gameObject, true);
          }
          break;
        }
        return true;
      }
      return false;
    }
  }
}
