// The start (issue 5): the first scene's Main boots the game and checks the app's version.
using System.Linq;
using Lanviria;
using Parse;
using UnityEngine;
using Xunit;

public class BootTests : World
{
    [Fact]
    public void BootReachesFrontEndWithTheServersConstants()
    {
        bool dataLoaded = false;
        // Platform.DataLoadedEvent is static, so the handler is kept in a variable and removed in
        // finally; otherwise it would stay subscribed into later tests.
        Platform.PlatformEventHandler<System.EventArgs> handler = args => dataLoaded = true;
        Platform.DataLoadedEvent += handler;
        try
        {
            // The network is down at first: the net error's retry brings the constants once it is back.
            ParseServerStandIn.offline = true;
            UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Main"));
            RetryWhenTheNetworkIsBack();
            // Readiness must come only from frames run after the retry is armed, not from the
            // retry call itself.
            Assert.False(Platform.instance.isReady);
            // RunUntil's result is asserted, so a boot that never reaches the front end fails here
            // instead of at a later check.
            Assert.True(RunUntil(() => Platform.instance.isReady && Application.loadedLevelName == "FrontEnd"));
            Main main = Main.instance;

            Assert.Equal(Main.State.FrontEnd, main.state);
            Assert.Equal("FrontEnd", Application.loadedLevelName);
            Assert.True(dataLoaded);
            Assert.NotNull(main.user.inventory);
            Assert.NotNull(main.user.progression);
            Assert.True(UnityEngine.Object.FindObjectOfType(typeof(AudioController)) != null);

            int frequency, minLevel, reward;
            double refreshRate;
            Assert.True(Platform.instance.TryGetAdPostGameData(out frequency, out minLevel));
            Assert.Equal(3, frequency);
            Assert.Equal(5, minLevel);
            Assert.True(Platform.instance.TryGetFacebookLinkCoinRewardQuantity(out reward));
            Assert.Equal(100, reward);
            Assert.True(Platform.instance.TryGetCommunityRefreshRate(out refreshRate));
            Assert.Equal(300000, refreshRate);
            // No URL message appears, so a normal boot does not ask for an upgrade, unlike the
            // next test.
            Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(GenericGuiUrlMessage)));
        }
        finally
        {
            Platform.DataLoadedEvent -= handler;
        }
    }

    [Fact]
    public void BelowTheServersMinimumVersionAnUpgradeIsForced()
    {
        // The test expects the app's own version to be below ver_min, so boot must stop at the
        // upgrade message.
        ParseServerStandIn.SetConfig("ver_curr", 1.5);
        ParseServerStandIn.SetConfig("ver_min", 1.2);
        bool dataLoaded = false;
        Platform.PlatformEventHandler<System.EventArgs> handler = args => dataLoaded = true;
        Platform.DataLoadedEvent += handler;
        try
        {
            UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Main"));
            GenericGuiUrlMessage message = null;
            // The assignment inside the condition keeps the message that was found, for the click
            // below.
            Assert.True(RunUntil(() => (message = (GenericGuiUrlMessage)UnityEngine.Object.FindObjectOfType(typeof(GenericGuiUrlMessage))) != null));
            // A few more frames show that boot stays stopped behind the message: the platform is
            // not ready and data never loads.
            Frames(5);
            Assert.False(Platform.instance.isReady);
            Assert.False(dataLoaded);

            // Application.openedUrls records the URL the click opens; Last comes from System.Linq.
            message.OnUrlButtonClick(null);
            Assert.Equal("https://itunes.apple.com/app/id100000001", Application.openedUrls.Last());
        }
        finally
        {
            Platform.DataLoadedEvent -= handler;
        }
    }
}
