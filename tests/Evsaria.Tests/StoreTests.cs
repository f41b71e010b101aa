// Jobs of issue 11: the product catalogue, buying coins and buying with coins, the inventory kept
// in step with the server, and energy.
using System.Collections.Generic;
using System.Linq;
using Evsaria;
using Lanviria;
using Parse;
using UnityEngine;
using Xunit;

public class StoreTests : World
{
    /// <summary>
    /// Waits for both the login and the inventory, so callers can read quantities at once; a new
    /// guest's server inventory holds 500 coins.
    /// </summary>
    Main LogInAsGuest()
    {
        Main main = LoadFirstScene();
        main.user.LogIn();
        Assert.True(RunUntil(() => main.user.isFullyLoggedIn && main.user.inventory.isInventoryReady));
        return main;
    }

    [Fact]
    public void LogInLoadsCoinProductsAndStorePacksByPrice()
    {
        // Counts the loaded event to show that the retry loads the catalogue only once.
        int loaded = 0;
        Inventory.InventoryEventHandler<EventArgsUser> onLoaded = a => loaded++;
        Inventory.VirtualAndStoreProductsLoadedEvent += onLoaded;
        // The network drops as the user's data arrives, before the catalogue is fetched.
        UserBaasShim.UserBaasShimEventHandler<EventArgsUserDict> onData = a => ParseServerStandIn.offline = true;
        UserBaasShim.DataLoadedEvent += onData;
        // The store knows two of the three packs, dearest first.
        List<string> storeIds = new List<string>(IAPStandIn.productIds);
        IAPStandIn.productIds.Clear();
        IAPStandIn.productIds.AddRange(new[] { "coins_large", "coins_small" });
        Main main;
        try
        {
            main = LogInAsGuest();
            // Removing the handler right after login keeps it from taking the network down again
            // when the retry loads data; the second removal in finally does nothing if it is
            // already gone.
            UserBaasShim.DataLoadedEvent -= onData;
            RetryWhenTheNetworkIsBack();
            Assert.True(RunUntil(() => main.user.inventory.areVirtualAndStoreProductsReady));
        }
        finally
        {
            UserBaasShim.DataLoadedEvent -= onData;
            Inventory.VirtualAndStoreProductsLoadedEvent -= onLoaded;
            IAPStandIn.productIds.Clear();
            IAPStandIn.productIds.AddRange(storeIds);
        }
        Assert.Equal(1, loaded);
        int price, quantity;
        string rewardId;
        Assert.True(main.user.inventory.TryGetVirtualProductCoinPriceAndRewardQuantityAndRewardId("ticket_002_small", out price, out quantity, out rewardId));
        // ticket_002_small costs 150 coins and gives 3 of ticket_002.
        Assert.Equal(new object[] { 150, 3, "ticket_002" }, new object[] { price, quantity, rewardId });
        // The packs are sorted by price, cheapest first, even though the store listed them dearest
        // first.
        Assert.Equal(new[] { "coins_small", "coins_large" }, main.user.inventory.storeProductEntries.Select(e => e.storeProductIdentifier));
        Assert.Equal(new[] { "$0.99", "$9.99" }, main.user.inventory.storeProductEntries.Select(e => e.priceFomatted));
        Assert.Equal(3500, main.user.inventory.storeProductEntries[1].quantity);
    }

    [Fact]
    public void BuyingCoinsCreditsThemOnlyWhenTheStoreIsPaid()
    {
        Main main = LogInAsGuest();
        UniversalGuiCoins coins = Place<UniversalGuiCoins>();
        UniversalGuiCoinStore store = Place<UniversalGuiCoinStore>();
        Frames(2);
        coins.OnAddMoreButtonClick(null);
        // The add-more click opens the store, which goes to ShowingEntries once its entries are
        // built.
        Assert.True(RunUntil(() => (UniversalGuiCoinStore.State)GetField(store, "m_State") == UniversalGuiCoinStore.State.ShowingEntries));
        var entries = (List<UniversalGuiCoinStoreEntry>)GetField(store, "m_Entries");
        Assert.Equal(3, entries.Count);
        try
        {
            // Unpaid: the blocker drops, an error shows, no coins.
            entries[1].OnBuyButtonClick(null);
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<GenericGuiErrorMessage>().Length > 0));
            Assert.Equal(0, (int)GetField(LoadingBlockerSystem.instance, "m_RefCount"));
            Assert.Equal(500L, ServerInventory(main)["coin"]);

            // From here the next purchase is paid, and the store hides once it goes through.
            IAPStandIn.nextPurchasePaid = true;
            entries[1].OnBuyButtonClick(null);
            Assert.True(RunUntil(() => (UniversalGuiCoinStore.State)GetField(store, "m_State") == UniversalGuiCoinStore.State.Hidden));
        }
        finally
        {
            // Both flags are reset so later tests start with unpaid purchases and no records.
            IAPStandIn.nextPurchasePaid = false;
            IAPStandIn.purchases.Clear();
        }
        // The starting 500 plus the 1500 from the second pack gives 2000, shown as "2,000".
        Assert.Equal(2000L, ServerInventory(main)["coin"]);
        Assert.Equal("2,000", ((UILabel)GetField(coins, "m_DisplayQuantityLabel")).text);
        Assert.Equal(0, (int)GetField(LoadingBlockerSystem.instance, "m_RefCount"));
    }

    [Fact]
    public void BuyingWithCoinsChargesThePriceAndGivesTheReward()
    {
        Main main = LogInWithCatalogue();
        int purchased = 0;
        Inventory.InventoryEventHandler<EventArgsUser> onPurchased = a => purchased++;
        Inventory.VirtualProductPurchasedEvent += onPurchased;
        try
        {
            // The network is down: the net error's retry buys it once it is back.
            ParseServerStandIn.offline = true;
            // With the network down, the purchase fails with the net error; the retry buys it once
            // the network is back.
            main.user.inventory.BuyVirtualProduct("ticket_002_small", 1);
            RetryWhenTheNetworkIsBack();
            Assert.True(RunUntil(() => purchased == 1));
        }
        finally
        {
            Inventory.VirtualProductPurchasedEvent -= onPurchased;
        }
        // 500 coins minus the price of 150 leaves 350, and the reward gives 3 of ticket_002.
        Assert.Equal(350, Quantity(main, "coin"));
        Assert.Equal(3, Quantity(main, "ticket_002"));
        Assert.Equal(350L, ServerInventory(main)["coin"]);
        Assert.Equal(0, (int)GetField(LoadingBlockerSystem.instance, "m_RefCount"));
    }

    [Fact]
    public void TooFewCoinsOpensTheCoinStore()
    {
        Main main = LogInWithCatalogue();
        UniversalGuiCoinStore store = Place<UniversalGuiCoinStore>();
        Frames(2);
        // Only the server's inventory is set to 10 coins, after the catalogue has loaded.
        ParseServerStandIn.SetUserData(main.user.baasId, "inventory", new Dictionary<string, object> { { "coin", 10L } });
        int needMore = 0;
        Inventory.InventoryEventHandler<EventArgsUser> onNeedMore = a => needMore++;
        Inventory.NeedMoreCoinsEvent += onNeedMore;
        try
        {
            main.user.inventory.BuyVirtualProduct("energy_small", 1);
            Assert.True(RunUntil(() => needMore == 1));
        }
        finally
        {
            Inventory.NeedMoreCoinsEvent -= onNeedMore;
        }
        // The message text has two spaces after the full stop.
        Assert.Contains("Sorry, you don't have enough coins.  Please purchase some more.", ErrorMessages());
        Assert.True(RunUntil(() => (UniversalGuiCoinStore.State)GetField(store, "m_State") == UniversalGuiCoinStore.State.ShowingEntries));
        // The refused purchase leaves the server's 10 coins untouched.
        Assert.Equal(10L, ServerInventory(main)["coin"]);
    }

    [Fact]
    public void StaleOffersAreRefusedAndTheCatalogueRefetched()
    {
        Main main = LogInWithCatalogue();
        // The server row for balls_small now has price 35, so the price the client knows no longer
        // matches the server's and the purchase is refused.
        ParseServerStandIn.SetRow("iap_products", "product_id", new Dictionary<string, object> { { "product_id", "balls_small" }, { "currency", "coin" }, { "price", 35 }, { "reward_id", "ball" }, { "reward_quantity", 3 } });
        main.user.inventory.BuyVirtualProduct("balls_small", 1);
        Assert.True(RunUntil(() => ErrorMessages().Contains("Sorry, the price has changed.  Please note the new price and try again.")));
        int price, quantity;
        // The refusal also fetches the catalogue again, which brings in the new price of 35.
        Assert.True(RunUntil(() => main.user.inventory.TryGetVirtualProductCoinPriceAndRewardQuantity("balls_small", out price, out quantity) && price == 35));

        // Same price but a reward quantity of 5: this time the quantity check refuses the
        // purchase, and the refetch brings in 5.
        ParseServerStandIn.SetRow("iap_products", "product_id", new Dictionary<string, object> { { "product_id", "balls_small" }, { "currency", "coin" }, { "price", 35 }, { "reward_id", "ball" }, { "reward_quantity", 5 } });
        main.user.inventory.BuyVirtualProduct("balls_small", 1);
        Assert.True(RunUntil(() => ErrorMessages().Contains("Sorry, the offer's quantity of goods has changed.  Please note the new quantity and try again.")));
        Assert.True(RunUntil(() => main.user.inventory.TryGetVirtualProductCoinPriceAndRewardQuantity("balls_small", out price, out quantity) && quantity == 5));
        // Neither refused purchase charged any coins.
        Assert.Equal(500L, ServerInventory(main)["coin"]);
    }

    [Fact]
    public void LocalChangesReachTheServerAndComeBack()
    {
        Main main = LogInAsGuest();
        UniversalGuiCoins coins = Place<UniversalGuiCoins>();
        Frames(2);
        UILabel label = (UILabel)GetField(coins, "m_DisplayQuantityLabel");
        Assert.Equal("500", label.text);

        // 500 + 600 = 1100; taking the guest's one fire gives 0, and the ball's +2 then -2 cancel
        // out.
        main.user.inventory.AddInventoryItem("coin", 600);
        main.user.inventory.RemoveInventoryItem("fire", 1);
        main.user.inventory.AddInventoryItem("ball", 2);
        main.user.inventory.RemoveInventoryItem("ball", 2);
        Assert.Equal(1100, Quantity(main, "coin"));
        Assert.Equal(0, Quantity(main, "fire"));
        // Only net changes stay unsaved: coin +600 and fire -1, and the ball, which netted to
        // zero, has no entry.
        Assert.Equal(new Dictionary<string, object> { { "coin", 600L }, { "fire", -1L } }, (Dictionary<string, object>)GetField(main.user.inventory, "m_InventoryUnsavedDeltasDict"));

        // Syncing marks the inventory not ready at once, until the server's answer comes back.
        main.user.userBaasShim.SyncWithServer();
        Assert.False(main.user.inventory.isInventoryReady);
        Assert.True(RunUntil(() => main.user.inventory.isInventoryReady));
        // The server now holds the applied deltas, and the label shows the quantity it sent back.
        Assert.Equal(1100L, ServerInventory(main)["coin"]);
        Assert.Equal(0L, ServerInventory(main)["fire"]);
        Assert.Equal(1100, Quantity(main, "coin"));
        Assert.Equal("1,100", label.text);
    }

    [Fact]
    public void EnergyRegeneratesAndCanBeBought()
    {
        Main main = LogInAsGuest();
        // The energy settings are written before the energy display is placed, so it reads them: a
        // maximum of 5.
        ParseServerStandIn.SetUserData(main.user.baasId, "energy", new Dictionary<string, object> { { "dur", 2000L }, { "max", 5L }, { "started_at", "" } });
        UniversalGuiEnergy gui = Place<UniversalGuiEnergy>();
        Frames(2);
        UILabel count = (UILabel)GetField(gui, "m_DisplayQuantityLabel");
        UILabel timer = (UILabel)GetField(gui, "m_DisplayTimerLabel");
        Assert.Equal("5", count.text);
        // At full energy the display shows no regen timer.
        Assert.False(timer.gameObject.activeSelf);

        // A level start spends one; the server starts regenerating it.
        main.user.energy.ExpendEnergy();
        Assert.True(RunUntil(() => count.text == "4" && timer.gameObject.activeSelf));
        Assert.StartsWith("+1 in 00:0", timer.text);
        // The network is down when the regen is due: the net error's retry regenerates it.
        ParseServerStandIn.offline = true;
        RetryWhenTheNetworkIsBack();
        // The regen that was due while the network was down happens through the retry, bringing
        // energy back to 5 on the server as well.
        Assert.True(RunUntil(() => count.text == "5"));
        Assert.Equal(5L, ServerInventory(main)["energy"]);

        gui.OnDisplayButtonClick(null);
        Assert.True(((UIAnchor)GetField(gui, "m_MenuAnchor")).gameObject.activeSelf);
        // The menu's buy button shows the energy price of 50 coins once the catalogue fills it in.
        Assert.True(RunUntil(() => ((UILabel)GetField(gui, "m_MenuBuyButtonCoinPriceLabel")).text == "50"));
        gui.OnMenuBuyButtonClick(null);
        // The purchase adds 5 energy to reach 10, charges 50 of the 500 coins, and closes the
        // menu.
        Assert.True(RunUntil(() => count.text == "10"));
        Assert.Equal(450L, ServerInventory(main)["coin"]);
        Assert.False(((UIAnchor)GetField(gui, "m_MenuAnchor")).gameObject.activeSelf);
    }

    /// <summary>
    /// Adds a wait for the coin and store products, which the buying tests need before they call
    /// BuyVirtualProduct.
    /// </summary>
    Main LogInWithCatalogue()
    {
        Main main = LogInAsGuest();
        Assert.True(RunUntil(() => main.user.inventory.areVirtualAndStoreProductsReady));
        return main;
    }

    /// <summary>
    /// Fails the test if the item is unknown to the inventory, so a return value of 0 means the
    /// item is held with quantity 0.
    /// </summary>
    static int Quantity(Main main, string itemId)
    {
        int quantity;
        Assert.True(main.user.inventory.TryGetInventoryItemQuantity(itemId, out quantity));
        return quantity;
    }

    /// <summary>
    /// Collects the message text of every error message object in the scene, not only the newest.
    /// </summary>
    static List<string> ErrorMessages()
    {
        return UnityEngine.Object.FindObjectsOfType<GenericGuiErrorMessage>().Select(m => ((UILabel)GetField(m, "m_MessageLabel")).text).ToList();
    }

    /// <summary>
    /// Returns the live inventory dictionary from the server's data for the player, with long
    /// values such as 500L.
    /// </summary>
    static Dictionary<string, object> ServerInventory(Main main)
    {
        return (Dictionary<string, object>)ParseServerStandIn.GetUserData(main.user.baasId)["inventory"];
    }
}

/// <summary>
/// Runs inside a started level; the helpers use Main.instance because the level is loaded through
/// StartLevel, not through a local Main.
/// </summary>
public class StoreLevelTests : LevelWorld
{
    [Fact]
    public void PowerupButtonUsesOneAndBuysMoreWhenNoneAreLeft()
    {
        // Triggers are logged as "+Fire" and finishes as "-Fire", so the list records both their
        // order and their count.
        List<string> triggered = new List<string>();
        BallModifier.BallModifierEventHandler<EventArgsBallModifier> onTriggered = a => triggered.Add("+" + a.ballModifier.style);
        BallModifier.BallModifierEventHandler<EventArgsBallModifier> onFinished = a => triggered.Add("-" + a.ballModifier.style);
        BallModifier.TriggeredEvent += onTriggered;
        BallModifier.FinishedEvent += onFinished;
        try
        {
            StartLevel();
            Inventory inventory = Main.instance.user.inventory;
            Assert.True(RunUntil(() => inventory.areVirtualAndStoreProductsReady));
            HudGuiPowerups powerups = (HudGuiPowerups)GetField(m_HudGui, "m_HudGuiPowerups");
            PowerupSpec fire;
            Assert.True(GlobalConfig.instance.TryGetPowerupSpec(EvsariaHelpers.PowerupStyle.Fire, out fire));
            UniversalGuiPowerupButton button = Place<UniversalGuiPowerupButton>();
            button.InitializeWithPowerupSpec(fire);
            // The placed button replaces the HUD's buttons, so clicks reach the powerups menu
            // through it.
            SetField(powerups, "m_UniversalGuiPowerupButtons", new[] { button });

            // One owned: used on the live ball.
            button.gameObject.SendMessage("OnButtonClick", button.gameObject);
            // The one fire owned triggers at once on the click, leaving 0.
            Assert.Equal(new[] { "+Fire" }, triggered);
            Assert.Equal(0, Quantity("fire"));
            // The second entry is the "-Fire" logged when the modifier finishes.
            Assert.True(RunUntil(() => triggered.Count == 2));

            // None owned: the buy menu pauses the game; cancelling resumes it.
            button.gameObject.SendMessage("OnButtonClick", button.gameObject);
            // With none left, the click opens the buy menu, pauses the game and sets the time
            // scale to 0.
            Assert.Equal(HudGuiPowerups.State.ShowingMenu, (HudGuiPowerups.State)GetField(powerups, "m_State"));
            Assert.Equal(Game.State.ShowingPause, game.state);
            Assert.Equal(0f, Time.timeScale);
            powerups.gameObject.SendMessage("OnMenuCancelButtonClick", null);
            Assert.Equal(Game.State.ShowingBoard, game.state);
            Assert.Equal(1f, Time.timeScale);

            // Buying uses it at once and resumes.
            button.gameObject.SendMessage("OnButtonClick", button.gameObject);
            powerups.gameObject.SendMessage("OnMenuBuyButtonClick", null);
            Assert.True(RunUntil(() => triggered.Count == 3));
            Assert.Equal("+Fire", triggered[2]);
            Assert.Equal(Game.State.ShowingBoard, game.state);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(0, Quantity("fire"));
            Assert.Equal(460L, ServerInventory()["coin"]);
            Assert.Equal(1L, ServerInventory()["fire"]);
        }
        finally
        {
            BallModifier.TriggeredEvent -= onTriggered;
            BallModifier.FinishedEvent -= onFinished;
        }
    }

    [Fact]
    public void QuittingWithoutScoreRefundsTheEnergy()
    {
        // The energy is spent in beforeLevel, which runs before the level starts, and the wait
        // lets the inventory reload so the server's 4 can be checked.
        StartLevel(beforeLevel: () =>
        {
            // The journey spends one energy to enter the level.
            Main.instance.user.energy.ExpendEnergy();
            Assert.True(RunUntil(() => Main.instance.user.inventory.isInventoryReady));
        });
        Assert.Equal(4L, ServerInventory()["energy"]);
        ((HudGuiPause)GetField(m_HudGui, "m_HudGuiPause")).OnJourneyButtonClick(null);
        // Leaving through the pause menu's journey button without a score returns the spent
        // energy.
        Assert.True(RunUntil(() => (long)ServerInventory()["energy"] == 5L));
    }

    [Fact]
    public void AnEnergyExitRewardAddsOne()
    {
        StartLevel();
        CollectorBucket exit = Place<CollectorBucket>();
        // The bucket is set to end the game at exit index 1, tier 1; the assertion below checks
        // that the first reward in the game's exit rewards is energy.
        SetField(exit, "m_IsGameEnder", true);
        SetField(exit, "m_ExitIndex", 1);
        SetField(exit, "m_ExitTier", 1);
        Assert.Equal(ExitReward.Style.Energy, game.exitRewards[0][0].style);
        exit.gameObject.SendMessage("OnTriggerEnter2D", ball.GetComponent<Collider2D>());
        // The ball entering the exit grants the energy reward: the full 5 plus 1 gives 6.
        Assert.True(RunUntil(() => (long)ServerInventory()["energy"] == 6L));
    }

    /// <summary>
    /// Same as StoreTests.ServerInventory, but for the player of Main.instance.
    /// </summary>
    static Dictionary<string, object> ServerInventory()
    {
        return (Dictionary<string, object>)ParseServerStandIn.GetUserData(Main.instance.user.baasId)["inventory"];
    }

    /// <summary>
    /// Fails the test if the item is unknown, like StoreTests.Quantity.
    /// </summary>
    static int Quantity(string itemId)
    {
        int quantity;
        Assert.True(Main.instance.user.inventory.TryGetInventoryItemQuantity(itemId, out quantity));
        return quantity;
    }
}
