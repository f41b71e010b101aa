// Jobs of issue 12: gifts, friends, leaderboards, profiles.
using System;
using System.Collections.Generic;
using Evsaria;
using Lanviria;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets a fresh instance; the only state shared across tests is the static m_AddedFriends
/// list, which Dispose uses to undo the friends that FacebookFriend added to
/// FacebookStandIn.friends.
/// </summary>
public class SocialTests : World
{
    /// <summary>
    /// xUnit builds a new instance for every test, so FB.Logout runs before each one; tests that
    /// need Facebook log in themselves through LogInWithFacebook or the connect prompt.
    /// </summary>
    public SocialTests()
    {
        FB.Logout();
    }

    /// <summary>
    /// The order matters: wait first so late answers arrive, then log out, then remove the added
    /// friends, and call base.Dispose last.
    /// </summary>
    public override void Dispose()
    {
        // Answers still on their way (server tasks, Facebook callbacks) land in this world, not the next.
        RunUntil(() => false, 0.2);
        // The logout comes after the wait, so a Facebook callback that arrives during the wait
        // cannot leave a session behind for the next test.
        FB.Logout();
        // m_AddedFriends is static and filled only by FacebookFriend, so this loop removes every
        // friend that any test added; clearing it keeps the list from growing across tests.
        foreach (string fbId in m_AddedFriends)
        {
            FacebookStandIn.friends.Remove(fbId);
        }
        m_AddedFriends.Clear();
        base.Dispose();
    }

    /// <summary>
    /// Returns the live gifts_requested list from a player's server data, such as the seeded ids
    /// "friendCase" and "friendBlak"; the cast fails if that entry is not a List&lt;object&gt;.
    /// </summary>
    static List<object> Requests(string baasId)
    {
        return (List<object>)ParseServerStandIn.GetUserData(baasId)["gifts_requested"];
    }

    /// <summary>
    /// Builds a dictionary from alternating keys and values: Row("id", 1L, "done", 0L) gives {id:
    /// 1, done: 0}. Keys must be strings or the cast throws, an odd count throws
    /// IndexOutOfRangeException on the last key, and a repeated key keeps its later value. Passing
    /// Row calls as values builds the nested server layouts.
    /// </summary>
    static Dictionary<string, object> Row(params object[] pairs)
    {
        var row = new Dictionary<string, object>();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            row[(string)pairs[i]] = pairs[i + 1];
        }
        return row;
    }

    /// <summary>Logs a new guest in, lets the test set its server data, then starts the game again with that session.</summary>
    Main LogInAgainAfter(Action<string> setServerData)
    {
        // The first login exists only to create a guest with a baasId; setServerData needs that id
        // to write data under it.
        Main main = LoadFirstScene();
        main.user.LogIn();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        setServerData(main.user.baasId);
        // Resetting and loading again means nothing from the first scene's in-memory state
        // survives; the returned Main is not logged in, so callers call LogIn and the new session
        // reads the data just written.
        EngineHost.Reset();
        return LoadFirstScene();
    }

    [Fact]
    public void AskFriendsForTicketsLinksFacebookThenAsksFriendsLeavingOutRecentGivers()
    {
        Main main = LoadFirstScene();
        main.user.LogIn();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        // Gate001 names the gate, and the assertions below expect its ask to carry reward
        // "ticket_001".
        JourneyGuiGate gate = Place<JourneyGuiGate>();
        SetField(gate, "m_GateName", "Gate001");
        // One frame lets the placed gate start before it is clicked.
        Frames(1);

        // The guest is not linked to Facebook, so the click brings up the connect prompt instead
        // of sending asks.
        gate.OnAskFriendsButtonClick(null);
        UniversalGuiPopupFacebookPrompt prompt = (UniversalGuiPopupFacebookPrompt)UnityEngine.Object.FindObjectOfType(typeof(UniversalGuiPopupFacebookPrompt));
        Assert.NotNull(prompt);
        // Connecting links Facebook and then sends the ask: Casey and Blake each get one request
        // whose sender is the player and whose reward is ticket_001, and the gate ends up Hidden.
        prompt.OnConnectButtonClick(null);
        Assert.True(RunUntil(() => Requests("friendCase").Count == 1));
        Assert.Equal(main.user.baasId, ((Dictionary<string, object>)Requests("friendBlak")[0])["sender_baas_id"]);
        Assert.Equal("ticket_001", ((Dictionary<string, object>)Requests("friendBlak")[0])["reward_id"]);
        Assert.Equal("Hidden", GetField(gate, "m_State").ToString());

        // Blake gave a ticket lately: the next ask leaves him out.
        string baasId = main.user.baasId;
        // The history maps a reward id to the baas ids of the friends who gave it, so Blake counts
        // as a recent giver of ticket_001.
        ParseServerStandIn.SetUserData(baasId, "gifts_redeemed_special_history", new Dictionary<string, object> { { "ticket_001", new List<object> { "friendBlak" } } });
        // Both request lists are emptied so the second ask's count starts at zero.
        ParseServerStandIn.SetUserData("friendBlak", "gifts_requested", new List<object>());
        ParseServerStandIn.SetUserData("friendCase", "gifts_requested", new List<object>());
        EngineHost.Reset();
        main = LoadFirstScene();
        main.user.LogInWithFacebook();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        gate = Place<JourneyGuiGate>();
        SetField(gate, "m_GateName", "Gate001");
        Frames(1);
        gate.OnAskFriendsButtonClick(null);
        // Waiting for Casey's request first means Blake's empty list is checked after the same ask
        // has finished, not before it was sent.
        Assert.True(RunUntil(() => Requests("friendCase").Count == 1));
        Assert.Empty(Requests("friendBlak"));
    }

    [Fact]
    public void RedeemingGiftsAddsTicketsFulfilsRequestsAndOpensTheGate()
    {
        // Seeded data: 500 coins and 2 tickets, Gate001 not done, one redeemable gift of 1
        // ticket_001 from Blake, and one request from Casey for ticket_002.
        Main main = LogInAgainAfter(baasId =>
        {
            ParseServerStandIn.SetUserData(baasId, "inventory", Row("coin", 500L, "ticket_001", 2L));
            ParseServerStandIn.SetUserData(baasId, "progression", Row("journey_l_and_g", Row("Gate001", Row("id", 1L, "done", 0L))));
            ParseServerStandIn.SetUserData(baasId, "gifts_redeemable", new List<object> { Row("id", "g1", "reward_id", "ticket_001", "quantity", 1L, "sender_baas_id", "friendBlak") });
            ParseServerStandIn.SetUserData(baasId, "gifts_requested", new List<object> { Row("id", "r1", "reward_id", "ticket_002", "sender_baas_id", "friendCase") });
        });
        // The mail is placed before login so it is there when the loaded gifts and requests
        // arrive.
        JourneyGuiMail mail = Place<JourneyGuiMail>();
        Frames(1);
        main.user.LogIn();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        Assert.Equal("Showing", GetField(mail, "m_State").ToString());
        // One redeemable gift and one request give the two counts in the label.
        Assert.Equal("Gifts from friends: 1\nFriends asking for help: 1", ((UILabel)GetField(mail, "m_MessageLabel")).text);

        bool redeemed = false;
        Gifts.GiftsEventHandler<EventArgsUser> onRedeemed = args => redeemed = true;
        // The event is static, so the handler is removed in finally; otherwise it would outlive
        // this test.
        Gifts.RedeemedGiftsAndRequestsFulfilledEvent += onRedeemed;
        try
        {
            // The network is down: the net error's retry redeems them once it is back.
            ParseServerStandIn.offline = true;
            mail.OnRedeemButtonClick(null);
            RetryWhenTheNetworkIsBack();
            Assert.True(RunUntil(() => redeemed));
        }
        finally
        {
            Gifts.RedeemedGiftsAndRequestsFulfilledEvent -= onRedeemed;
        }
        int tickets;
        Assert.True(main.user.inventory.TryGetInventoryItemQuantity("ticket_001", out tickets));
        // 2 seeded tickets plus the 1 redeemed gives 3.
        Assert.Equal(3, tickets);
        List<string> givers;
        Assert.True(main.user.gifts.TryGetRedeemedSpecialHistoryBaasIds("ticket_001", out givers));
        // Redeeming records Blake as a giver of ticket_001, which is the history the ask test uses
        // to leave him out.
        Assert.Equal(new[] { "friendBlak" }, givers);
        // Fulfilling Casey's request puts a gift into her redeemable list with the player as
        // sender.
        var caseyGift = (Dictionary<string, object>)((List<object>)ParseServerStandIn.GetUserData("friendCase")["gifts_redeemable"])[0];
        Assert.Equal(main.user.baasId, caseyGift["sender_baas_id"]);
        Assert.True(main.user.progression.FindEntryByNodeName("Gate001").isComplete);
    }

    /// <summary>
    /// Formats a board's entries as "baasId:score" in the board's own order and fails the test if
    /// the board does not exist.
    /// </summary>
    static List<string> Board(Main main, string name)
    {
        CommunityLeaderboard board;
        Assert.True(main.user.communityLeaderboardSystem.TryGetLeaderboard(name, out board));
        return board.leaderboardEntries.ConvertAll(e => e.baasId + ":" + e.score);
    }

    [Fact]
    public void CommunityLoadsFriendsBoardsAtFacebookLoginAndAgainOnReturnOnceTheRefreshRatePassed()
    {
        // Casey gets a node of the "journey_b" progression worth 300 points, which should show up
        // as her Bonus001 board.
        var caseyProgression = (Dictionary<string, object>)ParseServerStandIn.GetUserData("friendCase")["progression"];
        caseyProgression["journey_b"] = Row("Bonus001", Row("id", 1L, "done", 1L, "pts", 300L));
        ParseServerStandIn.SetUserData("friendCase", "progression", caseyProgression);
        Main main = LoadFirstScene();
        main.user.LogInWithFacebook();
        Assert.True(RunUntil(() => main.user.communityBaasShim.isReady && main.user.communityLeaderboardSystem.isReady));
        // Entries come highest score first: Blake's 1200 comes before Casey's 900.
        Assert.Equal(new[] { "friendBlak:1200", "friendCase:900" }, Board(main, "Level001"));
        Assert.Equal(new[] { "friendBlak:800" }, Board(main, "Level002"));
        Assert.Equal(new[] { "friendCase:300" }, Board(main, "Bonus001"));
        Assert.Equal(new[] { "friendBlak:2", "friendCase:1" }, Board(main, "Journey"));

        // A node the server sends as null gives an empty board; the rest still load.
        main.user.communityBaasShim.DistributeResponseData(Row("leaderboards_l_and_g", Row("Level001", Row("friendBlak", 1200L), "Level003", null), "leaderboards_b", Row("Bonus002", Row("friendCase", 400L))));
        Assert.Equal(new[] { "friendCase:400" }, Board(main, "Bonus002"));
        Assert.Equal(new[] { "friendBlak:1" }, Board(main, "Journey"));
        CommunityLeaderboard level003;
        List<CommunityLeaderboard.RankEntryPair> top;
        Assert.True(main.user.communityLeaderboardSystem.TryGetLeaderboard("Level003", out level003));
        // Level003 exists but is empty, so there are no top or adjacent entries to return.
        Assert.False(level003.TryGetTopAndAdjecentEntries(main.user, out top));

        DateTime loadedAt = main.user.communityBaasShim.lastRefreshDateTime;
        // A resume within the refresh rate leaves lastRefreshDateTime unchanged, so no new fetch
        // happened.
        main.gameObject.SendMessage("OnApplicationPause", false);
        Frames(5);
        Assert.Equal(loadedAt, main.user.communityBaasShim.lastRefreshDateTime);
        // Moving the last refresh six minutes into the past makes the next resume count as after
        // the refresh rate.
        SetField(main.user.communityBaasShim, "m_LastRefreshDateTime", loadedAt.AddMinutes(-6));
        // Offline, the fetch fails with the net error; its retry, with the network back, loads.
        ParseServerStandIn.offline = true;
        main.gameObject.SendMessage("OnApplicationPause", false);
        RetryWhenTheNetworkIsBack();
        // Both conditions are needed: the time alone could move before the fetch has fully
        // finished.
        Assert.True(RunUntil(() => main.user.communityBaasShim.lastRefreshDateTime > loadedAt && !main.user.communityBaasShim.isBusyFetchingCommunity));
    }

    /// <summary>Places the journey map's node of a level and clicks it.</summary>
    static void ClickLevelNode(string name)
    {
        // One frame lets the placed node start before it is clicked.
        JourneyGuiMapNodeLevel node = Place<JourneyGuiMapNodeLevel>();
        SetField(node, "m_JourneyNodeName", name);
        Frames(1);
        node.OnButtonClick(null);
    }

    /// <summary>A player on the server, linked to a Facebook friend of the player's, with a score on Level001.</summary>
    static ParseUser FacebookFriend(string fbId, long level001Score)
    {
        // Recording the id lets Dispose remove the friend again; the friend's name is "Friend"
        // followed by the id.
        m_AddedFriends.Add(fbId);
        FacebookStandIn.friends[fbId] = "Friend" + fbId;
        // .Result blocks until the login finishes, so the friend's ObjectId exists before the data
        // is written under it.
        ParseUser friend = ParseFacebookUtils.LogInAsync(fbId, "token", DateTime.UtcNow.AddDays(1)).Result;
        // Logging out stops the later player login from running as this friend.
        ParseUser.LogOut();
        ParseServerStandIn.SetUserData(friend.ObjectId, "progression", Row("journey_l_and_g", Row("Level001", Row("id", 1L, "done", 1L, "pts", level001Score))));
        return friend;
    }

    /// <summary>
    /// Static so that FacebookFriend, which is static, can add to it; Dispose empties it after
    /// every test.
    /// </summary>
    static readonly List<string> m_AddedFriends = new List<string>();

    [Fact]
    public void FriendBarPromptsToConnectThenShowsTheRowsAroundThePlayerOrTheInvite()
    {
        // Six friends scoring 1400 to 1900 on Level001 join Blake's 1200 and Casey's 900, which
        // leaves the player's 500 ranked 9th of nine.
        for (int i = 1; i <= 6; i++)
        {
            FacebookFriend("20000" + i, 1300 + 100 * i);
        }
        // The player has 500 points on Level001 and has not finished Level002.
        Main main = LogInAgainAfter(baasId => ParseServerStandIn.SetUserData(baasId, "progression", Row("journey_l_and_g", Row("Level001", Row("id", 1L, "done", 1L, "pts", 500L), "Level002", Row("id", 2L, "done", 0L)))));
        main.user.LogIn();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        UniversalGuiFriendBar bar = Place<UniversalGuiFriendBar>();
        Frames(1);
        ClickLevelNode("Level001");
        // The player is not linked yet, so the bar offers the Facebook prompt and shows its reward
        // quantity of 100.
        Assert.Equal("ShowingFacebookPrompt", GetField(bar, "m_State").ToString());
        Assert.Equal("100", ((UILabel)GetField(bar, "m_FacebookRewardQuantityLabel")).text);

        bar.OnFbPromptButtonClick(null);
        ((UniversalGuiPopupFacebookPrompt)UnityEngine.Object.FindObjectOfType(typeof(UniversalGuiPopupFacebookPrompt))).OnConnectButtonClick(null);
        Assert.True(RunUntil(() => GetField(bar, "m_State").ToString() == "ShowingFriends"));
        // Eight slots: the top three, then the five around the player, ranked 9th.
        var rows = (List<UniversalGuiFriendBarEntry>)GetField(bar, "m_Entries");
        // Ranks 1 to 3 are the top three; ranks 5 to 9 are the two above the player, the player at
        // 9th, and nobody below, so rank 4 is skipped.
        Assert.Equal(new[] { "1", "2", "3", "5", "6", "7", "8", "9" }, rows.ConvertAll(r => ((UILabel)GetField(r, "m_RankLabel")).text));
        Assert.Equal(main.user.baasId, rows[7].baasId);
        Assert.Equal("500", ((UILabel)GetField(rows[7], "m_ScoreLabel")).text);

        // Level002 has only Blake's score: the invite shows, and its button asks friends to play.
        ClickLevelNode("Level002");
        Assert.Equal("ShowingFacebookInvite", GetField(bar, "m_State").ToString());
        bar.OnFbInviteButtonClick(null);
        // The invite popup shows at once and hides again by itself, and the bar stays in the
        // invite state.
        Assert.True(((UISprite)GetField(bar, "m_FacebookInvitePopupBackground")).gameObject.activeSelf);
        Assert.True(RunUntil(() => !((UISprite)GetField(bar, "m_FacebookInvitePopupBackground")).gameObject.activeSelf));
        Assert.Equal("ShowingFacebookInvite", GetField(bar, "m_State").ToString());
    }

    [Fact]
    public void ProfilesGiveNamesAndPicturesToImagesAndRowsAndUnlinkingClearsThem()
    {
        // The friend exists on the server but is removed from the Facebook friends right away, so
        // the community load does not know about it.
        ParseUser newFriend = FacebookFriend("200001", 700);
        FacebookStandIn.friends.Remove("200001");
        Main main = LoadFirstScene();
        var names = new List<string>();
        // Each refreshed profile is logged as "baasId:friendlyName", so the wait below can look
        // for the player's own name.
        ProfileCache.ProfileCacheEventHandler<EventArgsProfile> onProfile = args => names.Add(args.profile.baasId + ":" + args.profile.friendlyName);
        ProfileCache.RefreshedProfileEvent += onProfile;
        try
        {
            main.user.LogInWithFacebook();
            Assert.True(RunUntil(() => main.user.isFullyLoggedIn && main.user.communityBaasShim.isReady));
            Assert.True(RunUntil(() => names.Contains(main.user.baasId + ":Alex")));
        }
        finally
        {
            ProfileCache.RefreshedProfileEvent -= onProfile;
        }

        UniversalGuiProfileImage myImage = Place<UniversalGuiProfileImage>();
        UniversalGuiFriendBarEntry row = Place<UniversalGuiFriendBarEntry>();
        Frames(1);
        myImage.PopulateWithBaasId(main.user.baasId);
        // Casey is shown with score 900 at rank 2.
        row.PopulateWithBaasId("friendCase", 900, 2);
        Assert.True(RunUntil(() => GetField(myImage, "m_State").ToString() == "ShowingActual" && GetField(row, "m_State").ToString() == "Showing"));
        // The player's picture arrives as a texture 100 pixels wide.
        Assert.Equal(100, ((UITexture)GetField(myImage, "m_ProfileTexture")).mainTexture.width);
        Assert.Equal("Casey", ((UILabel)GetField(row, "m_NameLabel")).text);
        UniversalGuiProfileImage rowImage = (UniversalGuiProfileImage)GetField(row, "m_UniversaleGuiProfileImage");
        Assert.True(RunUntil(() => ((UITexture)GetField(rowImage, "m_ProfileTexture")).mainTexture != null));

        // A friend made since the community loaded: the cache misses and fetches it again.
        FacebookStandIn.friends["200001"] = "Dana";
        row.PopulateWithBaasId(newFriend.ObjectId, 700, 3);
        // Meanwhile Casey turns out to have no Facebook id: the waiting row does not take her picture.
        main.user.SendAcquiredFriendEvent(new[] { "friendCase", "Casey", null, "Casey" });
        Assert.Equal("Prepping", GetField(rowImage, "m_State").ToString());
        // The row ends up named after the friend's ParseUser Username, not the Facebook name set
        // above.
        Assert.True(RunUntil(() => ((UILabel)GetField(row, "m_NameLabel")).text == newFriend.Username));
        Assert.True(RunUntil(() => ((UITexture)GetField(rowImage, "m_ProfileTexture")).mainTexture != null));

        UniversalGuiPopupFacebookPrompt prompt = UniversalGuiPopupFacebookPrompt.Create(myImage.transform);
        prompt.Trigger();
        // Deauthorizing clears the player's picture and unlinks the account.
        prompt.OnDeauthorizeButtonClick(null);
        Assert.True(RunUntil(() => ((UITexture)GetField(myImage, "m_ProfileTexture")).mainTexture == null));
        Assert.False(main.user.isBaasLinkedWithFacebook);
    }

    [Fact]
    public void WonLevelScorePutsThePlayerOnTheNodesBoardAndTheBar()
    {
        Main main = LoadFirstScene();
        main.user.LogInWithFacebook();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        // Two wins on the level before the friends' boards have come.
        Assert.False(main.user.communityLeaderboardSystem.isReady);
        main.user.communityLeaderboardSystem.SetMyLeaderboardScore("Level001", 700);
        main.user.communityLeaderboardSystem.SetMyLeaderboardScore("Level001", 600);
        Assert.True(RunUntil(() => main.user.communityLeaderboardSystem.isReady));
        UniversalGuiFriendBar bar = Place<UniversalGuiFriendBar>();
        Frames(1);
        ClickLevelNode("Level001");
        Assert.Equal("ShowingFriends", GetField(bar, "m_State").ToString());

        // What Game's bookkeeping calls when the level is won.
        main.loadedJourneyNodeName = "Level001";
        // 1500 beats Blake's 1200, so the player moves to the top of the board and the bar's first
        // row, and the label shows the score with a group separator.
        main.user.communityLeaderboardSystem.SetMyLeaderboardScore("Level001", 1500);
        Assert.Equal(new[] { main.user.baasId + ":1500", "friendBlak:1200", "friendCase:900" }, Board(main, "Level001"));
        var rows = (List<UniversalGuiFriendBarEntry>)GetField(bar, "m_Entries");
        Assert.Equal(main.user.baasId, rows[0].baasId);
        Assert.Equal("1,500", ((UILabel)GetField(rows[0], "m_ScoreLabel")).text);

        // A score for a named board goes to that board, whichever node is loaded.
        main.loadedJourneyNodeName = "Level002";
        main.user.communityLeaderboardSystem.SetMyLeaderboardScore("Level001", 1600);
        Assert.Equal(new[] { main.user.baasId + ":1600", "friendBlak:1200", "friendCase:900" }, Board(main, "Level001"));
        Assert.Equal(new[] { "friendBlak:800" }, Board(main, "Level002"));
    }

    /// <summary>
    /// Blocks on the query for the player's saved Level001 rows and returns their scores as
    /// strings, for example "1100"; the list is empty if nothing has been saved.
    /// </summary>
    static List<string> SavedScores(string baasId)
    {
        var rows = new List<ParseObject>(ParseObject.GetQuery("leaderboards").WhereEqualTo("baas_id", baasId).WhereEqualTo("leaderboard_name", "Level001").FindAsync().Result);
        return rows.ConvertAll(r => Convert.ToString(r["score"]));
    }

    [Fact]
    public void OlderLeaderboardSavesABetterScoreInOneRowAndReadsTheBoardAroundThePlayer()
    {
        Main main = LoadFirstScene();
        main.user.LogInWithFacebook();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        string me = main.user.baasId;
        // A second, better score before the lookup of the first has come back: one row, the better score.
        LeaderboardSystem.instance.SetMyLeaderboardScore("Level001", 1000);
        LeaderboardSystem.instance.SetMyLeaderboardScore("Level001", 1100);
        // The save is done once the board's row has come back with its id.
        Leaderboard level001 = ((Dictionary<string, Leaderboard>)GetField(LeaderboardSystem.instance, "m_Leaderboards"))["Level001"];
        // The save counts as done only once the board holds a ParseObject that has an ObjectId
        // from the server.
        Assert.True(RunUntil(() => GetField(level001, "m_ParseObject") != null && ((ParseObject)GetField(level001, "m_ParseObject")).ObjectId != null));
        // Both scores land in a single row holding the better one, 1100.
        Assert.Equal(new[] { "1100" }, SavedScores(me));
        // 800 is lower than the saved 1100 and 1300 is higher, so the row should end at 1300.
        LeaderboardSystem.instance.SetMyLeaderboardScore("Level001", 800);
        LeaderboardSystem.instance.SetMyLeaderboardScore("Level001", 1300);
        // Indexing [0] assumes a row exists, which the earlier save guarantees; the next line
        // checks that it is still the only row.
        Assert.True(RunUntil(() => SavedScores(me)[0] == "1300"));
        Assert.Equal(new[] { "1300" }, SavedScores(me));

        Leaderboard board = null;
        // The handler keeps the board from the refresh event; the event is static, so the handler
        // is removed in finally.
        LeaderboardSystem.LeaderboardSystemEventHandler<EventArgsLeaderboard> onRefreshed = args => board = args.leaderboard;
        LeaderboardSystem.RefreshedLeaderboardEvent += onRefreshed;
        try
        {
            LeaderboardSystem.instance.RequestLeaderboardCenteredOnMe("Level001", true);
            Assert.True(RunUntil(() => board != null));
        }
        finally
        {
            LeaderboardSystem.RefreshedLeaderboardEvent -= onRefreshed;
        }
        // Invalid entries are filtered out before comparing, which leaves the player's 1300 ahead
        // of Blake's 1200 and Casey's 900.
        Assert.Equal(new[] { me + ":1300", "friendBlak:1200", "friendCase:900" },
            Array.ConvertAll(Array.FindAll(board.leaderboardEntries, e => e.isValid), e => e.baasId + ":" + e.score));
    }
}
