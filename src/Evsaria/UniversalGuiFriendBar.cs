/*
 * Shows a bar of friends' scores for one journey level. It shows a prompt to link Facebook instead
 * when the user isn't linked and logged in, and an invite button when too few friends have scores.
 * Journey, avatar and game-over events store the node name in m_JourneyNodeName and then request
 * PreppingFriends or ShowingFacebookPrompt; board, reset and objective-cancel events hide the bar.
 * PreppingFriends looks up the leaderboard named after that node. It then fills the fixed pool of
 * entry widgets and moves to ShowingFriends, or shows the spinner while the community is still
 * being fetched, or falls through to the invite view. Leaderboard refresh and clear events act
 * only while friends are being prepared or shown.
 */
using Lanviria;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evsaria
{
    public class UniversalGuiFriendBar : MonoBehaviour
    {
        public enum State
        {
            None = 0,
            Hidden,
            PreppingFriends,
            ShowingFriends,
            ShowingFacebookPrompt,
            ShowingFacebookInvite,
            ShowingFacebookInvitePopup,
        }

        /// <summary>
        /// Must be set before entering PreppingFriends. It names the leaderboard looked up there,
        /// and refresh events are matched against it.
        /// </summary>
        State m_State;
        string m_JourneyNodeName;

        [SerializeField] GameObject m_Root;
        [SerializeField] UIScrollView m_ScrollView;
        [SerializeField] UIGrid m_Grid;
        [SerializeField] GameObject m_EntryPrefab;
        /// <summary>
        /// Size of the entry pool built once in Awake; every loop over m_Entries runs to this
        /// count, so the list has to hold exactly this many entries.
        /// </summary>
        static int m_NumEntries = 8;
        List<UniversalGuiFriendBarEntry> m_Entries;
        [SerializeField] UISprite m_LoadingSpinnerSprite;
        [SerializeField] GameObject m_FacebookPromptGob;
        [SerializeField] UILabel m_FacebookRewardLabel;
        [SerializeField] UILabel m_FacebookRewardQuantityLabel;
        [SerializeField] GameObject m_FriendViewGob;
        [SerializeField] UISprite m_ArrowLeftSprite;
        [SerializeField] UISprite m_ArrowRightSprite;
        [SerializeField] GameObject m_FacebookInviteGob;
        
        [SerializeField] UISprite m_FacebookInvitePopupBackground;

        // MonoBehaviour methods.
        void OnEnable()
        {
            // Static events, so they are subscribed only while the component is enabled and
            // removed again in OnDisable. Level restart, level button clicks and game-over success
            // or failure show the bar; board display, game reset and objective cancel hide it.
            Platform.DataLoadedEvent += HandlePlatformDataLoadedEvent;
            User.LinkedWithFacebookEvent += HandleUserLinkedWithFacebookEvent;
            User.UnlinkedWithFacebookEvent += HandleUserUnlinkedWithFacebookEvent; ;
            JourneyGuiMap.LevelRestartRequestedEvent += HandleShowInJourneyEvent;
            JourneyGuiAvatar.ReachedMoveAlongPathDestinationEvent += HandleJourneyAvatarReachedMoveAlongPathDestinationEvent;
            JourneyGuiMapNodeLevel.LevelButtonClickedEvent += HandleShowInJourneyEvent;
            JourneyGuiObjective.CancelEvent += HandleHideEvent;
            CommunityLeaderboardSystem.RefreshedCommunityLeaderboardEvent += HandleRefreshedCommunityLeaderboardEvent;
            CommunityLeaderboardSystem.ClearedAllCommunityLeaderboardsEvent += HandleClearedAllCommunityLeaderboardsEvent;
            Game.ShowingBoardEvent += HandleHideEvent;
            Game.ResetEvent += HandleHideEvent;
            HudGuiGameOver.ShowingSuccessEvent += HandleShowInHudEvent;
            HudGuiGameOver.ShowingFailureEvent += HandleShowInHudEvent;
        }
        void OnDisable()
        {
            Platform.DataLoadedEvent -= HandlePlatformDataLoadedEvent;
            User.LinkedWithFacebookEvent -= HandleUserLinkedWithFacebookEvent;
            User.UnlinkedWithFacebookEvent -= HandleUserUnlinkedWithFacebookEvent; ;
            JourneyGuiMap.LevelRestartRequestedEvent -= HandleShowInJourneyEvent;
            JourneyGuiAvatar.ReachedMoveAlongPathDestinationEvent -= HandleJourneyAvatarReachedMoveAlongPathDestinationEvent;
            JourneyGuiMapNodeLevel.LevelButtonClickedEvent -= HandleShowInJourneyEvent;
            JourneyGuiObjective.CancelEvent -= HandleHideEvent;
            CommunityLeaderboardSystem.RefreshedCommunityLeaderboardEvent -= HandleRefreshedCommunityLeaderboardEvent;
            CommunityLeaderboardSystem.ClearedAllCommunityLeaderboardsEvent -= HandleClearedAllCommunityLeaderboardsEvent;
            Game.ShowingBoardEvent -= HandleHideEvent;
            Game.ResetEvent -= HandleHideEvent;
            HudGuiGameOver.ShowingSuccessEvent -= HandleShowInHudEvent;
            HudGuiGameOver.ShowingFailureEvent -= HandleShowInHudEvent;
        }
        void HandlePlatformDataLoadedEvent(EventArgs args_)
        {
            UpdateFacebookReward();
        }
        /// <summary>
        /// Linking while the prompt is up moves straight on to loading friends; in other states
        /// only the reward label is refreshed.
        /// </summary>
        void HandleUserLinkedWithFacebookEvent(EventArgsUser args_)
        {
            UpdateFacebookReward();

            if (m_State == State.ShowingFacebookPrompt)
            {
                ChangeState(State.PreppingFriends);
            }
        }
        void HandleUserUnlinkedWithFacebookEvent(EventArgsUser args_)
        {
            UpdateFacebookReward();
        }
        /// <summary>
        /// Acts only while the bar isn't showing, and only when the local user's own avatar stops
        /// on a Level-style node. Other avatars and other node styles leave the bar closed.
        /// </summary>
        void HandleJourneyAvatarReachedMoveAlongPathDestinationEvent(EventArgsJourneyGuiAvatar args_)
        {
            if (m_State == State.None || m_State == State.Hidden)
            {
                if (args_.avatar.baasId == Main.instance.user.baasId &&
                    args_.avatar.currMapNode.style == JourneyGuiMapNode.Style.Level)
                {
                    m_JourneyNodeName = args_.avatar.currMapNode.journeyNodeName;

                    if (Main.instance.user.isBaasLinkedWithFacebook && Main.instance.user.isLoggedIntoFb)
                    {
                        ChangeState(State.PreppingFriends);
                    }
                    else
                    {
                        ChangeState(State.ShowingFacebookPrompt);
                    }
                }
            }
        }
        void HandleShowInJourneyEvent(EventArgsStringStringBool args_)
        {
            // Takes s2 of the event args as the journey node name.
            m_JourneyNodeName = args_.s2; 

            if (Main.instance.user.isBaasLinkedWithFacebook && Main.instance.user.isLoggedIntoFb)
            {
                ChangeState(State.PreppingFriends);
            }
            else
            {
                ChangeState(State.ShowingFacebookPrompt);
            }
        }
        void HandleShowInHudEvent(EventArgs args_)
        {
            // After a game over, the node is the journey node currently loaded.
            m_JourneyNodeName = Main.instance.loadedJourneyNodeName; 

            if (Main.instance.user.isBaasLinkedWithFacebook && Main.instance.user.isLoggedIntoFb)
            {
                ChangeState(State.PreppingFriends);
            }
            else
            {
                ChangeState(State.ShowingFacebookPrompt);
            }
        }
        public void HandleHideEvent(EventArgs args_)
        {
            ChangeState(State.Hidden);
        }
        /// <summary>
        /// Ignores refreshes for other leaderboards. More than one valid score is needed to show
        /// friends, so a board with exactly one valid score leads to the invite view instead.
        /// </summary>
        void HandleRefreshedCommunityLeaderboardEvent(EventArgsCommunityLeaderboard args_)
        {
            if (m_State == State.PreppingFriends || m_State == State.ShowingFriends)
            {
                if (args_.clb.leaderboardName == m_JourneyNodeName)
                {
                    int numEntriesWithValidScores = 0;
                    if (args_.clb.TryGetNumEntriesWithValidScores(out numEntriesWithValidScores) &&
                        numEntriesWithValidScores > 1)
                    {
                        PopulateWithCommunityLeaderboard(args_.clb);
                        ChangeState(State.ShowingFriends);
                    }
                    else
                    {
                        ChangeState(State.ShowingFacebookInvite);
                    }
                }
            }
        }
        /// <summary>
        /// While the user is still linked and logged in, the bar keeps its state with every entry
        /// and both arrows hidden; otherwise it returns to the prompt.
        /// </summary>
        void HandleClearedAllCommunityLeaderboardsEvent(EventArgs args_)
        {
            if (m_State == State.PreppingFriends || m_State == State.ShowingFriends)
            {
                if (Main.instance.user.isBaasLinkedWithFacebook && Main.instance.user.isLoggedIntoFb)
                {
                    PopulateWithCommunityLeaderboard(null);
                }
                else
                {
                    ChangeState(State.ShowingFacebookPrompt);
                }
            }
        }
        public void OnFbPromptButtonClick(GameObject gob_)
        {
            // The popup is parented under this bar. If the user becomes linked,
            // HandleUserLinkedWithFacebookEvent moves the bar on from the prompt.
            UniversalGuiPopupFacebookPrompt popup = UniversalGuiPopupFacebookPrompt.Create(this.transform);
            popup.Trigger();
        }
        public void OnFbInviteButtonClick(GameObject gob_)
        {
            ChangeState(State.ShowingFacebookInvitePopup);
        }

        // MonoBehaviour methods.
        void Awake()
        {
            // Builds the pool of entry widgets under the grid once and lays them out; later
            // updates only populate or hide these same entries.
            m_Entries = new List<UniversalGuiFriendBarEntry>(m_NumEntries);
            for (int iii = 0; iii < m_NumEntries; ++iii)
            {
                m_Entries.Add(UniversalGuiFriendBarEntry.Create(m_EntryPrefab, m_Grid.transform));
            }
            m_Grid.Reposition();
        }
        void Start()
        {
            ChangeState(State.Hidden);
        }
        /// <summary>
        /// Fills slot i from entry i of the top-and-adjacent list when that entry exists and has a
        /// score above zero, and hides the other slots. With 5 scored entries, slots 0 to 4 are
        /// filled and 5 to 7 hidden. A null leaderboard or a failed lookup hides every slot. The
        /// arrows follow the list's count, not the number of filled slots, and appear when it holds
        /// more than 3.
        /// </summary>
        void PopulateWithCommunityLeaderboard(CommunityLeaderboard clb_)
        {
            List<CommunityLeaderboard.RankEntryPair> entries = null;
            if (clb_ != null &&
                clb_.TryGetTopAndAdjecentEntries(Main.instance.user, out entries))
            {
                for (int iii = 0; iii < m_NumEntries; ++iii)
                {
                    if (iii < entries.Count &&
                        entries[iii].entry.score > 0)
                    {
                        m_Entries[iii].PopulateWithBaasId(entries[iii].entry.baasId, entries[iii].entry.score, entries[iii].rank);
                    }
                    else
                    {
                        m_Entries[iii].Hide();
                    }
                }

                if (entries.Count > 3)
                {
                    m_ArrowLeftSprite.gameObject.SetActive(true);
                    m_ArrowRightSprite.gameObject.SetActive(true);
                }
                else
                {
                    m_ArrowLeftSprite.gameObject.SetActive(false);
                    m_ArrowRightSprite.gameObject.SetActive(false);
                }
            }
            else
            {
                for (int iii = 0; iii < m_NumEntries; ++iii)
                {
                    m_Entries[iii].Hide();
                }

                m_ArrowLeftSprite.gameObject.SetActive(false);
                m_ArrowRightSprite.gameObject.SetActive(false);
            }

            // Scans all slots in order for the one whose baasId matches the local user; if none
            // matches, idxCenter stays -1 and the scroll view is left untouched.
            int idxCenter = -1;
            UniversalGuiFriendBarEntry feCenter = null;
            for (int iii = 0; iii < m_NumEntries; ++iii)
            {
                if (m_Entries[iii].baasId == Main.instance.user.baasId)
                {
                    idxCenter = iii;
                    feCenter = m_Entries[iii];
                    break;
                }
            }

            // Uses Unity's object truth test, which is false when no slot matched.
            if (feCenter)
            {
                m_ScrollView.ResetPosition();

                // Center on ourselves if we're not in the top 3.
                if (idxCenter >= 3)
                {
                    // The centering component is added on first use and reused afterwards. It
                    // centers on the user's slot with spring strength 10 inside the panel bounds,
                    // and is disabled right after the CenterOn call.
                    NguiExtensionUICenterOnChildWithBounds center = m_ScrollView.gameObject.GetComponent<NguiExtensionUICenterOnChildWithBounds>();
                    if (center == null)
                    {
                        center = m_ScrollView.gameObject.AddComponent<NguiExtensionUICenterOnChildWithBounds>();
                    }
                    center.springStrength = 10.0f;
                    m_ScrollView.restrictWithinPanel = true;

                    center.CenterOn(feCenter.transform, true, true);
                    center.enabled = false;
                }
            }
        }
        void UpdateFacebookReward()
        {
            // The reward line is shown only to users who have never connected. Its amount is
            // written only when the platform can supply it, so otherwise the label keeps its
            // previous text; a reward of 1500 shows as "1,500".
            if (!Main.instance.user.progression.hasEverConnectedToFacebook)
            {
                m_FacebookRewardLabel.gameObject.SetActive(true);

                int facebookLinkCoinRewardQuantity = 0;
                if (Platform.instance.TryGetFacebookLinkCoinRewardQuantity(out facebookLinkCoinRewardQuantity))
                {
                    m_FacebookRewardQuantityLabel.text = String.Format("{0:#,###0}", facebookLinkCoinRewardQuantity);
                }
            }
            else
            {
                m_FacebookRewardLabel.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Runs when the invite request returns, whatever the response. It sets m_State directly
        /// rather than through ChangeState, so the invite view that was already active stays as it
        /// is and its intro effects don't replay; only the popup background is hidden.
        /// </summary>
        void FacebookInviteCallback(FBResult response)
        {
            m_State = State.ShowingFacebookInvite;
            m_FacebookInvitePopupBackground.gameObject.SetActive(false);
        }
        /// <summary>
        /// Returns false without side effects when already in state_, so repeated show requests
        /// don't replay intro effects or restart loading.
        /// </summary>
        bool ChangeState(State state_)
        {
            if (m_State != state_)
            {
                m_State = state_;

                switch (m_State)
                {
                    case State.Hidden:
                        {
                            NGUITools.SetActive(m_Root.gameObject, false);
                            m_FacebookInvitePopupBackground.gameObject.SetActive(false);
                        }
                        break;

                    // Resets the bar to an empty friend view with no arrows, then may call
                    // ChangeState again from inside this case. The nested call overwrites m_State,
                    // and this outer call still returns true.
                    case State.PreppingFriends:
                        {
                            m_FriendViewGob.SetActive(true);
                            for (int iii = 0; iii < m_NumEntries; ++iii)
                            {
                                m_Entries[iii].Hide();
                            }

                            NGUITools.SetActive(m_Root.gameObject, true);
                            m_FacebookPromptGob.SetActive(false);
                            m_FacebookInviteGob.SetActive(false);
                            Lanviria.PresentationEffect.TriggerAll(m_Root.gameObject, "Intro");

                            m_ArrowLeftSprite.gameObject.SetActive(false);
                            m_ArrowRightSprite.gameObject.SetActive(false);

                            m_FacebookInvitePopupBackground.gameObject.SetActive(false);

                            CommunityLeaderboard clb = null;
                            // Three outcomes. A cached leaderboard with more than one valid score
                            // is shown at once. While the community is still being fetched, the
                            // spinner stays up and HandleRefreshedCommunityLeaderboardEvent
                            // finishes the step. In every other case the invite view is shown.
                            if (Main.instance.user.communityLeaderboardSystem.TryGetLeaderboard(m_JourneyNodeName, out clb))
                            {
                                int numEntriesWithValidScores = 0;
                                if (clb.TryGetNumEntriesWithValidScores(out numEntriesWithValidScores) &&
                                    numEntriesWithValidScores > 1)
                                {
                                    PopulateWithCommunityLeaderboard(clb);
                                    ChangeState(State.ShowingFriends);
                                }
                                else
                                {
                                    ChangeState(State.ShowingFacebookInvite);
                                }
                            }
                            else if (Main.instance.user.communityBaasShim.isBusyFetchingCommunity)
                            {
                                m_LoadingSpinnerSprite.gameObject.SetActive(true);
                            }
                            else
                            {
                                ChangeState(State.ShowingFacebookInvite);
                            }
                        }
                        break;

                    case State.ShowingFriends:
                        {
                            NGUITools.SetActive(m_Root.gameObject, true);
                            m_FacebookPromptGob.SetActive(false);
                            m_FacebookInviteGob.SetActive(false);
                            m_LoadingSpinnerSprite.gameObject.SetActive(false);

                            m_FacebookInvitePopupBackground.gameObject.SetActive(false);
                        }
                        break;

                    case State.ShowingFacebookPrompt:
                        {
                            NGUITools.SetActive(m_Root.gameObject, true);
                            m_FacebookPromptGob.SetActive(true);
                            m_FacebookInviteGob.SetActive(false);
                            UpdateFacebookReward();
                            m_FriendViewGob.SetActive(false);
                            m_LoadingSpinnerSprite.gameObject.SetActive(false);
                            m_FacebookInvitePopupBackground.gameObject.SetActive(false);
                            Lanviria.PresentationEffect.TriggerAll(m_Root.gameObject, "Intro");
                            Lanviria.PresentationEffect.TriggerAll(m_FacebookPromptGob, "IntroFacebookPrompt");
                        }
                        break;

                    case State.ShowingFacebookInvite:
                        {
                            NGUITools.SetActive(m_Root.gameObject, true);
                            m_FacebookPromptGob.SetActive(false);
                            m_FacebookInviteGob.SetActive(true);
                            m_FriendViewGob.SetActive(false);
                            m_LoadingSpinnerSprite.gameObject.SetActive(false);
                            m_FacebookInvitePopupBackground.gameObject.SetActive(false);
                            Lanviria.PresentationEffect.TriggerAll(m_Root.gameObject, "Intro");
                            Lanviria.PresentationEffect.TriggerAll(m_FacebookInviteGob, "IntroFacebookInviteButton");
                        }
                        break;

                    // Reached only from the invite button. It shows the popup background and opens
                    // the app request dialog; the "app_non_users" filter limits recipients to
                    // friends who don't use the app yet. FacebookInviteCallback hides the
                    // background again when the dialog returns.
                    case State.ShowingFacebookInvitePopup:
                        {
                            m_FacebookInvitePopupBackground.gameObject.SetActive(true);

                            List<object> filters = new List<object>(1);
                            filters.Add("app_non_users");

                            FB.AppRequest("Come play Riff the Robot!  This game is great!", null, filters, null, null, string.Empty, "Invite friends to play!", FacebookInviteCallback);
                        }
                        break;
                }

                return true;
            }

            return false;
        }
    }
}
