// Jobs of issue 6: the front end, accounts and settings.
using System;
using System.Collections.Generic;
using Evsaria;
using Lanviria;
using UnityEngine;
using Xunit;

public class FrontEndTests : World
{
    public FrontEndTests()
    {
        ResetStandIns();
    }

    public override void Dispose()
    {
        Settle();
        ResetStandIns();
        base.Dispose();
    }

    [Fact]
    public void PlayAsGuestLogsInAndGoesToJourneyThenReusesTheSession()
    {
        UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Main"));
        Frames(2);
        Assert.Equal("FrontEnd", Application.loadedLevelName);
        Main main = Main.instance;
        FrontEndGuiPlay play = Place<FrontEndGuiPlay>();
        // m_State is private, so it is read by reflection and compared as text; renaming the field
        // or its enum member only shows up when the test runs.
        Assert.True(RunUntil(() => Platform.instance.isReady && GetField(play, "m_State").ToString() == "ShowingPrompt"));
        bool loggedIn = false;
        // LoggedInEvent is static, so the handler is removed in finally to keep it from firing in
        // later tests.
        User.UserEventHandler<EventArgsUser> onLoggedIn = args => loggedIn = true;
        User.LoggedInEvent += onLoggedIn;
        try
        {
            play.OnPlayButtonClick(null);
            Assert.True(RunUntil(() => main.state == Main.State.Journey));
            Assert.True(loggedIn);
            Assert.True(main.user.isFullyLoggedIn);
            Assert.True(main.user.progression.isServerReady);
            Assert.True(main.user.inventory.isInventoryReady);
            // The loading screen is already on when the state turns to Journey, before the Journey
            // level has loaded.
            Assert.True(main.IsLoadingScreenOn);
            Assert.True(RunUntil(() => Application.loadedLevelName == "Journey"));
        }
        finally
        {
            User.LoggedInEvent -= onLoggedIn;
        }
        string baasId = main.user.baasId;
        Parse.ParseServerStandIn.SetUserData(baasId, "progression", new Dictionary<string, object> { { "lifetime_pins", 7L } });

        EngineHost.Reset();
        main = LoadFirstScene();
        play = Place<FrontEndGuiPlay>();
        Frames(1);
        play.OnPlayButtonClick(null);
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        Assert.Equal(baasId, main.user.baasId);
        Assert.Equal(7u, main.user.progression.lifetimeNumPinsCollected);
    }

    [Fact]
    public void FacebookLogInLinksTheUserAndACancelReturnsToThePrompt()
    {
        Main main = LoadFirstScene();
        FrontEndGuiPlay play = Place<FrontEndGuiPlay>();
        Frames(1);

        FacebookStandIn.cancelLogin = true;
        play.OnFacebookButtonClick(null);
        Assert.True(RunUntil(() => Find<GenericGuiErrorMessage>() != null));
        Assert.Equal("Facebook LogIn cancelled", ((UILabel)GetField(Find<GenericGuiErrorMessage>(), "m_MessageLabel")).text);
        Assert.Equal("ShowingPrompt", GetField(play, "m_State").ToString());
        Assert.False(main.user.hasBaasSessionToken);

        // The same button again, now with the login allowed, must link the new user to Facebook.
        FacebookStandIn.cancelLogin = false;
        play.OnFacebookButtonClick(null);
        Assert.True(RunUntil(() => main.state == Main.State.Journey));
        Assert.True(main.user.isFullyLoggedIn);
        Assert.True(main.user.isBaasLinkedWithFacebook);
        Assert.Equal(main.user.baasId, Parse.ParseServerStandIn.FindUserIdByFacebookId(FacebookStandIn.userId));
        Assert.True(main.user.progression.hasEverConnectedToFacebook);
    }

    [Fact]
    public void LoginAndSignUpPanelsRejectMalformedFieldsAndGoBack()
    {
        LoadFirstScene();
        FrontEndGui frontEnd = Place<FrontEndGui>();
        // The three panels are private fields of FrontEndGui, read by reflection; each panel's
        // centre anchor object shows whether that panel is visible.
        FrontEndGuiPlay play = (FrontEndGuiPlay)GetField(frontEnd, "m_FrontEndGuiPlay");
        FrontEndGuiLogin login = (FrontEndGuiLogin)GetField(frontEnd, "m_FrontEndGuiLogin");
        FrontEndGuiSignUp signUp = (FrontEndGuiSignUp)GetField(frontEnd, "m_FrontEndGuiSignUp");
        Frames(1);
        GameObject playAnchor = ((UIAnchor)GetField(play, "m_CenterAnchor")).gameObject;
        GameObject loginAnchor = ((UIAnchor)GetField(login, "m_CenterAnchor")).gameObject;
        GameObject signUpAnchor = ((UIAnchor)GetField(signUp, "m_CenterAnchor")).gameObject;
        Assert.False(loginAnchor.activeSelf);
        Assert.False(signUpAnchor.activeSelf);

        play.OnLoginButtonClick(null);
        Assert.True(loginAnchor.activeSelf);
        Assert.False(playAnchor.activeSelf);
        ((UIInput)GetField(login, "m_EmailInput")).value = "no-at-sign";
        // An email with no @ is refused on password submit; this error is read with no frame run,
        // while the sign-up errors below wait one frame.
        login.OnPasswordSubmit();
        Assert.Equal("Please enter a valid email address", CloseErrorMessage());
        login.OnBackButtonClick(null);
        Assert.False(loginAnchor.activeSelf);
        Assert.True(playAnchor.activeSelf);

        play.OnSignUpButtonClick(null);
        Assert.True(signUpAnchor.activeSelf);
        ((UIInput)GetField(signUp, "m_EmailInput")).value = "a@b.com";
        ((UIInput)GetField(signUp, "m_UsernameInput")).value = "bad name!";
        // The email is valid but the username holds a space and a !, so the username rule is the
        // one that fails.
        signUp.OnPasswordSubmit();
        Frames(1);
        Assert.StartsWith("Username", CloseErrorMessage());
        ((UIInput)GetField(signUp, "m_UsernameInput")).value = "good_name";
        ((UIInput)GetField(signUp, "m_PasswordInput")).value = "x";
        // The email stays valid and the username is fixed, so only the one-letter password is left
        // to fail.
        signUp.OnPasswordSubmit();
        Frames(1);
        // StartsWith keeps the check from depending on the rest of the message, such as the
        // minimum length.
        Assert.StartsWith("Password must be at least", CloseErrorMessage());
        signUp.OnBackButtonClick(null);
        Assert.False(signUpAnchor.activeSelf);
        Assert.True(playAnchor.activeSelf);
    }

    [Fact]
    public void FacebookPopupLinksUnlinksAndCancels()
    {
        Main main = LoadFirstScene();
        main.user.LogIn();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        Profile own = null;
        // Keeps only the refreshed profile whose baasId is this user's, ignoring other profiles
        // the cache refreshes.
        ProfileCache.ProfileCacheEventHandler<EventArgsProfile> onProfile = args =>
        {
            if (args.profile.baasId == main.user.baasId) own = args.profile;
        };
        ProfileCache.RefreshedProfileEvent += onProfile;
        try
        {
            // A first link is rewarded: the reward label shows the 100 coins that BootTests reads
            // as the link reward.
            UniversalGuiPopupFacebookPrompt popup = UniversalGuiPopupFacebookPrompt.Create(null);
            popup.Trigger();
            Assert.True(((GameObject)GetField(popup, "m_ConnectGob")).activeSelf);
            Assert.True(((UILabel)GetField(popup, "m_FacebookRewardLabel")).gameObject.activeSelf);
            Assert.Equal("100", ((UILabel)GetField(popup, "m_FacebookRewardQuantityLabel")).text);
            popup.OnConnectButtonClick(null);
            // The variable still holds the popup, so this can only turn true through
            // UnityEngine.Object's == treating a destroyed popup as null.
            Assert.True(RunUntil(() => main.user.isBaasLinkedWithFacebook && popup == null));
            Assert.True(main.user.progression.hasEverConnectedToFacebook);
            // The server holds 600 coins after the 100-coin link reward, and the relink at the end
            // must leave the same 600.
            Assert.Equal(600L, ServerCoins(main));
            Assert.True(RunUntil(() => main.user.communityBaasShim.isReady));
            // After linking, the community shim and this user's profile refresh must bring a
            // picture and a friendly name.
            Assert.True(RunUntil(() => own != null && own.picture != null && own.friendlyName != null));

            popup = UniversalGuiPopupFacebookPrompt.Create(null);
            popup.Trigger();
            // Once the user is linked, the popup offers to unlink instead of to connect.
            Assert.True(((GameObject)GetField(popup, "m_DeauthorizeGob")).activeSelf);
            popup.OnDeauthorizeButtonClick(null);
            Assert.True(RunUntil(() => !main.user.isBaasLinkedWithFacebook && popup == null));
            Assert.Null(Parse.ParseServerStandIn.FindUserIdByFacebookId(FacebookStandIn.userId));

            popup = UniversalGuiPopupFacebookPrompt.Create(null);
            popup.Trigger();
            Assert.True(((GameObject)GetField(popup, "m_ConnectGob")).activeSelf);
            // The popup is back to connect, but the test expects the reward label hidden for a
            // user who has connected before.
            Assert.False(((UILabel)GetField(popup, "m_FacebookRewardLabel")).gameObject.activeSelf);
            popup.OnCancelButtonClick(null);
            Frames(1);
            Assert.True(popup == null);

            // A relink is not rewarded again.
            main.user.LinkWithFacebook();
            Assert.True(RunUntil(() => main.user.isBaasLinkedWithFacebook));
            Assert.Equal(600L, ServerCoins(main));
        }
        finally
        {
            ProfileCache.RefreshedProfileEvent -= onProfile;
        }
    }

    [Fact]
    public void ALinkedPlayerIsStillLinkedAfterARestartAndHasTheLinkReward()
    {
        Main main = LoadFirstScene();
        main.user.LogIn();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        main.user.LinkWithFacebook();
        Assert.True(RunUntil(() => main.user.isBaasLinkedWithFacebook));
        // Lets the link's replies finish in this world before the restart.
        Settle();

        // A new start: the game's and Facebook's memory are gone, a new login would be refused.
        EngineHost.Reset();
        // FB keeps its login in a private static field, which is cleared here by reflection so
        // that FB forgets the session.
        typeof(FB).GetField("s_IsLoggedIn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        FacebookStandIn.cancelLogin = true;
        main = LoadFirstScene();
        FrontEndGuiPlay play = Place<FrontEndGuiPlay>();
        Frames(1);
        play.OnPlayButtonClick(null);
        // Play logs in with the stored session, even though a Facebook login would be refused.
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        int coins;
        Assert.True(main.user.inventory.TryGetInventoryItemQuantity("coin", out coins));
        // The 600 coins, link reward included, come back from the server after the restart.
        Assert.Equal(600, coins);
        main.user.FbLogIn();
        Assert.True(RunUntil(() => !main.user.isBusyLoggingIntoFb));
        Assert.True(FB.IsLoggedIn);
        Assert.Equal(FacebookStandIn.userId, FB.UserId);
        UniversalGuiPopupFacebookPrompt popup = UniversalGuiPopupFacebookPrompt.Create(null);
        popup.Trigger();
        Assert.True(((GameObject)GetField(popup, "m_DeauthorizeGob")).activeSelf);
    }

    [Fact]
    public void SettingsMenuPersistsAudioTogglesOpensPagesAndMailsSupport()
    {
        Main main = LoadFirstScene();
        main.user.LogIn();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        UniversalGuiSettings settings = (UniversalGuiSettings)GetField(Place<FrontEndGui>(), "m_UniversalGuiSettings");
        Frames(1);
        Assert.True(((UIAnchor)GetField(settings, "m_ButtonAnchor")).gameObject.activeSelf);

        // The id shown is the user's baasId as UTF-8 bytes in lower-case hex: an id of "ab" gives
        // "6162".
        string hexId = Convert.ToHexString(System.Text.Encoding.UTF8.GetBytes(main.user.baasId)).ToLowerInvariant();
        settings.OnSettingsButtonClick(null);
        Assert.True(((UIAnchor)GetField(settings, "m_MenuAnchor")).gameObject.activeSelf);
        Assert.Equal("User Id: " + hexId, ((UILabel)GetField(settings, "m_UserIdLabel")).text);
        Assert.Equal("version " + CurrentBundleVersion.version, ((UILabel)GetField(settings, "m_VersionLabel")).text);
        // With both toggles off, the test expects Music's volume to become 0.00001 and SFX's
        // exactly 0.
        settings.OnMusicButtonClick(null);
        settings.OnSfxButtonClick(null);
        Assert.Equal(0.00001f, CategoryVolume("Music"));
        Assert.Equal(0f, CategoryVolume("SFX"));

        settings.OnTosButtonClick(null);
        settings.OnPrivacyPolicyButtonClick(null);
        settings.OnHowToPlayButtonClick(null);
        // Assert.Equal on the arrays checks the pages in click order.
        Assert.Equal(new[] { "http://prilabex.com/terms-service", "http://prilabex.com/privacy-policy", "http://prilabex.com/game/howtoplay.html" }, EtceteraStandIn.webPages);
        settings.OnEmailSupportButtonClick(null);
        // Assert.Single fails unless exactly one mail was sent, and returns that mail.
        EtceteraStandIn.Mail mail = Assert.Single(EtceteraStandIn.mails);
        Assert.Equal("User " + hexId + " needs help", mail.subject);
        Assert.Contains("version " + CurrentBundleVersion.version, mail.body);

        EngineHost.Reset();
        // A settings menu already in the scene hears the settings load while Main creates them.
        Place<UniversalGuiSettings>();
        LoadFirstScene();
        // Only one Settings object may exist after boot, even though a settings menu was placed
        // before Main loaded.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Lanviria.Settings>());
        settings = (UniversalGuiSettings)GetField(Place<FrontEndGui>(), "m_UniversalGuiSettings");
        Frames(1);
        settings.OnSettingsButtonClick(null);
        // After the restart, both toggles and both volumes must come back off from the saved
        // settings.
        Assert.False(((UIToggle)GetField(settings, "m_MusicToggle")).value);
        Assert.False(((UIToggle)GetField(settings, "m_SfxToggle")).value);
        Assert.Equal(0.00001f, CategoryVolume("Music"));
        Assert.Equal(0f, CategoryVolume("SFX"));
    }

    [Fact]
    public void DeleteAllLogsOutWipesPrefsAndTheNextStartIsANewUser()
    {
        Main main = LoadFirstScene();
        FrontEndGuiPlay play = Place<FrontEndGuiPlay>();
        Frames(1);
        // The constructor cleared cancelLogin, so the Facebook button logs in and links.
        play.OnFacebookButtonClick(null);
        Assert.True(RunUntil(() => main.state == Main.State.Journey && Application.loadedLevelName == "Journey"));
        string baasId = main.user.baasId;
        Settle();

        // DeleteAll sets the FrontEnd state at once, while the FrontEnd level only loads over
        // later frames.
        main.DeleteAll();
        Assert.Equal(Main.State.FrontEnd, main.state);
        Assert.True(RunUntil(() => Application.loadedLevelName == "FrontEnd"));
        Assert.False(FB.IsLoggedIn);
        Assert.Null(Parse.ParseUser.CurrentUser);
        // The saved settings must read as an empty string after DeleteAll.
        Assert.Equal("", PlayerPrefs.GetString("settings"));

        EngineHost.Reset();
        main = LoadFirstScene();
        // After the wipe, a new start has no session token, and the Play button makes a different,
        // unlinked user.
        Assert.False(main.user.hasBaasSessionToken);
        play = Place<FrontEndGuiPlay>();
        Frames(1);
        play.OnPlayButtonClick(null);
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn));
        Assert.NotEqual(baasId, main.user.baasId);
        Assert.False(main.user.isBaasLinkedWithFacebook);
    }

    [Fact]
    public void GameCenterAuthenticatesWhenTheUserIsCreated()
    {
        Main main = LoadFirstScene();
        // Game Center authentication is expected to be finished once LoadFirstScene returns, with
        // no frames run.
        Assert.False(main.user.isBusyAuthenticatingNativePlayer);
        Assert.True(main.user.isNativePlayerAuthenticated);
        Assert.Equal(GameCenterStandIn.playerIdentifier, main.user.nativePlayerId);
    }

    static float CategoryVolume(string name)
    {
        return Array.Find(AudioController.Instance.AudioCategories, c => c.Name == name).Volume;
    }

    /// <summary>The text of the error message shown, which is then closed as its button would.</summary>
    static string CloseErrorMessage()
    {
        GenericGuiErrorMessage message = Find<GenericGuiErrorMessage>();
        Assert.NotNull(message);
        string text = ((UILabel)GetField(message, "m_MessageLabel")).text;
        // One frame lets the close take effect before the next check.
        message.OnCancelButtonClick(null);
        Frames(1);
        return text;
    }

    static object ServerCoins(Main main)
    {
        // Returned as object, so Assert.Equal(600L, ...) compares boxed values, and a coin count
        // stored as any type but long would not match 600L.
        return ((Dictionary<string, object>)Parse.ParseServerStandIn.GetUserData(main.user.baasId)["inventory"])["coin"];
    }

    /// <summary>Runs frames a little while, so answers under way arrive in this world.</summary>
    static void Settle()
    {
        // The condition never holds, so frames run for the whole 0.2 limit.
        RunUntil(() => false, 0.2);
    }

    static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
    }

    /// <summary>The stand-ins' static state these tests change, which outlives EngineHost.Reset.</summary>
    static void ResetStandIns()
    {
        FacebookStandIn.cancelLogin = false;
        // FB.Logout drops any Facebook session that an earlier test left.
        FB.Logout();
        EtceteraStandIn.webPages.Clear();
        EtceteraStandIn.mails.Clear();
    }
}
