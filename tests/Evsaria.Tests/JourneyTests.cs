// Jobs of issue 7: the journey map, progression, gates, bonus rooms and the cutscene.
using System;
using System.Collections.Generic;
using Evsaria;
using Lanviria;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the journey map end to end inside the LevelWorld harness. Each test reaches the Journey
/// state through the front end or a guest login and records game results into the user's
/// progression. It then places the scene's objects itself and checks node states, panels, inventory
/// and the server's saved data. Private fields are read and written by name through GetField and
/// SetField, and enum states are compared by their ToString names. Node lookups only work after
/// PlaceJourneyScene has run, and every static event handler is removed in a finally block so it
/// cannot outlive its test.
/// </summary>
public class JourneyTests : LevelWorld
{
    /// <summary>
    /// Set by each PlaceJourneyScene call; Objective() and the panel lookups read from whichever
    /// JourneyGui was placed last.
    /// </summary>
    JourneyGui m_JourneyGui;
    /// <summary>
    /// Keyed by the node name passed to PlaceJourneyScene and never cleared, so placing the scene
    /// again after a reload replaces the entries for the same names with the new nodes.
    /// </summary>
    Dictionary<string, JourneyGuiMapNode> m_Nodes = new Dictionary<string, JourneyGuiMapNode>();

    /// <summary>
    /// Plays as a guest from the front end into the Journey state and waits for its scene to load.
    /// </summary>
    Main PlayToJourney()
    {
        Main main = LoadFirstScene();
        FrontEndGuiPlay play = Place<FrontEndGuiPlay>();
        Frames(1);
        play.OnPlayButtonClick(null);
        // RunUntil's result is asserted, so the test fails if the Journey state, the loaded
        // Journey scene and the full login never all hold together.
        Assert.True(RunUntil(() => main.state == Main.State.Journey && Application.loadedLevelName == "Journey" && main.user.isFullyLoggedIn));
        return main;
    }

    /// <summary>
    /// Places what the Journey scene holds: the JourneyGui with its panels, and map nodes in a row
    /// under its map, each linked to the one before.
    /// </summary>
    void PlaceJourneyScene(params string[] nodeNames)
    {
        m_JourneyGui = Place<JourneyGui>();
        JourneyGuiMapNode prev = null;
        for (int i = 0; i < nodeNames.Length; i++)
        {
            string name = nodeNames[i];
            // The component type follows the name prefix: Gate..., Bonus..., and any other name
            // becomes a level node.
            JourneyGuiMapNode node = name.StartsWith("Gate") ? (JourneyGuiMapNode)Place<JourneyGuiMapNodeGate>()
                : name.StartsWith("Bonus") ? Place<JourneyGuiMapNodeBonus>() : Place<JourneyGuiMapNodeLevel>();
            node.transform.parent = m_JourneyGui.journeyGuiMap.transform;
            // Nodes sit 100 units apart along x in the given order, so the first is at 0 and the
            // third at 200.
            node.transform.localPosition = new Vector3(100f * i, 0f, 0f);
            SetField(node, "m_JourneyNodeName", name);
            // The private style is set to match the component type chosen above.
            SetField(node, "m_Style", name.StartsWith("Gate") ? JourneyGuiMapNode.Style.Gate
                : name.StartsWith("Bonus") ? JourneyGuiMapNode.Style.Bonus : JourneyGuiMapNode.Style.Level);
            // Bonus nodes stay off the chain and prev only moves on past non-bonus nodes. With
            // Level003, Bonus001, Level004, the previous node of Level004 is Level003.
            if (prev != null && !name.StartsWith("Bonus"))
            {
                SetField(node, "m_PrevNode", prev);
                SetField(prev, "m_NextNode", node);
            }
            if (!name.StartsWith("Bonus"))
            {
                prev = node;
            }
            m_Nodes[name] = node;
        }
    }

    string State(string nodeName)
    {
        // Returns the enum name of the node's private state, such as Locked or Exposed, and throws
        // KeyNotFoundException for a name that was never placed.
        return GetField(m_Nodes[nodeName], "m_State").ToString();
    }

    int StarsShown(Component owner)
    {
        // Counts only the sprites in the owner's private m_StarSprites array whose own GameObject
        // is active, so a three-star result gives 3 and an unplayed node gives 0.
        int shown = 0;
        foreach (UISprite star in (UISprite[])GetField(owner, "m_StarSprites"))
        {
            if (star.gameObject.activeSelf) shown++;
        }
        return shown;
    }

    [Fact]
    public void EnteringTheJourneyShowsNodesStarsAndTheAvatarFromProgression()
    {
        Main main = PlayToJourney();
        // A game of level 1 won with three stars.
        main.user.progression.UpdateLevelEntry(1, true, 1500, 0.9f, 3, 42f, 1);
        bool loaded = false;
        // Subscribed before the scene is placed, so the loading-complete event cannot fire before
        // anything is listening.
        JourneyGui.JourneyGuiEventHandler<EventArgs> onLoaded = args => loaded = true;
        JourneyGui.LoadingCompleteEvent += onLoaded;
        try
        {
            PlaceJourneyScene("Level001", "Level002", "Level003", "Bonus001");
            // After a won level 1, Level002 is the next playable node, so the test waits for it to
            // finish exposing.
            Assert.True(RunUntil(() => loaded && !main.IsLoadingScreenOn && State("Level002") == "Exposed"));
        }
        finally
        {
            // The event is static, so the handler is removed even when the wait fails.
            JourneyGui.LoadingCompleteEvent -= onLoaded;
        }
        Assert.Equal("Unlocked", State("Level001"));
        Assert.Equal(3, StarsShown(m_Nodes["Level001"]));
        Assert.Equal(0, StarsShown(m_Nodes["Level002"]));
        Assert.Equal("Locked", State("Level003"));
        Assert.False(((UIButton)GetField(m_Nodes["Level003"], "m_Button")).isEnabled);
        Assert.Equal("Locked", State("Bonus001"));
        // The bonus node shows lifetime stars over its requirement: 3 earned of 6.
        Assert.Equal("3/6", ((UILabel)GetField(m_Nodes["Bonus001"], "m_StarReqLabel")).text);
        Assert.Equal("3", ((UILabel)GetField(UnityEngine.Object.FindObjectOfType(typeof(JourneyGuiStars)), "m_StarCountLabel")).text);
        JourneyGuiAvatar avatar = (JourneyGuiAvatar)UnityEngine.Object.FindObjectOfType(typeof(JourneyGuiAvatar));
        Assert.Equal(main.user.baasId, avatar.baasId);
        // The avatar stands on the furthest exposed node and shares its x position.
        Assert.Same(m_Nodes["Level002"], avatar.currMapNode);
        Assert.Equal(m_Nodes["Level002"].transform.position.x, avatar.transform.position.x);
    }

    Main LogInAsGuest()
    {
        Main main = LoadFirstScene();
        main.user.LogIn();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        return main;
    }

    static Dictionary<string, object> ServerEntry(string baasId, string nodeName)
    {
        // Reads this user's progression dictionary from Parse.ParseServerStandIn. It returns null
        // while the journey map or the node's entry is absent, so a RunUntil can poll it until the
        // sync lands.
        Dictionary<string, object> progression = (Dictionary<string, object>)Parse.ParseServerStandIn.GetUserData(baasId)["progression"];
        object journey;
        if (!progression.TryGetValue("journey_l_and_g", out journey)) return null;
        object entry;
        return ((Dictionary<string, object>)journey).TryGetValue(nodeName, out entry) ? (Dictionary<string, object>)entry : null;
    }

    [Fact]
    public void ProgressionKeepsBestResultsOpensLevelsAndGatesAndComesBackFromDiskAndServer()
    {
        Main main = LogInAsGuest();
        Progression progression = main.user.progression;
        // A win with score 1000 and 2 stars is followed by a loss with 800 and 1 star. The next
        // assert shows the better score, the better stars and the winning game's time are kept,
        // while attempts counts both games as 2.
        progression.UpdateLevelEntry(1, true, 1000, 0.5f, 2, 60f, 1);
        progression.UpdateLevelEntry(1, false, 800, 0.4f, 1, 50f, 0);
        ProgressionJourneyEntryLevel level1 = progression.FindLevelEntryByNodeIndex(1);
        Assert.Equal(new object[] { true, 1000, 2, 60f, 2 }, new object[] { level1.isComplete, level1.totalScore, level1.starRating, level1.totalTime, level1.attempts });
        // Winning level 1 moves the furthest entry on to Level002.
        Assert.Equal("Level002", progression.lastLevelOrGateEntry.nodeName);
        for (int n = 2; n <= 20; n++)
        {
            progression.UpdateLevelEntry(n, true, 100, 0.1f, 1, 30f, 0);
        }
        // After level 20 the furthest entry is the gate, and level 21 has no entry until the gate
        // is complete.
        Assert.Equal("Gate001", progression.lastLevelOrGateEntry.nodeName);
        Assert.Null(progression.FindLevelEntryByNodeIndex(21));
        // Level 1 gave 2 stars and each of levels 2 to 20 gave 1: 2 + 19 = 21.
        Assert.Equal(21u, progression.lifetimeNumStarsEarned);
        string baasId = main.user.baasId;
        // The progression is also written to PlayerPrefs under the user's baasId followed by
        // "_progression".
        Assert.Contains("\"Gate001\"", PlayerPrefs.GetString(baasId + "_progression"));

        main.user.userBaasShim.SyncWithServer();
        // Waits for the server copy to reach the gate and for the client to report the server
        // ready. The server stores the score under "pts" and the star total under
        // "lifetime_stars".
        Assert.True(RunUntil(() => ServerEntry(baasId, "Gate001") != null && progression.isServerReady));
        Assert.Equal(1000L, Convert.ToInt64(ServerEntry(baasId, "Level001")["pts"]));
        Dictionary<string, object> server = (Dictionary<string, object>)Parse.ParseServerStandIn.GetUserData(baasId)["progression"];
        Assert.Equal(21L, Convert.ToInt64(server["lifetime_stars"]));

        // Next login: the disk copy loads first, then the server's (here newer) one replaces it.
        ((Dictionary<string, object>)((Dictionary<string, object>)server["journey_l_and_g"])["Level001"])["pts"] = 5000L;
        // The server's level 1 score is raised to 5000, so the server copy now differs from the
        // one on disk.
        Parse.ParseServerStandIn.SetUserData(baasId, "progression", server);
        // Resets EngineHost before logging in again; the baasId check below confirms that the same
        // guest returns.
        EngineHost.Reset();
        int localScore = -1;
        // Captures level 1's score at the moment the disk copy finishes loading, before any server
        // data is applied.
        Progression.ProgressionEventHandler<EventArgsUserBoolString> onLocal = args => localScore = args.user.progression.FindLevelEntryByNodeIndex(1).totalScore;
        Progression.LocalProgressionLoadedEvent += onLocal;
        try
        {
            main = LogInAsGuest();
        }
        finally
        {
            Progression.LocalProgressionLoadedEvent -= onLocal;
        }
        Assert.Equal(baasId, main.user.baasId);
        // The score is 1000 from disk first, then 5000 once the server copy replaces it.
        Assert.Equal(1000, localScore);
        Assert.Equal(5000, main.user.progression.FindLevelEntryByNodeIndex(1).totalScore);
        Assert.Equal("Gate001", main.user.progression.lastLevelOrGateEntry.nodeName);
    }

    /// <summary>Plays into the journey, wins levels 1 to wonLevels, places the scene and lets it start.</summary>
    Main JourneyAfterWinning(int wonLevels, params string[] nodeNames)
    {
        Main main = PlayToJourney();
        for (int n = 1; n <= wonLevels; n++)
        {
            // Level 1 gets a distinct 12345 score and 3 stars; every other win is 100 points and 1
            // star.
            main.user.progression.UpdateLevelEntry(n, true, n == 1 ? 12345 : 100, 0.5f, n == 1 ? 3 : 1, 30f, 0);
        }
        PlaceJourneyScene(nodeNames);
        // Waits until energy has loaded and no placed node is still in the Exposing state, then
        // lets two more frames pass.
        Assert.True(RunUntil(() => !main.IsLoadingScreenOn && main.user.energy.isEnergyReady
            && Array.TrueForAll(nodeNames, name => State(name) != "Exposing")));
        Frames(2);
        return main;
    }

    JourneyGuiObjective Objective()
    {
        // The objective panel comes from the latest JourneyGui's private field.
        return (JourneyGuiObjective)GetField(m_JourneyGui, "m_JourneyGuiObjective");
    }

    /// <summary>Opens the node's objective and presses Play once energy has loaded (Play shows then).</summary>
    void PlayNode(string nodeName)
    {
        Assert.True(RunUntil(() => Main.instance.user.energy.isEnergyReady && Main.instance.user.inventory.isInventoryReady));
        m_Nodes[nodeName].OnButtonClick(null);
        Objective().OnPlayButtonPress(null);
    }

    [Fact]
    public void ClickingALevelOpensItsObjectiveWithBestResultsAndUnlockedPowerups()
    {
        // Eight wins make level 9 the furthest level, which decides the powerup slots checked
        // below.
        JourneyAfterWinning(8, "Level001", "Level002");
        JourneyGuiObjective objective = Objective();
        GameObject anchor = ((UIAnchor)GetField(objective, "m_Anchor")).gameObject;
        // The objective's anchor stays inactive until a node is clicked.
        Assert.False(anchor.activeSelf);

        m_Nodes["Level001"].OnButtonClick(null);
        Assert.True(anchor.activeSelf);
        Assert.Equal("Level 1", ((UILabel)GetField(objective, "m_TitleLabel")).text);
        Assert.Equal("Default_objective", ((UILabel)GetField(objective, "m_DescLabel")).text);
        Assert.Equal(3, StarsShown(objective));
        // Level 1's best score of 12345 is shown with a group separator.
        Assert.Equal("12,345", ((UILabel)GetField(objective, "m_ScoreValueLabel")).text);
        // Level 9 reached: the fire booster (level 8) is unlocked, the teleporter (level 10) not yet.
        JourneyGuiObjective.PowerupButtonLockSpritePair[] slots = (JourneyGuiObjective.PowerupButtonLockSpritePair[])GetField(objective, "m_Powerups");
        Assert.True(slots[0].powerupButton.gameObject.activeSelf);
        Assert.Equal("fire", slots[0].powerupButton.powerupSpec.inventoryItemId);
        Assert.False(slots[0].lockSprite.gameObject.activeSelf);
        Assert.False(slots[1].powerupButton.gameObject.activeSelf);
        Assert.True(slots[1].lockSprite.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PlayingALevelSpendsEnergyAndLoadsItsScene(bool energyDisplayShown)
    {
        Main main = JourneyAfterWinning(1, "Level001", "Level002");
        // Both cases must end the same way: the game loads and one energy is spent.
        if (!energyDisplayShown)
        {
            // A journey screen with no energy display: no icon flies to it.
            UnityEngine.Object.Destroy(m_JourneyGui.universalGuiEnergy.gameObject);
            // Unity destroys objects at the end of the frame, so a frame passes before the click.
            Frames(1);
        }
        m_Nodes["Level002"].OnButtonClick(null);
        Objective().OnPlayButtonPress(null);
        Assert.True(RunUntil(() => main.state == Main.State.Game && Application.loadedLevelName == "Level002"));
        Assert.Equal("Level002", main.loadedJourneyNodeName);
        int energy = -1;
        Assert.True(RunUntil(() => main.user.energy.TryGetQuantity(out energy)));
        // One play leaves 4 energy, both in the client and in the server's inventory row.
        Assert.Equal(4, energy);
        Assert.Equal(4L, Convert.ToInt64(((Dictionary<string, object>)Parse.ParseServerStandIn.GetUserData(main.user.baasId)["inventory"])["energy"]));
    }

    [Fact]
    public void PlayingWithNoEnergyOpensTheEnergyMenuInstead()
    {
        Main main = JourneyAfterWinning(0, "Level001");
        // Each spend waits for energy and inventory to settle before the next one starts, so all
        // five are recorded.
        for (int i = 0; i < 5; i++)
        {
            main.user.energy.ExpendEnergy();
            Assert.True(RunUntil(() => main.user.energy.isEnergyReady && main.user.inventory.isInventoryReady));
        }
        m_Nodes["Level001"].OnButtonClick(null);
        Objective().OnPlayButtonPress(null);
        // 120 frames give any scene load time to start; the state staying at Journey shows that
        // none did.
        Frames(120);
        Assert.Equal(Main.State.Journey, main.state);
        Assert.Equal("ShowingMenu", GetField(m_JourneyGui.universalGuiEnergy, "m_State").ToString());
        // The Play button stays enabled after the energy menu opens.
        Assert.True(((UIButton)GetField(Objective(), "m_PlayButton")).isEnabled);
    }

    [Fact]
    public void BuyingThreeTicketsUnlocksTheGateAndOpensTheNextLevel()
    {
        // Twenty wins make the gate the furthest node, while Level021 stays locked behind it.
        Main main = JourneyAfterWinning(20, "Level020", "Gate001", "Level021");
        JourneyGuiGate gate = (JourneyGuiGate)GetField(m_JourneyGui, "m_JourneyGuiGate");
        Assert.Equal("Exposed", State("Gate001"));
        Assert.Equal("Locked", State("Level021"));

        m_Nodes["Gate001"].OnButtonClick(null);
        Assert.Equal("ShowingChoice", GetField(gate, "m_State").ToString());
        gate.OnChoiceToBuyButtonClick(null);
        // The ticket purchase is priced at 150 coins.
        Assert.Equal("150", ((UILabel)GetField(gate, "m_BuyButtonPriceLabel")).text);
        Assert.True(((UIButton)GetField(gate, "m_BuyButton")).isEnabled);
        // OnBuyButtonClick is reached by message rather than by a direct call.
        gate.gameObject.SendMessage("OnBuyButtonClick", null);
        Assert.True(RunUntil(() => State("Level021") == "Exposed"));

        Assert.Equal("Hidden", GetField(gate, "m_State").ToString());
        Assert.True(main.user.progression.FindGateEntryByNodeIndex(1).isComplete);
        Assert.Equal("Level021", main.user.progression.lastLevelOrGateEntry.nodeName);
        Dictionary<string, object> inventory = (Dictionary<string, object>)Parse.ParseServerStandIn.GetUserData(main.user.baasId)["inventory"];
        // 500 coins less the 150 price leaves 350, and three tickets are added.
        Assert.Equal(350L, Convert.ToInt64(inventory["coin"]));
        Assert.Equal(3L, Convert.ToInt64(inventory["ticket_001"]));
    }

    [Fact]
    public void AGateWhoseTicketIsNotSoldSaysComingSoon()
    {
        // The server sells gate 1's tickets only through the app store, which does not list them.
        Parse.ParseServerStandIn.SetRow("iap_products", "product_id", new Dictionary<string, object> { { "product_id", "ticket_001_small" },
            { "apple_id", "ticket_001_small" }, { "currency", "usd" }, { "price", 0.99 }, { "reward_id", "ticket_001" }, { "reward_quantity", 3L } });
        JourneyAfterWinning(20, "Level020", "Gate001");
        JourneyGuiGate gate = (JourneyGuiGate)GetField(m_JourneyGui, "m_JourneyGuiGate");
        // The gate opens its coming-soon panel instead of the buy choice, and cancelling hides the
        // whole gate panel.
        m_Nodes["Gate001"].OnButtonClick(null);
        Assert.Equal("ShowingComingSoon", GetField(gate, "m_State").ToString());
        Assert.True(((UIAnchor)GetField(gate, "m_MenuComingSoonAnchor")).gameObject.activeSelf);
        gate.OnComingSoonCancelButtonClick(null);
        Assert.Equal("Hidden", GetField(gate, "m_State").ToString());
    }

    [Fact]
    public void BackFromAGameRestartReopensTheLevelNextMovesOnAndStayLeavesTheMap()
    {
        Main main = JourneyAfterWinning(2, "Level001", "Level002", "Level003");
        // Records which node's objective is open after each return, or null when none is.
        string[] shown = new string[3];
        Main.ReturnToJourneyStyle[] styles = { Main.ReturnToJourneyStyle.Restart, Main.ReturnToJourneyStyle.Next, Main.ReturnToJourneyStyle.Stay };
        for (int i = 0; i < styles.Length; i++)
        {
            // Each pass starts from the journey, plays Level002 and returns, so all three styles
            // are tested from the same position.
            PlayNode("Level002");
            Assert.True(RunUntil(() => Application.loadedLevelName == "Level002"));
            // The game ends and asks how to come back.
            Delegate finished = (Delegate)typeof(Game).GetField("GameFinishedEvent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            // GameFinishedEvent is a private static event on Game. It is read by reflection and
            // invoked directly with the chosen return style.
            finished.DynamicInvoke(new EventArgsReturnToJourneyStyle(styles[i]));
            Assert.True(RunUntil(() => main.state == Main.State.Journey && Application.loadedLevelName == "Journey"));
            // Placing the scene again replaces m_JourneyGui and the node entries with the new
            // scene's objects.
            PlaceJourneyScene("Level001", "Level002", "Level003");
            // 360 frames let the map settle and any objective open.
            Frames(360);
            shown[i] = GetField(Objective(), "m_State").ToString() == "Showing" ? (string)GetField(Objective(), "m_JourneyNodeName") : null;
        }
        // Restart reopens Level002, Next opens Level003 and Stay opens nothing.
        Assert.Equal(new[] { "Level002", "Level003", null }, shown);
    }

    /// <summary>With levels 1 to 10 won at levelStars each, wins Bonus001 from its exit bucket, presses Next
    /// and places the journey scene as it comes back.</summary>
    void WinBonus001AndPressNext(int levelStars, bool login)
    {
        // The callback runs before the level starts, so the ten wins are already in progression
        // when the bonus game begins.
        StartLevel(login: login, play: false, sceneName: "Bonus001", journeyNodeName: "Bonus001", beforeLevel: () =>
        {
            for (int n = 1; n <= 10; n++)
            {
                Main.instance.user.progression.UpdateLevelEntry(n, true, 100, 0.5f, levelStars, 30f, 0);
            }
        });
        SetField(m_Level, "m_Style", Level.Style.Bonus);
        CollectorBucket exit = PlaceExit(3, 3, 500);
        HudGuiGameOver gameOver = PrepareGameOverTally();
        Play();
        // Sending the trigger message with the ball's collider ends the game through the exit
        // bucket without moving the ball.
        exit.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
        Assert.True(RunUntil(() => "ShowingSuccess" == GetField(gameOver, "m_State").ToString()));
        gameOver.OnNextLevelButtonClick(null);
        Assert.True(RunUntil(() => Application.loadedLevelName == "Journey"));
        PlaceJourneyScene("Level010", "Level011", "Bonus001", "Bonus002");
        Frames(120);
        JourneyGuiAvatar avatar = (JourneyGuiAvatar)UnityEngine.Object.FindObjectOfType(typeof(JourneyGuiAvatar));
        // The avatar stays on Level011, the node after the furthest won level 10, not on the bonus
        // room just left.
        Assert.Same(m_Nodes["Level011"], avatar.currMapNode);
    }

    [Fact]
    public void NextFromABonusRoomOpensTheNextUnlockedRoomAndKeepsTheAvatarOnTheFurthestLevel()
    {
        // Reads the object the map's scroll view is centred on, from the private mCenteredObject
        // of its centring component.
        Func<GameObject> centred = () => (GameObject)GetField(((UIScrollView)GetField(m_JourneyGui.journeyGuiMap, "m_ScrollView"))
            .GetComponent<NguiExtensionUICenterOnChildWithBounds>(), "mCenteredObject");
        // 20 stars and Bonus001's: Bonus002 (30) stays locked, so the map stays on the room played.
        WinBonus001AndPressNext(2, true);
        // Two stars on ten levels give 20; that is short of Bonus002's 30, so no objective opens
        // and the map stays on Bonus001.
        Assert.Equal("Hidden", GetField(Objective(), "m_State").ToString());
        Assert.Same(m_Nodes["Bonus001"].gameObject, centred());

        // Three stars on each level: 30, Bonus002 is unlocked and its objective opens.
        WinBonus001AndPressNext(3, false);
        // The second run keeps the session from the first, since login is false, and this time the
        // objective opens for Bonus002.
        Assert.Equal("Showing", GetField(Objective(), "m_State").ToString());
        Assert.Equal("Bonus002", GetField(Objective(), "m_JourneyNodeName"));
        Assert.Same(m_Nodes["Bonus002"].gameObject, centred());
    }

    [Fact]
    public void ServerDataLandingInTheFrameTheJourneyIsPlacedShowsCoinsTheGateAndPlay()
    {
        Main main = PlayToJourney();
        for (int n = 1; n <= 20; n++)
        {
            main.user.progression.UpdateLevelEntry(n, true, 100, 0.5f, 1, 30f, 0);
        }
        bool fetching = false;
        UserBaasShim.UserBaasShimEventHandler<EventArgsUser> onFetching = args => fetching = true;
        // Subscribed only long enough to see the fetch start.
        UserBaasShim.FetchingAllDataFromServerEvent += onFetching;
        try
        {
            main.user.userBaasShim.SyncWithServer();
            // Waits until the fetch has started, not until it has finished.
            Assert.True(RunUntil(() => fetching));
        }
        finally
        {
            UserBaasShim.FetchingAllDataFromServerEvent -= onFetching;
        }
        // The server's data waits for the main thread meanwhile; the scene is placed in the frame it lands.
        System.Threading.Thread.Sleep(300);
        // Placed right after the sleep, in the frame where the waiting server data is applied.
        PlaceJourneyScene("Level020", "Gate001");
        Assert.True(RunUntil(() => State("Gate001") == "Exposed"));
        // The coin display reads 500 once the server data is in.
        Assert.Equal("500", ((UILabel)GetField(GetField(m_JourneyGui, "m_UniversalGuiCoins"), "m_DisplayQuantityLabel")).text);
        m_Nodes["Gate001"].OnButtonClick(null);
        Assert.Equal("ShowingChoice", GetField(GetField(m_JourneyGui, "m_JourneyGuiGate"), "m_State").ToString());
        m_Nodes["Level020"].OnButtonClick(null);
        Assert.True(((UIButton)GetField(Objective(), "m_PlayButton")).gameObject.activeSelf);
    }

    [Fact]
    public void CutscenePlaysPageByPageOrSkipsThenTheGameLoadsAndNodesWithoutOneGoStraightOn()
    {
        Main main = JourneyAfterWinning(1, "Level001", "Level002");
        Func<string, CutsceneGui> playCutscene = nodeName =>
        {
            // After an earlier pass the game scene is still loaded. The game is therefore finished
            // with Stay and the journey placed again before the next node is played.
            if (Application.loadedLevelName != "Journey")
            {
                Delegate finished = (Delegate)typeof(Game).GetField("GameFinishedEvent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
                finished.DynamicInvoke(new EventArgsReturnToJourneyStyle(Main.ReturnToJourneyStyle.Stay));
                Assert.True(RunUntil(() => Application.loadedLevelName == "Journey"));
                PlaceJourneyScene("Level001", "Level002");
                Assert.True(RunUntil(() => State("Level002") == "Exposed"));
            }
            // Forces the node's private cutscene flag on before Play is pressed.
            SetField(m_Nodes[nodeName], "m_HasCutscene", true);
            PlayNode(nodeName);
            Assert.True(RunUntil(() => main.state == Main.State.Cutscene && Application.loadedLevelName == "Cutscene"));
            CutsceneGui gui = Place<CutsceneGui>();
            // Two frames let the placed cutscene GUI show its first page.
            Frames(2);
            return gui;
        };

        CutsceneGui cutscene = playCutscene("Level002");
        // The cinematic's second page, at index 1 of its private page array.
        GameObject page2 = ((CutsceneGuiPage[])GetField(cutscene.GetComponentInChildren<CutsceneGuiCinematic>(), "m_Pages"))[1].gameObject;
        Assert.False(page2.activeSelf);
        cutscene.gameObject.SendMessage("OnNextButtonClick", null);
        Frames(2);
        Assert.True(page2.activeSelf);
        // One Next press turns the page without leaving the cutscene.
        Assert.Equal(Main.State.Cutscene, main.state);
        cutscene.gameObject.SendMessage("OnNextButtonClick", null);
        // A Next on the last page ends the cutscene and loads the level's scene.
        Assert.True(RunUntil(() => main.state == Main.State.Game && Application.loadedLevelName == "Level002"));
        // An analytics event named for the node reports completed=True after paging through to the
        // end.
        Assert.Contains(FlurryStandIn.events, e => e.StartsWith("cutscene_Level002 {completed=True"));

        cutscene = playCutscene("Level002");
        cutscene.gameObject.SendMessage("OnSkipButtonClick", null);
        Assert.True(RunUntil(() => main.state == Main.State.Game && Application.loadedLevelName == "Level002"));
        // Skipping reports completed=False instead.
        Assert.Contains(FlurryStandIn.events, e => e.StartsWith("cutscene_Level002 {completed=False"));

        // Level 1 has no cinematic: straight on to its game.
        playCutscene("Level001");
        // The GUI returned for Level001 is not used; its game loads directly.
        Assert.True(RunUntil(() => main.state == Main.State.Game && Application.loadedLevelName == "Level001"));
    }

    [Fact]
    public void EnoughLifetimeStarsOpenABonusRoomAndTheAnnouncementCentresTheMapOnIt()
    {
        // Three stars for level 1 and one for each of levels 2 to 4: six, Bonus001's requirement.
        Main main = JourneyAfterWinning(4, "Level001", "Level002", "Level003", "Level004", "Level005", "Bonus001", "Bonus002");
        Progression progression = main.user.progression;
        Assert.Equal(6u, progression.lifetimeNumStarsEarned);
        // Once unlocked, Bonus001 has an entry that is not yet complete; the locked Bonus002 has
        // no entry at all.
        Assert.False(progression.FindBonusEntryByNodeIndex(1).isComplete);
        Assert.Null(progression.FindBonusEntryByNodeIndex(2));
        Assert.Equal("Exposed", State("Bonus001"));
        Assert.Equal("Unlocked!", ((UILabel)GetField(m_Nodes["Bonus001"], "m_StarReqLabel")).text);
        Assert.Equal("Locked", State("Bonus002"));
        // Bonus002 shows 6 stars earned of the 30 it needs.
        Assert.Equal("6/30", ((UILabel)GetField(m_Nodes["Bonus002"], "m_StarReqLabel")).text);

        JourneyGuiAnnoucementBonus announcement = (JourneyGuiAnnoucementBonus)GetField(m_JourneyGui, "m_JourneyGuiAnnoucementBonus");
        GameObject button = ((UIAnchor)GetField(announcement, "m_ButtonAnchor")).gameObject;
        // The announcement button appears for the newly opened room; pressing it hides the button
        // and centres the map on Bonus001.
        Assert.True(button.activeSelf);
        announcement.OnButtonPress(null);
        Assert.False(button.activeSelf);
        UIScrollView scrollView = (UIScrollView)GetField(m_JourneyGui.journeyGuiMap, "m_ScrollView");
        Assert.Same(m_Nodes["Bonus001"].gameObject, GetField(scrollView.GetComponent<NguiExtensionUICenterOnChildWithBounds>(), "mCenteredObject"));
    }

    [Fact]
    public void ForwardProgressRevealsTheNewLevelOrGateNode()
    {
        Main main = JourneyAfterWinning(18, "Level018", "Level019", "Level020", "Gate001");
        List<string> exposed = new List<string>();
        // Level events carry the node name in s2 and gate events carry it in s. Both feed one
        // list, so their order can be checked.
        JourneyGuiMapNode.JourneyGuiMapNodeEventHandler<EventArgsStringStringBool> onLevel = args => exposed.Add(args.s2);
        JourneyGuiMapNode.JourneyGuiMapNodeEventHandler<EventArgsString> onGate = args => exposed.Add(args.s);
        JourneyGuiMapNodeLevel.LevelButtonExposedEvent += onLevel;
        JourneyGuiMapNodeGate.GateButtonExposedEvent += onGate;
        try
        {
            main.user.progression.UpdateLevelEntry(19, true, 100, 0.5f, 1, 30f, 0);
            // The state turns to Exposing within the same call that records the win, before any
            // frame runs.
            Assert.Equal("Exposing", State("Level020"));
            Assert.True(RunUntil(() => exposed.Count == 1));
            Assert.Equal("Exposed", State("Level020"));
            main.user.progression.UpdateLevelEntry(20, true, 100, 0.5f, 1, 30f, 0);
            Assert.True(RunUntil(() => exposed.Count == 2));
        }
        finally
        {
            JourneyGuiMapNodeLevel.LevelButtonExposedEvent -= onLevel;
            JourneyGuiMapNodeGate.GateButtonExposedEvent -= onGate;
        }
        Assert.Equal(new[] { "Level020", "Gate001" }, exposed);
        Assert.Equal("Exposed", State("Gate001"));
        // Reaching the gate opens the gate panel in its blocked state.
        Assert.Equal("ShowingBlocked", GetField(GetField(m_JourneyGui, "m_JourneyGuiGate"), "m_State").ToString());
    }

    [Fact]
    public void PowerupDetailsShowTheBoosterAndBuyingSpendsCoins()
    {
        // Eight wins unlock the fire booster, as in the objective test.
        Main main = JourneyAfterWinning(8, "Level001", "Level009");
        JourneyGuiObjective objective = Objective();
        m_Nodes["Level001"].OnButtonClick(null);
        UniversalGuiPowerupButton fire = ((JourneyGuiObjective.PowerupButtonLockSpritePair[])GetField(objective, "m_Powerups"))[0].powerupButton;
        fire.gameObject.SendMessage("OnButtonClick", null);
        Assert.Equal("ShowingPowerupDetails", GetField(objective, "m_State").ToString());
        GameObject menu = (GameObject)GetField(objective, "m_PowerupDetailsMenu");
        Assert.True(menu.activeSelf);
        Func<string, string> label = field => ((UILabel)GetField(objective, field)).text;
        // The details menu shows the fire booster's name and description, an owned count of 1 and
        // a price of 40.
        Assert.Equal(new[] { "Fire Booster", "Burn through marbles with ease!", "1", "40" },
            new[] { label("m_PowerupDetailsNameLabel"), label("m_PowerupDetailsDescLabel"), label("m_PowerupDetailsOwnedQuantityLabel"), label("m_PowerupDetailsPriceLabel") });

        objective.gameObject.SendMessage("OnPowerupDetailsBuyButtonClick", null);
        Assert.True(RunUntil(() => label("m_PowerupDetailsOwnedQuantityLabel") == "2"));
        Dictionary<string, object> inventory = (Dictionary<string, object>)Parse.ParseServerStandIn.GetUserData(main.user.baasId)["inventory"];
        // 500 coins less the 40 price leaves 460, and the server inventory now holds 2 fire.
        Assert.Equal(460L, Convert.ToInt64(inventory["coin"]));
        Assert.Equal(2L, Convert.ToInt64(inventory["fire"]));

        objective.OnPowerupDetailsCancelButtonClick(null);
        Assert.False(menu.activeSelf);
        // Cancelling returns the objective to Showing with the details menu hidden.
        Assert.Equal("Showing", GetField(objective, "m_State").ToString());
    }
}
