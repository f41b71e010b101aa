// Jobs of scoring, goals, HUD, tutorials, pause and game over (issue 10).
using System;
using System.Collections.Generic;
using UnityEngine;
using Evsaria;
using Lanviria;
using Xunit;

/// <summary>
/// Every fact follows the same pattern. It builds Level001 through Prepare and adjusts private
/// fields by reflection. It then calls Play and drives the game by sending Unity messages and
/// advancing with Frames or RunUntil. Finally it asserts on score, state, HUD fields and saved
/// progress.
/// </summary>
public class ScoringTests : LevelWorld
{
    /// <summary>
    /// Prepare writes this name into the game's reset sound field, so AudioController can be asked
    /// whether exactly this clip is playing when the multiplier decays.
    /// </summary>
    const string SFX_RESET = "scoring_multiplier_reset";

    public override void Dispose()
    {
        // Logs the FB user out before the base class disposes the world, so a session opened by
        // one fact does not remain for the next.
        FB.Logout();
        base.Dispose();
    }

    /// <summary>StartLevel on Level001 without play, then what the level's scene and prefabs would hold: the
    /// meter's three stars and the Game prefab's reset sound.</summary>
    Game Prepare(int startingBallCount = 3, Action beforeLevel = null, bool login = true)
    {
        // With play: false the board is built but not started, so each fact can add pins, goals,
        // exits and HUD parts before calling Play itself; beforeLevel is passed through for setup
        // such as progress or login.
        StartLevel(startingBallCount: startingBallCount, login: login, play: false, beforeLevel: beforeLevel, journeyNodeName: "Level001");
        // The scoring HUD is a private field of the HUD, so it is read by reflection; the stars
        // are parented under its transform so they sit in its hierarchy.
        HudGuiScoring scoring = (HudGuiScoring)GetField(m_HudGui, "m_HudGuiScoring");
        HudGuiScoringMeterStar[] stars = new HudGuiScoringMeterStar[3];
        for (int i = 0; i < stars.Length; i++)
        {
            // One star object per threshold; the scoring facts expect three star events in total.
            stars[i] = Place<HudGuiScoringMeterStar>();
            stars[i].transform.parent = scoring.transform;
        }
        // Assigned only after all three exist, so the meter never holds a partly filled array.
        SetField(scoring, "m_MeterStars", stars);
        SetField(game, "m_SfxScoringMultiplierReset", SFX_RESET);
        // Clears the analytics events recorded while the level was set up, so later Contains
        // checks see only the events of the fact's own play.
        FlurryStandIn.events.Clear();
        return game;
    }

    void Collect(Pin pin)
    {
        // Delivers the trigger message with the ball's collider, taking the same path as a physics
        // overlap, so pin scoring, goals and the multiplier all run without moving the ball.
        pin.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
    }

    [Fact]
    public void PinsScoreTimesMultiplierWhichDecaysSuspendsAndEarnsStars()
    {
        Prepare();
        // The multiplier arithmetic below assumes this level flag is off before Play.
        SetField(m_Level, "m_IsDynamicFtueMultiplier", false);
        // The first spot carries a two-layer cap shell, as an authored level would place it.
        Pin shelled = m_Pins[0];
        SetField(shelled, "m_Shell", Pin.Shell.Cap);
        // The shell prefab is loaded from Resources and parented to the pin; setting pinShellSpec
        // links the pin to the new shell object.
        GameObject shell = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/PinSpecs/PinShellSpecRoundCap"));
        shell.transform.parent = shelled.transform;
        shelled.pinShellSpec = shell.GetComponent<PinShellSpec>();
        GoalCollectPins all = Place<GoalCollectPins>();
        // An All goal makes the fourth and last collected pin add collectAllBonus to the score.
        SetField(all, "m_GoalPinStyle", GoalCollectPins.GoalPinStyle.All);
        List<int> stars = new List<int>();
        ScoringSystem.ScoringSystemEventHandler<EventArgsInt> onStar = a => stars.Add(a.i);
        // The star event is static, so the handler is removed in finally; otherwise it would keep
        // adding to this list during later facts.
        ScoringSystem.StarScoreThresholdReachedEvent += onStar;
        try
        {
            Play();
            ScoringSystem scoring = game.scoringSystem;
            Collect(m_Pins[1]);
            Collect(m_Pins[2]);
            // Each collect scores 10 times the current multiplier and then raises it by one: 10 ×
            // 1 + 10 × 2 = 30, leaving the multiplier at 3.
            Assert.Equal(10 * 1 + 10 * 2, scoring.score);
            Assert.Equal(3, scoring.multiplier);

            // Held by a toy: the board timer pauses and the multiplier holds however long it waits.
            ball.capturerToy = m_Pins[3];
            // Three hundred frames is far more than the 185 that later let it decay, so an
            // unchanged 3 shows the hold is not merely a slow timer.
            Frames(300);
            Assert.Equal(3, scoring.multiplier);
            ball.ReleaseCapture();

            // The alive timer runs out: the reset sound plays and it decays 3 -> 2 -> 1 (idle),
            // a pause while decaying costing no step.
            Frames(185);
            Assert.True(AudioController.IsPlaying(SFX_RESET));
            Assert.Equal(2, scoring.multiplier);
            ball.capturerToy = m_Pins[3];
            // A two-frame capture in the middle of the decay, followed by one free frame, must
            // leave the multiplier at 2, proving the paused time was not counted as a step.
            Frames(2);
            ball.ReleaseCapture();
            Frames(1);
            Assert.Equal(2, scoring.multiplier);
            Frames(60);
            Assert.Equal(1, scoring.multiplier);
            // Once it reaches 1 the scoring state machine settles in Idle rather than continuing
            // to decay.
            Assert.Equal(ScoringSystem.State.Idle, GetField(scoring, "m_State"));

            // A shell hit scores half the pin's score.
            shell.SendMessage("OnCollisionEnter2D", new Collision2D(ball.collider2D, new ContactPoint2D[0]));
            Assert.Equal(30 + 5, scoring.score);

            // Stars at 58, 107, 156 (of 195 possible); the last pin brings the collect-all bonus.
            shell.SendMessage("OnCollisionEnter2D", new Collision2D(ball.collider2D, new ContactPoint2D[0]));
            Collect(shelled);
            Assert.Equal(new List<int> { 1 }, stars);
            Collect(m_Pins[3]);
            // The last pin at multiplier 4 plus collectAllBonus crosses both 107 and 156, so stars
            // 2 and 3 arrive from this single collect.
            Assert.Equal(35 + 5 * 2 + 10 * 3 + 10 * 4 + scoring.collectAllBonus, scoring.score);
            Assert.Equal(new List<int> { 1, 2, 3 }, stars);
        }
        finally
        {
            ScoringSystem.StarScoreThresholdReachedEvent -= onStar;
        }
    }

    [Fact]
    public void AllPinsGoalIsMetByTheCollectablePinsBesideARigidOne()
    {
        Prepare();
        // One rigid pin is added next to the normal pins; the count of 3 below excludes it.
        AddSpecialPins(Pin.Style.Rigid, 1);
        SetField(Place<GoalCollectPins>(), "m_GoalPinStyle", GoalCollectPins.GoalPinStyle.All);
        Play();
        Assert.Equal(3, game.numAllCollectablePins);
        // Only pins reporting isCollectable are taken, so the rigid one is never touched.
        m_Pins.FindAll(p => p.isCollectable).ForEach(Collect);
        // With every collectable pin taken, the score must exceed collectAllBonus on its own.
        Assert.True(game.scoringSystem.score > game.scoringSystem.collectAllBonus);
    }

    [Fact]
    public void ExitBucketWinsTalliesRecordsGrantsAndGoesOnToTheNextLevel()
    {
        // A player signed in with Facebook, whose friends have Level001 scores.
        Prepare(login: false, beforeLevel: () =>
        {
            Main.instance.user.LogInWithFacebook();
            Assert.True(RunUntil(() => Main.instance.user.isFullyLoggedIn && Main.instance.user.communityLeaderboardSystem.isReady));
        });
        // The returned bucket is worth 500 points, and the level entry later records 3 as its
        // exitCollectorTier.
        CollectorBucket exit = PlaceExit(3, 3, 500);
        HudGuiGameOver gameOver = PrepareGameOverTally();
        UILabel finalScore = (UILabel)GetField(gameOver, "m_SuccessFinalScoreLabel");
        NguiExtensionNumberAnimator counter = finalScore.GetComponent<NguiExtensionNumberAnimator>();
        User user = Main.instance.user;
        // Baselines taken before play, so rewards are checked as differences.
        int coins = Quantity("coin");
        int energy = Quantity("energy");
        List<int> tallyStars = new List<int>();
        HudGuiGameOver.HudGuiGameOverEventHandler<EventArgsInt> onTallyStar = a => tallyStars.Add(a.i);
        // A static event, removed again in finally.
        HudGuiGameOver.SuccessTallyStarScoreThresholdReachedEvent += onTallyStar;
        try
        {
            Play();
            Collect(m_Pins[0]);
            Collect(m_Pins[1]);
            // The trigger on the bucket ends the round and starts the game-over flow at once; the
            // state check below runs without waiting.
            exit.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);

            // Pins 10 + 20, the bucket 500 times the multiplier 3: three stars.
            ScoringSystem scoring = game.scoringSystem;
            Assert.Equal(Game.State.ShowingGameOverStarted, game.state);
            // Worked total: pins 10 × 1 + 10 × 2 = 30, then the bucket 500 × multiplier 3 = 1500,
            // giving 1530.
            Assert.Equal(30 + 500 * 3, scoring.finalTotalScore);
            Assert.Equal(3, scoring.numStarsEarned);
            ProgressionJourneyEntryLevel entry = (ProgressionJourneyEntryLevel)user.progression.FindEntryByNodeName("Level001");
            // Compared as one array so a single mismatch shows all four values: complete, score
            // 1530, three stars and tier 3.
            Assert.Equal(new object[] { true, 1530, 3, 3 }, new object[] { entry.isComplete, entry.totalScore, entry.starRating, entry.exitCollectorTier });
            Assert.Equal(2u, user.progression.lifetimeNumPinsCollected);
            // The middle exit: one coin or unlocked powerup, and one energy.
            List<ExitReward> rewards = game.GetObtainedExitRewards();
            // The first reward may be a coin or an unlocked powerup, so only the energy reward has
            // a fixed index; the coin count is checked only when the first reward is a coin.
            Assert.Equal(ExitReward.Style.Energy, rewards[1].style);
            string baasId = user.baasId;
            // The server copy and the inventory update arrive later, so RunUntil polls;
            // ServerLevel returns null until the level's entry exists.
            Assert.True(RunUntil(() => ServerLevel(baasId, "Level001") != null && user.inventory.isInventoryReady));
            // Convert.ToInt64 accepts whichever integral type the stored "pts" value has.
            Assert.Equal(1530L, Convert.ToInt64(ServerLevel(baasId, "Level001")["pts"]));
            CommunityLeaderboard board;
            Assert.True(user.communityLeaderboardSystem.TryGetLeaderboard("Level001", out board));
            // Id and score are joined into one string so a wrong top entry shows both.
            Assert.Equal(baasId + ":1530", board.leaderboardEntries[0].baasId + ":" + board.leaderboardEntries[0].score);
            Assert.Equal(energy + 1, Quantity("energy"));
            if (rewards[0].style == ExitReward.Style.Coin)
            {
                Assert.Equal(coins + 1, Quantity("coin"));
            }

            // The success tally counts the score up to the total and reveals the stars.
            Assert.True(RunUntil(() => "ShowingSuccess" == GetField(gameOver, "m_State").ToString()));
            Assert.Equal(1530f, counter.current);
            Assert.Equal("1,530", finalScore.text);
            Assert.Equal(3, (int)GetField(gameOver, "m_SuccessNumShowingStars"));
            // The last star raised by the tally, not the count of events, must be star 3.
            Assert.Equal(3, tallyStars[tallyStars.Count - 1]);

            // Next is the style recorded for the return, and the Journey scene is then loaded.
            gameOver.OnNextLevelButtonClick(null);
            Assert.Equal(Main.ReturnToJourneyStyle.Next, Main.instance.returnToJourneyStyle);
            Assert.True(RunUntil(() => Application.loadedLevelName == "Journey"));
        }
        finally
        {
            HudGuiGameOver.SuccessTallyStarScoreThresholdReachedEvent -= onTallyStar;
        }
    }

    [Fact]
    public void PauseButtonFreezesTheBoardAndMuffles_ResumeResumes()
    {
        Prepare();
        // A music name is required so that AudioController has current music whose low-pass filter
        // can be inspected.
        SetField(Place<LevelSkin>(), "m_MusicName", "level_music");
        Play();
        HudGuiPause pause = (HudGuiPause)GetField(m_HudGui, "m_HudGuiPause");
        AudioLowPassFilter muffle = AudioController.GetCurrentMusic().GetComponent<AudioLowPassFilter>();
        Frames(10);

        // Pausing sets the time scale to 0, so the board timer must hold its exact value across 60
        // frames while the music filter muffles the sound.
        pause.OnPauseButtonClick(null);
        float boardTimer = game.boardTimer;
        Frames(60);
        Assert.Equal(Game.State.ShowingPause, game.state);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(muffle.enabled);
        Assert.Equal(boardTimer, game.boardTimer);
        Assert.True(((UIAnchor)GetField(pause, "m_MenuAnchor")).gameObject.activeSelf);

        pause.OnResumeButtonClick(null);
        Frames(60);
        Assert.Equal(Game.State.ShowingBoard, game.state);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(muffle.enabled);
        // After resuming, the timer must move on by more than 0.9 over 60 frames, which it could
        // not do while the scale was zero.
        Assert.True(game.boardTimer > boardTimer + 0.9f);
        Assert.False(((UIAnchor)GetField(pause, "m_MenuAnchor")).gameObject.activeSelf);
    }

    [Fact]
    public void QuitFromPauseRecordsRefundsTheUnscoredEnergyAndReturnsToTheJourney()
    {
        Prepare();
        Play();
        User user = Main.instance.user;
        int energy = Quantity("energy");
        HudGuiPause pause = (HudGuiPause)GetField(m_HudGui, "m_HudGuiPause");
        // Starting at None means a Stay result proves the finished event actually fired.
        Main.ReturnToJourneyStyle style = Main.ReturnToJourneyStyle.None;
        Game.GameEventHandler<EventArgsReturnToJourneyStyle> onFinished = a => style = a.style;
        Game.GameFinishedEvent += onFinished;
        try
        {
            pause.OnPauseButtonClick(null);
            // The journey button pressed from the pause menu is the quit path.
            pause.OnJourneyButtonClick(null);

            // Stay, unlike Next in the win case, keeps the journey on the same level.
            Assert.Equal(Main.ReturnToJourneyStyle.Stay, style);
            Assert.Contains(FlurryStandIn.events, e => e == "Level001_end {reason=quit}");
            ProgressionJourneyEntryLevel entry = (ProgressionJourneyEntryLevel)user.progression.FindEntryByNodeName("Level001");
            // A quit counts as an attempt but not a completion.
            Assert.Equal(new object[] { false, 1 }, new object[] { entry.isComplete, entry.attempts });
            string baasId = user.baasId;
            Assert.True(RunUntil(() => ServerLevel(baasId, "Level001") != null && user.inventory.isInventoryReady));
            // The energy total rises by one once the inventory is ready.
            Assert.Equal(energy + 1, Quantity("energy"));
            Assert.True(RunUntil(() => Application.loadedLevelName == "Journey"));
        }
        finally
        {
            Game.GameFinishedEvent -= onFinished;
        }
    }

    [Fact]
    public void OutOfBallsOffersBalls_BuyingPutsThemInTheRoundAndPlayResumes()
    {
        // With one ball, losing it leaves none, so the out-of-balls offer appears.
        Prepare(startingBallCount: 1);
        Play();
        HudGuiBalls balls = (HudGuiBalls)GetField(m_HudGui, "m_HudGuiBalls");
        int coins = Quantity("coin");

        // Moving the ball to y = -11 takes it out of play; two frames let the game notice the
        // loss.
        ball.transform.position = new Vector3(0f, -11f, 0f);
        Frames(2);
        Assert.Equal(Game.State.ShowingOutOfBalls, game.state);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("ShowingMenu", GetField(balls, "m_State").ToString());
        // The offer is priced at 30 coins, which is exactly what is deducted after buying.
        Assert.Equal("30", ((UILabel)GetField(balls, "m_MenuPriceLabel")).text);

        // The buy handler is reached through SendMessage, as a button click would reach it.
        balls.gameObject.SendMessage("OnMenuBuyButtonClick", balls.gameObject);
        // Waits for both the board state and a fresh ball before checking counts.
        Assert.True(RunUntil(() => game.state == Game.State.ShowingBoard && ball != null));
        // Three balls bought, one of them now in play, leaves 2 in reserve; the ball item stays at
        // 0, so the purchase went into the round rather than the inventory.
        Assert.Equal(3 - 1, game.remainingBallsCount);
        Assert.Equal("2", ((UILabel)GetField(balls, "m_BallsLabel")).text);
        Assert.True(RunUntil(() => Main.instance.user.inventory.isInventoryReady));
        Assert.Equal(coins - 30, Quantity("coin"));
        Assert.Equal(0, Quantity("ball"));
    }

    [Fact]
    public void OutOfBallsCancelledShowsTheFailureScreen()
    {
        Prepare(startingBallCount: 1);
        Play();
        HudGuiBalls balls = (HudGuiBalls)GetField(m_HudGui, "m_HudGuiBalls");
        HudGuiGameOver gameOver = (HudGuiGameOver)GetField(m_HudGui, "m_HudGuiGameOver");
        // One pin, 10 × 1, gives the final total of 10 checked after the cancel.
        Collect(m_Pins[0]);
        ball.transform.position = new Vector3(0f, -11f, 0f);
        Frames(2);

        // The failed round is tallied and recorded before its screen shows.
        balls.gameObject.SendMessage("OnMenuCancelButtonClick", balls.gameObject);
        Assert.Equal(10, game.scoringSystem.finalTotalScore);
        Assert.Contains(FlurryStandIn.events, e => e.StartsWith("Level001_end {reason=failed") && e.Contains("deaths=1"));
        ProgressionJourneyEntryLevel entry = (ProgressionJourneyEntryLevel)Main.instance.user.progression.FindEntryByNodeName("Level001");
        Assert.Equal(new object[] { false, 1 }, new object[] { entry.isComplete, entry.attempts });
        // The failure screen follows, with no exit rewards and no error on the way.
        System.IO.StringWriter log = new System.IO.StringWriter();
        System.IO.TextWriter stdout = Console.Out;
        // Console output is captured while the game-over flow runs, so any exception it prints
        // fails the fact; restoring stdout in finally keeps later output intact even if RunUntil
        // throws.
        Console.SetOut(log);
        try { Assert.True(RunUntil(() => game.state == Game.State.ShowingGameOver)); }
        finally { Console.SetOut(stdout); }
        Assert.DoesNotContain("Exception", log.ToString());
        Assert.Equal("ShowingFailure", GetField(gameOver, "m_State").ToString());
        Assert.True(((GameObject)GetField(gameOver, "m_FailureMenuGob")).activeSelf);
        // The balls menu is hidden once the failure screen takes over.
        Assert.Equal("Hidden", GetField(balls, "m_State").ToString());
    }

    [Fact]
    public void AfterAGameResetAWinTalliesWithoutItsButtonsAndThenOffersTheNextLevel()
    {
        Prepare(startingBallCount: 1);
        CollectorBucket exit = PlaceExit(3, 3, 500);
        HudGuiGameOver gameOver = PrepareGameOverTally();
        GameObject buttons = (GameObject)GetField(gameOver, "m_ButtonsGob");
        GameObject nextLevel = ((UIButton)GetField(gameOver, "m_NextLevelButton")).gameObject;
        // GameReset is non-public, so it is called by reflection to replay the level without
        // rebuilding it.
        System.Reflection.MethodInfo reset = typeof(Game).GetMethod("GameReset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        Play();
        exit.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
        // The first win must reach ShowingSuccess, leaving its buttons shown before the reset.
        Assert.True(RunUntil(() => "ShowingSuccess" == GetField(gameOver, "m_State").ToString()));

        // The next game is lost, and the one after won.
        reset.Invoke(game, null);
        Play();
        ball.transform.position = new Vector3(0f, -11f, 0f);
        // Losing the only ball; the cancel message then leads to the failure screen, where next
        // level is hidden.
        Frames(2);
        ((HudGuiBalls)GetField(m_HudGui, "m_HudGuiBalls")).gameObject.SendMessage("OnMenuCancelButtonClick", null);
        Assert.True(RunUntil(() => "ShowingFailure" == GetField(gameOver, "m_State").ToString()));
        Assert.False(nextLevel.activeSelf);
        reset.Invoke(game, null);
        Play();
        exit.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
        // During TransitionToSuccess the buttons are hidden even though an earlier screen showed
        // them, and they return with next level once ShowingSuccess is reached.
        Assert.True(RunUntil(() => "TransitionToSuccess" == GetField(gameOver, "m_State").ToString()));
        Assert.False(buttons.activeSelf);
        Assert.True(RunUntil(() => "ShowingSuccess" == GetField(gameOver, "m_State").ToString()));
        Assert.True(buttons.activeSelf && nextLevel.activeSelf);
    }

    [Fact]
    public void GreenGoalMetOpensTheCollectorBucketTutorialAndTheBucketEffects()
    {
        Prepare();
        // Two green pins; with m_MustCollectAllOfStyle the goal requires both.
        AddSpecialPins(Pin.Style.Green, 2);
        SetField(m_Level, "m_IsFtueCollectorBuckets", true);
        GoalCollectPins goal = Place<GoalCollectPins>();
        SetField(goal, "m_GoalPinStyle", GoalCollectPins.GoalPinStyle.Green);
        SetField(goal, "m_MustCollectAllOfStyle", true);
        LevelSkin skin = Place<LevelSkin>();
        SetField(skin, "m_MusicName", "level_music");
        LevelSkin.BucketFxSpec bucketFx = new LevelSkin.BucketFxSpec();
        bucketFx.sfxOpen = "bucket_open";
        bucketFx.musicDelay = 60f;
        // One bucket effect spec, with an open sound and a music delay of 60.
        SetField(skin, "m_BucketFxSpecs", new LevelSkin.BucketFxSpec[] { bucketFx });
        PlaceExit(1, 3, 500);
        HudGuiFtueCollectorBuckets ftue = HudGui.instance.hudGuiFtueCollectorBuckets;
        // A single carrot object gives the tutorial something to show.
        SetField(ftue, "m_Carrots", new GameObject[] { new GameObject("Carrot1") });
        List<int> met = new List<int>();
        Goal.GoalEventHandler<EventArgsInt> onMet = a => met.Add(a.i);
        // A static event, removed in finally.
        GoalCollectPins.CollectPinsGoalMetEvent += onMet;
        try
        {
            Play();
            List<Toy> greenPins = game.GetPinList(Pin.Style.Green);
            Assert.Equal(2, goal.amountRequired);
            Collect((Pin)greenPins[0]);
            // A blue pin collected between the two greens must not count towards the green goal.
            Collect(m_Pins.Find(p => p.style == Pin.Style.Blue));
            Assert.Empty(met);
            Collect((Pin)greenPins[1]);
            // The event fires once, after the second green, carrying the goal style as an int.
            Assert.Equal(new List<int> { (int)GoalCollectPins.GoalPinStyle.Green }, met);

            Assert.True(AudioController.IsPlaying("bucket_open"));
            // When the goal is met the bucket open sound plays while the level music is not
            // playing.
            Assert.False(AudioController.IsPlaying("level_music"));
            Frames(3);
            // Three frames later the bucket tutorial is up and the game is paused until its resume
            // button is used.
            Assert.True(ftue.isShowing);
            Assert.Equal(Game.State.ShowingPause, game.state);
            ftue.gameObject.SendMessage("OnResumeButtonClick", ftue.gameObject);
            Assert.False(ftue.isShowing);
            Assert.Equal(Game.State.ShowingBoard, game.state);
        }
        finally
        {
            GoalCollectPins.CollectPinsGoalMetEvent -= onMet;
        }
    }

    [Fact]
    public void MultiplierTutorialsPauseUntilResumedAndAreSavedOncePerPlayer()
    {
        Prepare();
        Play();
        Progression progression = Main.instance.user.progression;
        HudGuiFtueMultiplierTimedOut timedOut = (HudGuiFtueMultiplierTimedOut)GetField(m_HudGui, "m_HudGuiFtueMultiplierTimedOut");
        HudGuiFtueMultiplierSuspended suspended = (HudGuiFtueMultiplierSuspended)GetField(m_HudGui, "m_HudGuiFtueMultiplierSuspended");
        HudGuiBalls balls = (HudGuiBalls)GetField(m_HudGui, "m_HudGuiBalls");

        // The multiplier times out: the message pauses the game and the HUD steps aside.
        Collect(m_Pins[0]);
        // One pin raises the multiplier, and 185 frames let it time out; the tutorial then pauses
        // the game and hides the balls HUD until resumed.
        Frames(185);
        Assert.Equal("Showing", GetField(timedOut, "m_State").ToString());
        Assert.Equal(Game.State.ShowingPause, game.state);
        Assert.Equal("Hidden", GetField(balls, "m_State").ToString());
        timedOut.gameObject.SendMessage("OnResumeButtonClick", timedOut.gameObject);
        Assert.Equal(Game.State.ShowingBoard, game.state);
        Assert.Equal("ShowingBalls", GetField(balls, "m_State").ToString());
        // Resuming marks the timed-out tutorial as explained in progression.
        Assert.True(progression.hasExplainedMultiplierTimedOut);

        // Next comes the suspended one, when a toy holds the ball.
        Collect(m_Pins[1]);
        ball.capturerToy = m_Pins[3];
        // Capturing the ball with a raised multiplier brings up the suspended tutorial within two
        // frames.
        Frames(2);
        Assert.Equal(Game.State.ShowingPause, game.state);
        suspended.gameObject.SendMessage("OnResumeButtonClick", suspended.gameObject);
        ball.ReleaseCapture();
        Assert.True(progression.hasExplainedMultiplierSuspended);
        // The flag is persisted in PlayerPrefs under the player's baasId plus "_progression", as a
        // JSON key.
        Assert.Contains("\"ftue_mult_suspended\":true", PlayerPrefs.GetString(Main.instance.user.baasId + "_progression"));

        // Saved for the player: neither shows again.
        Frames(185);
        ball.capturerToy = m_Pins[3];
        Collect(m_Pins[2]);
        Frames(2);
        ball.ReleaseCapture();
        Frames(185);
        Assert.Equal(Game.State.ShowingBoard, game.state);
        Assert.Equal(1, game.scoringSystem.multiplier);
    }

    [Fact]
    public void HudFollowsScoreBallsThrusterLevelTimerAndUnlockedPowerups()
    {
        // Level 8 reached: the fire powerup is unlocked.
        Prepare(beforeLevel: () =>
        {
            for (int n = 1; n <= 7; n++)
            {
                // Levels 1 to 7 are recorded as complete before the level is built, which unlocks
                // the fire powerup.
                Main.instance.user.progression.UpdateLevelEntry(n, true, 100, 0.1f, 1, 30f, 0);
            }
        });
        // The level timer anchor is shown only when this flag is set.
        Main.instance.isShowTimer = true;
        HudGuiPowerups powerups = (HudGuiPowerups)GetField(m_HudGui, "m_HudGuiPowerups");
        // Two buttons, of which only the first should be active with one unlocked powerup.
        UniversalGuiPowerupButton[] buttons = { Place<UniversalGuiPowerupButton>(), Place<UniversalGuiPowerupButton>() };
        SetField(powerups, "m_UniversalGuiPowerupButtons", buttons);
        HudGuiThruster thruster = (HudGuiThruster)GetField(m_HudGui, "m_HudGuiThruster");
        List<UISprite> meter = (List<UISprite>)GetField(thruster, "m_MeterSprites");
        for (int i = 0; i < 5; i++)
        {
            // Five meter sprites are added; four of them should be lit below.
            meter.Add(new GameObject("Meter" + i).AddComponent<UISprite>());
        }
        Play();
        // After 90 frames the timer label must read between one and nine seconds.
        Frames(90);

        HudGuiScoring scoring = (HudGuiScoring)GetField(m_HudGui, "m_HudGuiScoring");
        Collect(m_Pins[0]);
        Assert.True(((UIAnchor)GetField(scoring, "m_TopAnchor")).gameObject.activeSelf);
        Assert.Equal("10", scoring.scoreLabel.text);
        // One pin gives a score of 10 and raises the multiplier label to x2.
        Assert.Equal("x2", ((UILabel)GetField(scoring, "m_MultiplierLabel")).text);
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<HudGuiEffectPoints>());

        HudGuiBalls balls = (HudGuiBalls)GetField(m_HudGui, "m_HudGuiBalls");
        // Three starting balls, one in play, shows 2.
        Assert.Equal("2", ((UILabel)GetField(balls, "m_BallsLabel")).text);
        Assert.True(((UIAnchor)GetField(thruster, "m_Anchor")).gameObject.activeSelf);
        // The lit sprites follow the ball's thruster uses, so four of five active.
        Assert.Equal(new[] { true, true, true, true, false }, meter.ConvertAll(m => m.gameObject.activeSelf).ToArray());

        HudGuiLevel level = (HudGuiLevel)GetField(m_HudGui, "m_HudGuiLevel");
        Assert.Equal("Level 1", ((UILabel)GetField(level, "m_NameLabel")).text);
        Assert.Matches("^00:0[1-9]$", ((UILabel)GetField(level, "m_TimerLabel")).text);
        Assert.True(((UIAnchor)GetField(level, "m_TimerAnchor")).gameObject.activeSelf);

        Assert.True(((UIAnchor)GetField(powerups, "m_ButtonsAnchor")).gameObject.activeSelf);
        Assert.Equal(new[] { true, false }, Array.ConvertAll(buttons, b => b.gameObject.activeSelf));
        // The active button shows the fire powerup's icon.
        Assert.Equal("power_fire", ((UISprite)GetField(buttons[0], "m_PowerupIcon")).spriteName);
    }

    [Fact]
    public void ExitRewardsGiveEnergyEarlyOnAndOnlyEnergyInTheMiddleOnceItsTopTierWasReached()
    {
        // Level001 was once left through its top tier.
        Prepare(beforeLevel: () => Main.instance.user.progression.UpdateLevelEntry(1, true, 1000, 0.5f, 2, 60f, 3));
        // The first argument gives the five exits checked below; the returned bucket, tier 1, is
        // worth 100.
        CollectorBucket outer = PlaceExit(5, 1, 100);
        int energy = Quantity("energy");
        Play();

        Assert.Equal(5, game.exitRewards.Count);
        foreach (List<ExitReward> exitRewards in game.exitRewards)
        {
            ExitReward reward = Assert.Single(exitRewards);
            // Each exit holds exactly one reward, an energy of quantity 1, and the outer bucket
            // shows one child in its reward socket.
            Assert.Equal(new object[] { ExitReward.Style.Energy, 1 }, new object[] { reward.style, reward.quantity });
        }
        Assert.Equal(1, outer.rewardSocket.transform.childCount);

        outer.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
        Assert.True(RunUntil(() => Main.instance.user.inventory.isInventoryReady));
        // Entering the outer exit pays that one energy once the inventory is ready.
        Assert.Equal(energy + 1, Quantity("energy"));
    }

    [Fact]
    public void HandsShowForFirstUsesAndHide_ThrusterHandPausesUntilTheSwipe_EmptyThrusterExplainsTheMeterOnce()
    {
        Prepare();
        HudGuiFtueThruster hand = (HudGuiFtueThruster)GetField(m_HudGui, "m_HudGuiFtueThrusterEither");
        SetField(hand, "m_Style", FtueTrigger.Style.ThrusterEither);
        FtueTriggerThruster trigger = Place<FtueTriggerThruster>();
        SetField(trigger, "m_Style", FtueTrigger.Style.ThrusterEither);
        // m_DoesPause makes this trigger stop the game until the player swipes.
        SetField(trigger, "m_DoesPause", true);
        Slingshot sling = Place<Slingshot>();
        SetField(sling, "m_FtueShow", true);
        // The slingshot sits just below the ball and the flinger to the right, with both tutorial
        // hands enabled.
        sling.transform.position = new Vector3(0f, -1f, 0f);
        SpinFlinger flinger = Place<SpinFlinger>();
        SetField(flinger, "m_FtueShow", true);
        flinger.transform.position = new Vector3(4f, 0f, 0f);
        Play();

        // The ball comes in range of a tutorial slingshot: its hand shows until a touch.
        UIWidget slingHand = (UIWidget)GetField(GetField(m_HudGui, "m_HudGuiFtueSlingshot"), "m_Widget");
        Assert.False(slingHand.gameObject.activeSelf);
        GameObject link = ((SlingshotStage[])GetField(sling, "m_Stages"))[0].chainColliders[1].gameObject;
        link.SendMessage("OnTriggerEnter2D", ball.collider2D);
        // The second chain link of the first stage gets both the trigger and an upward-normal
        // collision, as a real bounce would deliver.
        link.SendMessage("OnCollisionEnter2D", new Collision2D(ball.collider2D, new ContactPoint2D(ball.transform.position, new Vector2(0f, 1f))));
        Frames(1);
        Assert.True(slingHand.gameObject.activeSelf);
        Input.SetTouches(new Touch(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), TouchPhase.Began));
        Frames(2);
        // Touches are cleared again after two frames, so the single touch ends and the hand hides.
        Input.SetTouches();
        Frames(1);
        Assert.False(slingHand.gameObject.activeSelf);

        // A pausing thruster trigger: the hand shows and the game waits for the swipe.
        UIWidget widget = (UIWidget)GetField(hand, "m_Widget");

        trigger.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
        Assert.True(widget.gameObject.activeSelf);
        Assert.Equal(Game.State.ShowingPause, game.state);
        // DoThruster succeeds even while paused; the next frame hides the hand and returns to the
        // board.
        Assert.True(ball.DoThruster(new Vector2(1f, 0f)));
        Frames(1);
        Assert.False(widget.gameObject.activeSelf);
        Assert.Equal(Game.State.ShowingBoard, game.state);

        // The last thruster used: the meter message pauses until resumed, and is saved for the player.
        HudGuiFtueThrusterMeter meter = (HudGuiFtueThrusterMeter)GetField(m_HudGui, "m_HudGuiFtueThrusterMeter");
        while (ball.thrusterUses > 0)
        {
            // Uses up every remaining thruster use; the meter tutorial shows when they run out.
            ball.DoThruster(new Vector2(1f, 0f));
        }
        Assert.Equal("Showing", GetField(meter, "m_State").ToString());
        Assert.Equal(Game.State.ShowingPause, game.state);
        // The thruster meter flag is already set while the message is still showing, before
        // resume.
        Assert.True(Main.instance.user.progression.hasExplainedThrusterMeter);
        meter.gameObject.SendMessage("OnResumeButtonClick", meter.gameObject);
        Assert.Equal(Game.State.ShowingBoard, game.state);
        Assert.Contains("\"ftue_thruster\":true", PlayerPrefs.GetString(Main.instance.user.baasId + "_progression"));

        // The ball captured on a tutorial spin flinger: its hand shows until a touch.
        UIWidget flingerHand = (UIWidget)GetField(GetField(m_HudGui, "m_HudGuiFtueSpinFlinger"), "m_Widget");
        Assert.False(flingerHand.gameObject.activeSelf);
        // The ball is moved under the flinger so the collision on its core captures it.
        ball.transform.position = new Vector3(4f, -3f, 0f);
        flinger.GetComponentInChildren<SpinFlingerCore>().gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(ball.collider2D));
        Assert.True(flingerHand.gameObject.activeSelf);
        Input.SetTouches(new Touch(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), TouchPhase.Began));
        Frames(2);
        Input.SetTouches();
        // No extra frame follows the cleared touches, so the hand hides within the two touch
        // frames.
        Assert.False(flingerHand.gameObject.activeSelf);
    }

    static int Quantity(string itemId)
    {
        int quantity;
        // The boolean result is ignored, so the method returns whatever
        // TryGetInventoryItemQuantity assigned to the out value.
        Main.instance.user.inventory.TryGetInventoryItemQuantity(itemId, out quantity);
        return quantity;
    }

    static Dictionary<string, object> ServerLevel(string baasId, string nodeName)
    {
        // Reads the user's progression from the server store's data for that baasId.
        Dictionary<string, object> progression = (Dictionary<string, object>)Parse.ParseServerStandIn.GetUserData(baasId)["progression"];
        object journey, entry;
        // Returns null while either the journey map or the node's entry is missing, which is what
        // the RunUntil polls in the facts wait on.
        if (!progression.TryGetValue("journey_l_and_g", out journey)) return null;
        return ((Dictionary<string, object>)journey).TryGetValue(nodeName, out entry) ? (Dictionary<string, object>)entry : null;
    }
}
