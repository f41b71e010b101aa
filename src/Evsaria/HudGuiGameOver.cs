/*
 * Drives the end-of-round overlay as a small state machine fed by static game events. A game-over
 * start shows exit-gate rewards after a pause. The game-over result then either opens the failure
 * menu at once or runs a timed success sequence. The success path chains stages through
 * coroutines, each waiting for the duration returned by the effects it triggered, and tallies the
 * score with two number animators while revealing stars as thresholds pass. Star progress is one
 * counter shared by the stage and tally methods, and button clicks and both end screens are
 * announced through static events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lanviria;

namespace Evsaria
{
  public class HudGuiGameOver : MonoBehaviour
  {
    public delegate void HudGuiGameOverEventHandler<T>(T args_);

    #region States

    public enum State
    {
      None,
      Hidden,
      ShowingExitReward,
      TransitionToSuccess,
      ShowingSuccess,
      TransitionToFailure,
      ShowingFailure,
    }

    /// <summary>
    /// Starts as None, the enum default, so the first ChangeState(Hidden) from Start counts as a
    /// change and really hides the panels.
    /// </summary>
    private State m_State;

    #endregion

    /// <summary>
    /// Static events are shared by every instance of this component, so subscribers need no
    /// reference to it.
    /// </summary>
    public static event HudGuiGameOverEventHandler<System.EventArgs> GoToJourneyEvent;
    public static event HudGuiGameOverEventHandler<System.EventArgs> GoToRestartEvent;
    public static event HudGuiGameOverEventHandler<System.EventArgs> GoToNextLevelEvent;
    public static event HudGuiGameOverEventHandler<System.EventArgs> ShowingSuccessEvent;
    public static event HudGuiGameOverEventHandler<System.EventArgs> ShowingFailureEvent;
    public static event HudGuiGameOverEventHandler<EventArgsInt> SuccessTallyStarScoreThresholdReachedEvent;

    /// <summary>
    /// An event with no subscribers is a null field and invoking it would throw, so the check makes
    /// every send optional.
    /// </summary>
    protected void SafeSendEvent<T>(HudGuiGameOverEventHandler<T> event_, T args_)
    {
      if (event_ != null)
      {
        event_(args_);
      }
    }

    /// <summary>
    /// Each subscription is removed again in OnDisable so the static game events stop calling a
    /// disabled or destroyed component.
    /// </summary>
    void OnEnable()
    {
      Game.ShowingBoardEvent += HandleHideEvent;
      Game.ShowingGameOverStartedEvent += HandleShowExitRewardEvent;
      Game.ShowingGameOverEvent += HandleShowEvent;
      Game.ResetEvent += HandleHideEvent;
    }

    void OnDisable()
    {
      Game.ShowingBoardEvent -= HandleHideEvent;
      Game.ShowingGameOverStartedEvent -= HandleShowExitRewardEvent;
      Game.ShowingGameOverEvent -= HandleShowEvent;
      Game.ResetEvent -= HandleHideEvent;
    }

    void HandleShowExitRewardEvent(System.EventArgs args_)
    {
      ChangeState(State.ShowingExitReward);
    }

    /// <summary>
    /// The bool carries the round result: true starts the staged success sequence, false goes
    /// straight to the finished failure screen with no tally.
    /// </summary>
    void HandleShowEvent(EventArgsBool args_)
    {
      if (args_.b)
      {
        ChangeState(State.TransitionToSuccess);
      }
      else
      {
        ChangeState(State.ShowingFailure);
      }
    }

    void HandleHideEvent(System.EventArgs args_)
    {
      ChangeState(State.Hidden);
    }

    /// <summary>
    /// The button handlers only announce the choice; what happens next is left to subscribers.
    /// </summary>
    public void OnJourneyButtonClick(GameObject gob_)
    {
      SafeSendEvent(GoToJourneyEvent, System.EventArgs.Empty);
    }

    public void OnRestartButtonClick(GameObject gob_)
    {
      SafeSendEvent(GoToRestartEvent, System.EventArgs.Empty);
    }

    public void OnNextLevelButtonClick(GameObject gob_)
    {
      SafeSendEvent(GoToNextLevelEvent, System.EventArgs.Empty);
    }

    #region Data

    [SerializeField] UIAnchor m_MenuAnchor = null;
    [SerializeField] GameObject m_SuccessMenuGob = null;
    /// <summary>
    /// Indexed by star number; TriggerNewStars indexes m_SuccessStarGobs directly, so it must hold
    /// at least as many entries as the most stars a score can earn.
    /// </summary>
    [SerializeField] List<GameObject> m_SuccessStarGobs = new List<GameObject>(3);
    [SerializeField] List<GameObject> m_SuccessStarBackgroundGobs = new List<GameObject>(3);
    /// <summary>
    /// Stars already revealed in the current success run; reset in stage 1 and advanced only by
    /// TriggerNewStars, so no star is triggered twice.
    /// </summary>
    int m_SuccessNumShowingStars = 0;
    [SerializeField] GameObject m_SuccessStarsContainerGob = null;
    [SerializeField] UILabel m_SuccessFinalScoreLabel = null;
    /// <summary>
    /// The number animators are not serialized; Start fetches them from the score labels.
    /// </summary>
    NguiExtensionNumberAnimator m_SuccessFinalScoreNumberAnimator = null;
    [SerializeField] GameObject m_SuccessRewardsGob = null;
    [SerializeField] GameObject m_MathBackgroundVisualsGob = null;
    [SerializeField] GameObject m_BallVisualsGob = null;
    [SerializeField] GameObject m_SuccessExitGateGob = null;
    [SerializeField] UILabel m_SuccessExitGateBaseScoreLabel = null;
    [SerializeField] UILabel m_SuccessExitGateMultiplierLabel = null;
    [SerializeField] UILabel m_SuccessExitGateTotalScoreLabel = null;
    NguiExtensionNumberAnimator m_SuccessExitGateTotalScoreNumberAnimator = null;
    [SerializeField] GameObject m_FailureMenuGob = null;

    [SerializeField] GameObject m_BackgroundOverlayGob = null;
    [SerializeField] GameObject m_PortalVisualsGob = null;
    [SerializeField] GameObject m_ButtonsGob = null;
    [SerializeField] UIButton m_JourneyButton = null;
    [SerializeField] UIButton m_RestartButton = null;
    [SerializeField] UIButton m_NextLevelButton = null;

    [SerializeField] GameObject m_PrefabHudGuiEffectExitReward = null;
    [SerializeField] UIAnchor m_ExitRewardAnchor = null;
    [SerializeField] UILabel m_ExitRewardTitleLabel = null;

    #endregion

    // Unity.
    void Start()
    {
      // This has to happen before success stage 2, which drives both animators.
      m_SuccessFinalScoreNumberAnimator = m_SuccessFinalScoreLabel.GetComponent<NguiExtensionNumberAnimator>();
      m_SuccessExitGateTotalScoreNumberAnimator = m_SuccessExitGateTotalScoreLabel.GetComponent<NguiExtensionNumberAnimator>();

      ChangeState(State.Hidden);
    }

    /// <summary>
    /// Runs a state's entry actions only when the state actually changes and reports whether it
    /// did; asking for the current state again does nothing, so a repeated event cannot restart a
    /// sequence.
    /// </summary>
    private bool ChangeState(State state_)
    {
      if (m_State != state_)
      {
        m_State = state_;
        switch (m_State)
        {
        case State.Hidden:
          {
            NGUITools.SetActive(m_MenuAnchor.gameObject, false);
            NGUITools.SetActive(m_ExitRewardAnchor.gameObject, false);
          }
          break;
        case State.ShowingExitReward:
          {
            // The 1.5 second pause runs inside the coroutine, so the state is already
            // ShowingExitReward when this returns.
            StartCoroutine(TriggerExitReward(1.5f));
          }
          break;
        case State.TransitionToSuccess:
          {
            // Only starts stage 0; the stage chain itself requests ShowingSuccess when it ends.
            TriggerSuccessStage0();
          }
          break;
        // Entered from the end of stage 4 once the tally is done: brings in the backdrop, visuals
        // and buttons, then announces the success screen.
        case State.ShowingSuccess:
          {
            NGUITools.SetActive(m_BackgroundOverlayGob, true);
            NGUITools.SetActive(m_PortalVisualsGob, true);
            NGUITools.SetActive(m_ButtonsGob, true);
            m_NextLevelButton.gameObject.SetActive(true);
            NGUITools.SetActive(m_MathBackgroundVisualsGob, true);
            PresentationEffect.TriggerAll(m_MathBackgroundVisualsGob, "MathBackgroundIntro");
            NGUITools.SetActive(m_BallVisualsGob, true);
            PresentationEffect.TriggerAll(m_BallVisualsGob, "BallIntro");
            NGUITools.SetActive(m_SuccessExitGateGob, true);
            PresentationEffect.TriggerAll(m_ButtonsGob, "ButtonIntro");
            SafeSendEvent(ShowingSuccessEvent, System.EventArgs.Empty);
          }
          break;
        case State.ShowingFailure:
          {
            NGUITools.SetActive(m_MenuAnchor.gameObject, true);
            NGUITools.SetActive(m_SuccessMenuGob, false);
            NGUITools.SetActive(m_FailureMenuGob, true);
            PresentationEffect.TriggerAll(m_FailureMenuGob, "FailureIntro");
            PresentationEffect.TriggerAll(m_JourneyButton.gameObject, "ButtonIntro");
            PresentationEffect.TriggerAll(m_RestartButton.gameObject, "ButtonIntro");
            // Failure offers only back and retry; the next-level button is switched off here and
            // back on when a success shows.
            m_NextLevelButton.gameObject.SetActive(false);
            SafeSendEvent(ShowingFailureEvent, System.EventArgs.Empty);
          }
          break;
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Passing true to GetComponentsInChildren includes buttons on inactive objects, so hidden
    /// buttons are switched too.
    /// </summary>
    void EnableAllInteraction(bool enable_)
    {
      UIButton[] buttons = GetComponentsInChildren<UIButton>(true);
      for (int i = 0; i < buttons.Length; ++i)
      {
        buttons[i].isEnabled = enable_;
      }
    }

    /// <summary>
    /// Lays reward effects out in a row centred on x = 0, 140 units apart, each starting 0.2
    /// seconds after the one before.
    /// </summary>
    private System.Collections.IEnumerator TriggerExitReward(float delay_)
    {
      yield return new WaitForSeconds(delay_);

      // Trigger the reward.
      List<ExitReward> rewards = Game.instance.GetObtainedExitRewards();
      // A failed round obtains no rewards: the list is null.
      if (null == rewards)
      {
        yield break;
      }
      float spacing = 140.0f;
      // For 3 rewards: width = 2 × 140 = 280 and startX = −140, so the effects land at −140, 0 and
      // 140; a single reward gives width 0 and sits at 0.
      float width = (rewards.Count - 1) * spacing;
      float startX = -width * 0.5f;

      // The title wording follows the count, but the title is shown only when the first reward has
      // a style; rewards whose style is None get no effect in the loop below.
      if ((rewards.Count > 0) && (rewards[0].style != ExitReward.Style.None))
      {
        m_ExitRewardAnchor.gameObject.SetActive(true);
        if (1 == rewards.Count)
        {
          m_ExitRewardTitleLabel.text = "Exit Gate Reward!";
        }
        else
        {
          m_ExitRewardTitleLabel.text = "Exit Gate Rewards!";
        }
        PresentationEffect.TriggerAll(m_ExitRewardTitleLabel.gameObject, "ExitReward");
      }

      for (int i = 0; i < rewards.Count; ++i)
      {
        if (rewards[i].style != ExitReward.Style.None)
        {
          HudGuiEffectExitReward fx = HudGuiEffectExitReward.Create(m_PrefabHudGuiEffectExitReward, transform);
          if (fx != null)
          {
            // Each effect starts at the exit collector's reward socket, converted from world space
            // to NGUI screen space, and moves to its slot in the row.
            fx.Trigger(Helpers.WorldToNguiScreenPoint(Game.instance.exitCollector.rewardSocket.transform.position), new Vector3(startX + (spacing * i), 0.0f, 0.0f), 0.2f * i, rewards[i]);
          }
        }
      }
    }

    /// <summary>
    /// Stage 0 resets the success menu to its first step: most panels are hidden, and the final
    /// score label shows the plain score before any bonus.
    /// </summary>
    private void TriggerSuccessStage0()
    {
      NGUITools.SetActive(m_MenuAnchor.gameObject, true);
      NGUITools.SetActive(m_SuccessMenuGob, true);
      NGUITools.SetActive(m_FailureMenuGob, false);
      NGUITools.SetActive(m_MathBackgroundVisualsGob, false);
      NGUITools.SetActive(m_BallVisualsGob, false);
      NGUITools.SetActive(m_SuccessRewardsGob, false);
      NGUITools.SetActive(m_SuccessExitGateGob, false);
      NGUITools.SetActive(m_SuccessFinalScoreLabel.gameObject, true);
      NGUITools.SetActive(m_PortalVisualsGob, false);
      NGUITools.SetActive(m_BackgroundOverlayGob, false);
      NGUITools.SetActive(m_ButtonsGob, false);
      ShowStarBackgrounds(false);

      PresentationEffect.HaltAll(m_SuccessFinalScoreLabel.gameObject, "Pulse");
      // The format groups thousands with commas, so 12345 shows as 12,345 and 0 as 0.
      m_SuccessFinalScoreLabel.text = string.Format("{0:#,###0}", Game.instance.scoringSystem.score);

      PresentationEffect.InitAll(gameObject);
      PresentationEffect.TriggerAll(m_SuccessMenuGob, "ScoreSfx");
      // The value TriggerAll returns for the Stage0 effects becomes the wait before stage 1.
      float duration = PresentationEffect.TriggerAll(m_SuccessMenuGob, "Stage0");
      StartCoroutine(WaitUntilSuccessStage0Finished(duration));
    }

    private System.Collections.IEnumerator WaitUntilSuccessStage0Finished(float delay_)
    {
      yield return new WaitForSeconds(delay_);

      TriggerSuccessStage1();
    }

    /// <summary>
    /// Stage 1 reveals the stars already earned by the plain score and fills in the exit-gate
    /// breakdown: base bucket score, multiplier and their result.
    /// </summary>
    private void TriggerSuccessStage1()
    {
      NGUITools.SetActive(m_BackgroundOverlayGob, true);
      ShowStarBackgrounds(true);
      // Resetting before the reveal makes a second success run start again from star 0.
      m_SuccessNumShowingStars = 0;
      TriggerNewStars(Game.instance.scoringSystem.GetNumStarsForScore(Game.instance.scoringSystem.score));

      NGUITools.SetActive(m_SuccessExitGateGob, true);
      m_SuccessExitGateBaseScoreLabel.text = string.Format("{0:#,###0}", Game.instance.scoringSystem.baseCollectorBucketScore);
      m_SuccessExitGateMultiplierLabel.text = "x" + Game.instance.scoringSystem.multiplier;
      m_SuccessExitGateTotalScoreLabel.text = string.Format("{0:#,###0}", Game.instance.scoringSystem.finalCollectorBucketScore);

      float delay = PresentationEffect.TriggerAll(m_SuccessMenuGob, "Stage1");
      StartCoroutine(WaitUntilSuccessStage1Finished(delay));
    }

    private System.Collections.IEnumerator WaitUntilSuccessStage1Finished(float delay_)
    {
      yield return new WaitForSeconds(delay_);

      TriggerSuccessStage2();
    }

    /// <summary>
    /// Stage 2 runs the tally: both animators get beginDelay as their last argument, and
    /// UpdateSuccessStage2 polls for the same 1.8 seconds.
    /// </summary>
    private void TriggerSuccessStage2()
    {
      float beginDelay = 1.8f;
      float triggerDelay = PresentationEffect.TriggerAll(m_SuccessMenuGob, "Stage2");
      m_SuccessExitGateTotalScoreNumberAnimator.Trigger(Game.instance.scoringSystem.finalCollectorBucketScore, 0.0f, beginDelay);
      // The final score animator goes from the plain score to the final total, and its current
      // value drives the star reveals.
      m_SuccessFinalScoreNumberAnimator.Trigger(Game.instance.scoringSystem.score, Game.instance.scoringSystem.finalTotalScore, beginDelay);
      StartCoroutine(UpdateSuccessStage2(beginDelay));
    }

    /// <summary>
    /// Each frame turns the animator's current value into a star count and reveals any new stars.
    /// If several thresholds pass in one frame, all of them are revealed and the event is raised
    /// once with the new total: 1 showing and 3 reached gives one event carrying 3.
    /// </summary>
    private System.Collections.IEnumerator UpdateSuccessStage2(float duration_)
    {
      float timer = 0.0f;
      while (timer < duration_)
      {
        timer += Time.deltaTime;

        // Show any new stars.
        int currStars = Game.instance.scoringSystem.GetNumStarsForScore((int)m_SuccessFinalScoreNumberAnimator.current);
        if (currStars > m_SuccessNumShowingStars)
        {
          TriggerNewStars(currStars);
          SafeSendEvent(SuccessTallyStarScoreThresholdReachedEvent, new EventArgsInt(currStars));
        }

        yield return new WaitForEndOfFrame();
      }

      // Stars the animator did not reach within the polling time are revealed here, so at least
      // numStarsEarned stars show before stage 3.
      if (Game.instance.scoringSystem.numStarsEarned > m_SuccessNumShowingStars)
      {
        TriggerNewStars(Game.instance.scoringSystem.numStarsEarned);
      }

      TriggerSuccessStage3();
    }

    private void TriggerSuccessStage3()
    {
      PresentationEffect.TriggerAll(m_SuccessFinalScoreLabel.gameObject, "Bop");

      // Even with a zero delay the wait yields, so stage 4 begins on a later frame.
      float duration = 0.0f;
      StartCoroutine(WaitUntilSuccessStage3Finished(duration));
    }

    private System.Collections.IEnumerator WaitUntilSuccessStage3Finished(float delay_)
    {
      yield return new WaitForSeconds(delay_);

      TriggerSuccessStage4();
    }

    private void TriggerSuccessStage4()
    {
      float duration = 0.0f;
      StartCoroutine(WaitUntilSuccessStage4Finished(duration));
    }

    private System.Collections.IEnumerator WaitUntilSuccessStage4Finished(float delay_)
    {
      yield return new WaitForSeconds(delay_);

      // Ends the chain by entering the final success state, which brings in the buttons.
      ChangeState(State.ShowingSuccess);
    }

    /// <summary>
    /// The container is always switched on; only the star backgrounds follow show_.
    /// </summary>
    private void ShowStarBackgrounds(bool show_)
    {
      m_SuccessStarsContainerGob.SetActive(true);
      for (int starIndex = 0; starIndex < m_SuccessStarBackgroundGobs.Count; ++starIndex)
      {
        m_SuccessStarBackgroundGobs[starIndex].SetActive(show_);
      }
    }

    /// <summary>
    /// Reveals stars from the current count up to numStars_ and returns the duration of the last
    /// star effect triggered, or 0 if there was none. With 1 showing and numStars_ = 3, stars 1 and
    /// 2 are triggered and the count becomes 3; a numStars_ at or below the count does nothing.
    /// </summary>
    private float TriggerNewStars(int numStars_)
    {
      float duration = 0.0f;
      for (int starIndex = m_SuccessNumShowingStars; starIndex < numStars_; ++starIndex)
      {
        PresentationEffect pfx = m_SuccessStarGobs[starIndex].GetComponent<PresentationEffect>();
        if (pfx != null)
        {
          duration = pfx.Trigger();
        }
        // The count advances even for a star without an effect, so it still matches the stars
        // passed.
        m_SuccessNumShowingStars++;
      }
      return duration;
    }
  }
}
