/*
 * Shows the level's objective before play and sends PlayEvent when the player moves on. It starts
 * in an intro state with the menu origin hidden, and the game's mission event opens the menu. The
 * menu then waits for the play button, for any touch, or, when the level shows no play button, for
 * an automatic timeout. Each way out sends PlayEvent and turns the panel off, and showing the
 * board or a reset also closes it or cancels a pending timeout.
 */
using System;
using System.Collections;
using UnityEngine;
using Lanviria;

namespace Evsaria
{
  public class HudGuiMission : MonoBehaviour
  {
    public delegate void HudGuiMissionEventHandler<T>(T args_);

    #region States

    public enum State
    {
      None,
      Off,
      ShowingIntro,
      ShowingMenu
    }

    private State m_State;

    #endregion

    public static event HudGuiMissionEventHandler<System.EventArgs> PlayEvent;

    protected void SafeSendEvent<T>(HudGuiMissionEventHandler<T> event_, T args_)
    {
      if (event_ != null)
      {
        event_(args_);
      }
    }

    void OnEnable()
    { 
      Game.ResetEvent += HandleGameResetEvent;
      Game.ShowingMissionEvent += HandleShowEvent;
      Game.ShowingBoardEvent += HandleHideEvent;
    }

    void OnDisable()
    {
      Game.ResetEvent -= HandleGameResetEvent;
      Game.ShowingMissionEvent -= HandleShowEvent;
      Game.ShowingBoardEvent -= HandleHideEvent;
    }

    void HandleGameResetEvent(System.EventArgs args_)
    {
      // Cancels a pending automatic start so PlayEvent is not sent after a reset.
      StopAllCoroutines();
    }

    void HandleShowEvent(System.EventArgs args_)
    {
      ChangeState(State.ShowingMenu);
    }
    
    void HandleHideEvent(System.EventArgs args_)
    {
      ChangeState(State.Off);
    }

    /// <summary>
    /// The button is shown only on the branch that starts no auto-play coroutine, so here there is
    /// none to stop.
    /// </summary>
    public void OnPlayButtonClick(GameObject gob_)
    {
      SafeSendEvent(PlayEvent, System.EventArgs.Empty);
      ChangeState(State.Off);
    }

    #region Data

    [SerializeField] UIAnchor m_MenuAnchor = null;
    [SerializeField] GameObject m_MenuOrigin = null;
    [SerializeField] UIButton m_PlayButton = null;
    /// <summary>
    /// Seconds the menu stays up before PlayEvent is sent automatically when no play button is
    /// shown.
    /// </summary>
    [SerializeField] float m_DisplayDuration = 1.0f; // in seconds
    [SerializeField] UILabel m_DescLabel;

    #endregion

    // Unity.
    void Start()
    {
      m_DescLabel.text = EvsariaHelpers.ObjectiveDescriptionFromSceneName(Main.instance.loadedSceneName);
      ChangeState(State.ShowingIntro);
    }
    
    void Update( )
    {
      // Any touch while the menu is up starts play; coroutines are stopped first so a pending
      // auto-play cannot send PlayEvent a second time.
      if (m_State == State.ShowingMenu && InputController.instance.isTouchDown)
      {
        StopAllCoroutines();
        SafeSendEvent(PlayEvent, System.EventArgs.Empty);
        ChangeState(State.Off);
      }
    }

    /// <summary>
    /// Entry actions run only on a real state change and the bool reports whether one happened, so
    /// a second request for Off, such as the board event after a touch, does nothing.
    /// </summary>
    private bool ChangeState(State state_)
    {
      if (m_State != state_)
      {
        m_State = state_;
        switch (m_State)
        {
        case State.Off:
          {
            NGUITools.SetActive(m_MenuAnchor.gameObject, false);
          }
          break;
        case State.ShowingIntro:
          {
            NGUITools.SetActive(m_MenuAnchor.gameObject, true);
            NGUITools.SetActive(m_MenuOrigin.gameObject, false);
          }
          break;
        case State.ShowingMenu:
          {
            NGUITools.SetActive(m_MenuAnchor.gameObject, true);
            PresentationEffect.TriggerAll(m_MenuAnchor.gameObject, "Intro");

            if (Level.instance.isShowPlayButtonOnMission)
            {
              NGUITools.SetActive(m_PlayButton.gameObject, true);
              PresentationEffect.TriggerAll(m_PlayButton.gameObject, "IntroPlayButton");
            }
            else
            {
              NGUITools.SetActive(m_PlayButton.gameObject, false);
              StartCoroutine(DelayAutoPlay(m_DisplayDuration));
            }
          }
          break;
        }
        return true;
      }
      return false;
    }

    private IEnumerator DelayAutoPlay(float delay_)
    {
      // The send below happens only if StopAllCoroutines has not run during this wait.
      yield return new WaitForSeconds(delay_);
      SafeSendEvent(PlayEvent, System.EventArgs.Empty);
      ChangeState(State.Off);
    }
  }
}
