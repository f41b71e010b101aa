// Jobs of issue 13: the post-game ad, background and foreground, the server's level specs, the
// review prompt, NGUI's inventory example scripts and the small scripts.
using System;
using System.Collections.Generic;
using System.Reflection;
using Evsaria;
using Lanviria;
using UnityEngine;
using Xunit;

/// <summary>
/// The tests drive scenes and single scripts through the World base. Dispose resets the shared
/// static state they change.
/// </summary>
public class MiscTests : World
{
    public override void Dispose()
    {
        // The login, the recorded review prompts and the hovered UI object are static, so they are
        // cleared before the next test.
        FB.Logout();
        EtceteraStandIn.reviewPrompts.Clear();
        UICamera.hoveredObject = null;
        base.Dispose();
    }

    [Fact]
    public void ReturnFromBackgroundRefetchesCommunityAndLevelSpecsOnceTheirRatesPass()
    {
        Main main = LoadFirstScene();
        FrontEndGuiPlay play = Place<FrontEndGuiPlay>();
        Frames(1);
        // The Facebook button is clicked; the test then waits until community data and the level
        // spec overrides are both ready.
        play.OnFacebookButtonClick(null);
        CommunityBaasShim community = main.user.communityBaasShim;
        GlobalConfig config = GlobalConfig.instance;
        Assert.True(RunUntil(() => community.isReady && config.areLevelSpecOverridesReady));
        DateTime communityAt = community.lastRefreshDateTime;
        DateTime specsAt = config.lastLevelSpecOverridesRefreshDateTime;

        int entered = 0;
        int returned = 0;
        Main.MainEventHandler<EventArgs> onEnter = args => entered++;
        Main.MainEventHandler<EventArgs> onReturn = args => returned++;
        Main.AppEnterBackgroundEvent += onEnter;
        Main.AppReturnFromBackgroundEvent += onReturn;
        try
        {
            main.gameObject.SendMessage("OnApplicationPause", true);
            main.gameObject.SendMessage("OnApplicationPause", false);
            Assert.Equal(1, entered);
            Assert.Equal(1, returned);
            // A quick pause and resume within the refresh rates must trigger no fetch: RunUntil
            // gives up after 0.5 s and returns false.
            Assert.False(RunUntil(() => community.lastRefreshDateTime != communityAt || config.lastLevelSpecOverridesRefreshDateTime != specsAt, 0.5));

            // Two hours later: past comm_refresh_rate (5 min) and lvl_spec_refresh_rate (1 h).
            SetField(community, "m_LastRefreshDateTime", communityAt.AddHours(-2));
            SetField(config, "m_LastLevelSpecOverridesRefreshDateTime", specsAt.AddHours(-2));
            // Offline, both fetches fail with the net error; its retry, with the network back, loads them.
            Parse.ParseServerStandIn.offline = true;
            main.gameObject.SendMessage("OnApplicationFocus", false);
            main.gameObject.SendMessage("OnApplicationFocus", true);
            // Losing focus raises the background event too, so entered reaches 2.
            Assert.Equal(2, entered);
            // Each of the two failed fetches adds one entry to the net error list.
            Assert.True(RunUntil(() => ((System.Collections.ICollection)GetField(NetErrorSystem.instance, "m_Errors")).Count == 2));
            RetryWhenTheNetworkIsBack();
            Assert.True(RunUntil(() => community.lastRefreshDateTime > communityAt && config.lastLevelSpecOverridesRefreshDateTime > specsAt));
        }
        finally
        {
            Main.AppEnterBackgroundEvent -= onEnter;
            Main.AppReturnFromBackgroundEvent -= onReturn;
        }
    }

    [Fact]
    public void LevelSpecsFromTheServerSetTheStarThresholds()
    {
        // A server row for Level003 sets only psp_1_star; every other percentage stays at -1.
        Parse.ParseServerStandIn.SetRow("level_specs", "scene_name", new Dictionary<string, object> { { "scene_name", "Level003" }, { "psp_1_star", 0.4 } });
        Main main = LoadFirstScene();
        Assert.True(RunUntil(() => GlobalConfig.instance.areLevelSpecOverridesReady));

        LevelSpecOverride spec;
        Assert.True(GlobalConfig.instance.TryGetLevelSpecOverride("Level003", out spec));
        Assert.Equal(0.4f, spec.pinScorePercent1Star);
        Assert.Equal(-1f, spec.pinScorePercent3Star);

        // The level scene's camera; the level's start makes the thresholds for the loaded scene.
        new GameObject("Camera").AddComponent<Camera>().gameObject.tag = "MainCamera";
        // Level001 has no override row, so the thresholds below are the defaults 0.3, 0.55 and
        // 0.8.
        main.loadedSceneName = "Level001";
        ScoringSpec scoring = new ScoringSpec();
        scoring.AutoGenerateStarThresholds();
        Assert.Equal(new[] { 0.3f, 0.55f, 0.8f }, scoring.starScoringThresholdPercentages);
    }

    [Fact]
    public void AskForReviewPassesTheServersLaunchCountHoursAndStoreId()
    {
        LoadFirstScene();
        Platform.instance.AskForReview();

        EtceteraStandIn.ReviewPrompt prompt = Assert.Single(EtceteraStandIn.reviewPrompts);
        // The values checked come from the server's config: 5 launches, 48 hours and the store id
        // string.
        Assert.Equal(5, prompt.launchesUntilPrompt);
        Assert.Equal(48f, prompt.hoursUntilFirstPrompt);
        Assert.Equal("100000001", prompt.appId);
    }

    [Fact]
    public void InventoryExampleEquipsShowsSwapsAndAttachesItems()
    {
        GameObject hero = new GameObject("Hero");
        GameObject swordArt = new GameObject("SwordArt");
        // The item database holds one item: id 1, the sword for the weapon slot, with swordArt as
        // its attachment.
        hero.AddComponent<InvDatabase>().items.Add(new InvBaseItem { id16 = 1, name = "Sword", slot = InvBaseItem.Slot.Weapon, iconName = "sword", attachment = swordArt });
        InvAttachmentPoint hand = Place<InvAttachmentPoint>();
        hand.slot = InvBaseItem.Slot.Weapon;
        hand.transform.parent = hero.transform;
        // EquipItems equips item id 1 within the next two frames and then removes itself.
        hero.AddComponent<EquipItems>().itemIDs = new[] { 1 };
        Frames(2);

        InvEquipment equipment = hero.GetComponent<InvEquipment>();
        Assert.Null(hero.GetComponent<EquipItems>());
        Assert.Equal("Sword", equipment.GetItem(InvBaseItem.Slot.Weapon).baseItem.name);
        // The equipped item's attachment is cloned under the weapon attachment point.
        Assert.Equal("SwordArt(Clone)", hand.transform.GetChild(0).name);

        UIEquipmentSlot weaponSlot = Place<UIEquipmentSlot>();
        weaponSlot.equipment = equipment;
        weaponSlot.slot = InvBaseItem.Slot.Weapon;
        UIStorageSlot bagSlot = Place<UIStorageSlot>();
        bagSlot.storage = bagSlot.gameObject.AddComponent<UIItemStorage>();
        Frames(1);
        // The label text ends in " Sword", so only that ending is checked.
        Assert.EndsWith(" Sword", weaponSlot.label.text);
        Assert.Equal("sword", weaponSlot.icon.spriteName);

        // Click the weapon slot to pick the sword up, then the bag's slot to put it down.
        weaponSlot.gameObject.SendMessage("OnClick", null);
        // Clicking the weapon slot picks the sword up, and clicking the bag slot puts it down. The
        // equipment and the hand are then both empty.
        bagSlot.gameObject.SendMessage("OnClick", null);
        Frames(1);
        Assert.Null(equipment.GetItem(InvBaseItem.Slot.Weapon));
        Assert.Equal("", weaponSlot.label.text);
        Assert.EndsWith(" Sword", bagSlot.label.text);
        Assert.Equal(0, hand.transform.childCount);

        // With the sword as the only item in the database, a random equip has to pick it.
        hero.AddComponent<EquipRandomItem>().equipment = equipment;
        hero.SendMessage("OnClick", null);
        Assert.Equal("Sword", equipment.GetItem(InvBaseItem.Slot.Weapon).baseItem.name);
        Assert.Equal(1, hand.transform.childCount);
    }

    static void Feed(float x, float y, TouchPhase phase)
    {
        // Unlike the level tests, these touches are in raw screen pixels, one frame each.
        Input.SetTouches(new Touch(new Vector2(x, y), phase));
        Frames(1);
    }

    [Fact]
    public void InputControllerReadsTapsAndSwipesButNotTouchesOnUiOrWhenDisabled()
    {
        InputController input = InputController.instance;
        Feed(100, 100, TouchPhase.Began);
        // A 5 px move between down and up still counts as a tap. A second tap right after it reads
        // as a double tap.
        Feed(105, 100, TouchPhase.Ended);
        Assert.True(input.isSingleTap);
        Feed(100, 100, TouchPhase.Began);
        Feed(100, 105, TouchPhase.Ended);
        Assert.True(input.isDoubleTap);

        Feed(100, 100, TouchPhase.Began);
        Feed(100, 300, TouchPhase.Ended);
        Assert.True(input.isSwipe);
        // The swipe vector is up minus down: (100, 300) − (100, 100) = (0, 200, 0).
        Assert.Equal(new Vector3(0, 200, 0), input.GetVectorFromTouchDownToTouchUp());
        // Turned to landscape, the thresholds follow the wider screen: 80 px is no swipe there.
        Screen.SetResolution(1136, 640, true);
        try
        {
            Feed(100, 100, TouchPhase.Began);
            Feed(100, 180, TouchPhase.Ended);
            Assert.False(input.isSwipe);
        }
        finally
        {
            // The portrait resolution is restored in the finally block so later tests see the
            // usual 640×1136 screen.
            Screen.SetResolution(640, 1136, true);
        }

        // A touch that begins over a UI layer is the UI's, even when it ends over the game.
        GameObject button = new GameObject("Button");
        button.layer = LayerMask.NameToLayer("UI");
        UICamera.hoveredObject = button;
        Feed(100, 100, TouchPhase.Began);
        // A touch that begins over a UI-layer object is not taken as a touch down. Its later end
        // is ignored as well.
        Assert.False(input.isTouchDown);
        UICamera.hoveredObject = null;
        Feed(100, 300, TouchPhase.Ended);
        Assert.False(input.isTouchUp);
        Assert.False(input.isSwipe);

        // A disabled controller ignores even a plain touch.
        input.isEnabled = false;
        Feed(100, 100, TouchPhase.Began);
        Assert.False(input.isTouchDown);
    }

    [Fact]
    public void FpsDisplayShowsTheMeanFrameRateEachInterval()
    {
        FpsDisplay fps = FpsDisplay.instance;
        fps.enabled = true;
        Frames(40);
        // After 40 frames the displayed mean is 60.00, the frame rate the tests run at.
        Assert.Equal("FPS 60.00", GetField(fps, "m_StringBuilder").ToString());
    }

    [Fact]
    public void PointsDisplayShowsItsTextOnTheFrontPlaneThenGoes()
    {
        PointsDisplay.MakePointsDisplay(new Vector3(1, 2, 0), "+100");
        PointsDisplay shown = (PointsDisplay)UnityEngine.Object.FindObjectOfType(typeof(PointsDisplay));
        Assert.Equal("+100", shown.Text);
        // The text is moved to z -8, in front of everything else; x and y are kept.
        Assert.Equal(new Vector3(1, 2, -8), shown.transform.position);
        Frames(65);
        // Unity's overloaded == returns true for a destroyed object, so this checks that the
        // display has gone.
        Assert.True(shown == null);
    }

    [Fact]
    public void PlayCollisionSoundPlaysOnCollisionEnterOnly()
    {
        GameObject crate = new GameObject("Crate");
        AudioSource source = crate.AddComponent<AudioSource>();
        crate.AddComponent<PlayCollisionSound>();
        crate.SendMessage("OnCollisionEnter", new Collision());
        crate.SendMessage("OnCollisionStay", new Collision());
        crate.SendMessage("OnCollisionExit", new Collision());
        // Only the collision enter message plays a one-shot; stay and exit play nothing.
        Assert.Equal(1, source.oneShotsPlayed);
    }

    [Fact]
    public void DelayedSelfDestructsRemoveTheirObjectsAfterTheDelay()
    {
        DelayedSelfDestruct auto = Place<DelayedSelfDestruct>();
        auto.triggerAutomatically = true;
        DelayedPoolableObjectSelfDestruct pooled = Place<DelayedPoolableObjectSelfDestruct>();
        Frames(1);
        // The pooled object is given a 0.5 s delay and is gone after 40 frames. The automatic one
        // is still there then and gone 30 frames later.
        pooled.Trigger(0.5f);
        Frames(40);
        Assert.True(pooled == null);
        Assert.False(auto == null);
        Frames(30);
        Assert.True(auto == null);
    }

    [Fact]
    public void FlyingIconFliesToItsTargetAndReportsTheFlight()
    {
        int completed = 0;
        GenericGuiFlyingIcon.GenericGuiFlyingIconEventHandler<EventArgs> onComplete = args => completed++;
        GenericGuiFlyingIcon.FlightCompleteEvent += onComplete;
        try
        {
            GameObject coins = new GameObject("Coins");
            coins.transform.position = new Vector3(5, 3, 0);
            GameObject hud = new GameObject("Hud");
            hud.transform.position = new Vector3(-2, 1, 0);
            GenericGuiFlyingIcon icon = GenericGuiFlyingIcon.Create(Resources.Load("GenericGuiFlyingIcon") as GameObject, hud.transform);
            UISprite sprite = (UISprite)GetField(icon, "m_IconSprite");
            // The icon sprite stays hidden until the icon is triggered.
            Assert.False(sprite.gameObject.activeSelf);

            icon.Trigger(Vector3.zero, coins, 1f);
            Assert.True(sprite.gameObject.activeSelf);
            Frames(70);
            Assert.Equal(1, completed);
            // After the flight, the icon sprite matches the target's world position and its lossy
            // scale.
            Assert.True(Vector3.Distance(coins.transform.position, sprite.transform.position) < 0.01f);
            Assert.True(Vector3.Distance(coins.transform.lossyScale, sprite.transform.lossyScale) < 0.01f);
        }
        finally
        {
            GenericGuiFlyingIcon.FlightCompleteEvent -= onComplete;
        }
    }

    [Fact]
    public void LoadingBlockerShowsUntilEveryCountIsReleased()
    {
        LoadingBlockerSystem blocker = LoadingBlockerSystem.instance;
        blocker.IncrementRefCount("Syncing...");
        blocker.IncrementRefCount("Syncing...");
        GenericGuiLoadingMessage message = (GenericGuiLoadingMessage)UnityEngine.Object.FindObjectOfType(typeof(GenericGuiLoadingMessage));
        // Both increments use the same message, and the label shows it.
        Assert.Equal("Syncing...", ((UILabel)GetField(message, "m_MessageLabel")).text);

        blocker.DecrementRefCount();
        Frames(1);
        // One release leaves a count of 1, so the message stays; it goes only when the count
        // reaches 0.
        Assert.False(message == null);
        blocker.DecrementRefCount();
        Frames(1);
        Assert.True(message == null);
    }

    // An effect under parent playing one particle system for the given seconds; a hidden one is
    // shown only while it plays.
    static ParticleSystem AddEffect(GameObject parent, string tag, float seconds, bool hidden)
    {
        PresentationEffect effect = Place<PresentationEffect>();
        effect.transform.parent = parent.transform;
        ParticleSystem particles = new GameObject("Particles").AddComponent<ParticleSystem>();
        particles.transform.parent = effect.transform;
        // ParticleTimePair is a private nested type, so it is built by reflection. The array is
        // created with that element type so it matches m_Particles.
        Type pairType = typeof(PresentationEffect).GetNestedType("ParticleTimePair", BindingFlags.NonPublic);
        object pair = Activator.CreateInstance(pairType);
        pairType.GetField("particleSystem").SetValue(pair, particles);
        pairType.GetField("duration").SetValue(pair, seconds);
        // A hidden effect sets both disable flags: its object is off before the trigger and turned
        // off again after it finishes.
        pairType.GetField("disableGobBeforeTrigger").SetValue(pair, hidden);
        pairType.GetField("disableGobAfterFinish").SetValue(pair, hidden);
        Array pairs = Array.CreateInstance(pairType, 1);
        pairs.SetValue(pair, 0);
        SetField(effect, "m_Particles", pairs);
        SetField(effect, "m_EffectTag", tag);
        return particles;
    }

    [Fact]
    public void PresentationEffectsInitTriggerAndHaltByTag()
    {
        GameObject popup = new GameObject("Popup");
        ParticleSystem sparks = AddEffect(popup, "Intro", 1f, false);
        ParticleSystem glow = AddEffect(popup, "Intro", 2f, true);
        ParticleSystem outro = AddEffect(popup, "Outro", 3f, false);

        PresentationEffect.InitAll(popup, "Intro");
        // InitAll hides only the hidden effect's object.
        Assert.False(glow.gameObject.activeSelf);

        // The tag "intro" in lower case still starts the "Intro" effects. TriggerAll returns the
        // longest duration, 2 s.
        Assert.Equal(2f, PresentationEffect.TriggerAll(popup, "intro"));
        Assert.True(sparks.isPlaying && glow.isPlaying && glow.gameObject.activeSelf);
        Assert.False(outro.isPlaying);
        Frames(70);
        // After 70 frames the 1 s sparks have stopped while the 2 s glow still plays.
        Assert.False(sparks.isPlaying);
        Assert.True(glow.isPlaying);

        PresentationEffect.HaltAll(popup);
        Assert.False(glow.isPlaying);
        // HaltAll stops the glow and hides its object again.
        Assert.False(glow.gameObject.activeSelf);

        // After a 1 s delay the outro plays its full 3 s.
        Assert.Equal(4f, PresentationEffect.TriggerAll(popup, "Outro", 1f));
        Frames(200);
        Assert.True(outro.isPlaying);
        Frames(70);
        Assert.False(outro.isPlaying);
    }
}

// Issue 13 job 1 on a real level: each game is played and left from the pause menu.
public class PostGameAdTests : LevelWorld
{
    public override void Dispose()
    {
        // The Vungle settings are static, so they are put back for the next test.
        VungleStandIn.adAvailable = true;
        VungleStandIn.advertsShown = 0;
        VungleStandIn.soundEnabled = true;
        base.Dispose();
    }

    /// <summary>Plays Level001 (the player past level 7) and leaves it from the pause menu: Game raises
    /// GameFinishedEvent and Main enters PostGameAd.</summary>
    void PlayAndQuit()
    {
        // Logged out, with a level 7 entry added before the level starts.
        StartLevel(login: false, beforeLevel: () => Main.instance.user.progression.AddLevelEntry(7));
        // The pause menu is a private field of the HUD, read by reflection. It is opened and then
        // its journey button is pressed.
        HudGuiPause pause = (HudGuiPause)GetField(m_HudGui, "m_HudGuiPause");
        pause.OnPauseButtonClick(null);
        pause.OnJourneyButtonClick(null);
    }

    [Fact]
    public void PostGameAdShowsEveryThirdGamePastMinLevelThenGoesToJourney()
    {
        LoadFirstScene();
        Main main = Main.instance;
        // Music and sound effects are turned off first; the ad's sound is checked after the ad is
        // shown.
        Settings.instance.SetIsMusicEnabled(false, false);
        Settings.instance.SetIsSfxEnabled(false, false);

        // Server: ad_post_game_freq 3. The first two games show no ad and go to the journey.
        PlayAndQuit();
        Assert.Equal(Main.State.Journey, main.state);
        PlayAndQuit();
        Assert.Equal(Main.State.Journey, main.state);
        Assert.Equal(0, VungleStandIn.advertsShown);

        PlayAndQuit();
        // The third game is due an ad. Main goes to PostGameAd, one advert is shown and its sound
        // is off.
        Assert.Equal(Main.State.PostGameAd, main.state);
        Assert.Equal(1, VungleStandIn.advertsShown);
        Assert.False(VungleStandIn.soundEnabled);
        Frames(2);
        // Two frames after the advert, Main is back on the journey.
        Assert.Equal(Main.State.Journey, main.state);

        // Due, but Vungle has no advert: NoAdShownEvent takes Main to the journey.
        VungleStandIn.adAvailable = false;
        // The sixth game is due an ad, but none is available, so the shown count stays at 1.
        PlayAndQuit();
        PlayAndQuit();
        PlayAndQuit();
        Assert.Equal(Main.State.Journey, main.state);
        Assert.Equal(1, VungleStandIn.advertsShown);
    }
}
