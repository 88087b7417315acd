/*
 * Plays the menus through the Host's clicks and swipes after Session.start seeds the saved prefs,
 * then checks the text dump from Host.show and the values left in PlayerPrefs. It covers the
 * store, the panel for too few coins, the stats page, the runner picker and the sound toggle, and
 * shows that a button which does not show cannot be clicked. Each test lets frames pass after
 * starting before its first click.
 */
using UnityEngine;
using Xunit;

public class MenuTests {
    [Fact]
    public void theStoreSellsTheNextLevelOfMagnetAndShield() {
        Session.start("coinCount=5000");
        Host.frames(150);
        Host.click("Store");
        string screen = Host.show();
        // At level 0 the store offers the next magnet level for 1000 and the next shield level for
        // 1500, and no level line shows yet.
        Assert.Contains("[store]\n  coins: 5000\n  magnet-time: 11\n  magnet-price: 1000\n  shield-time: 8\n  shield-price: 1500\n", screen);
        Assert.DoesNotContain("level", screen);

        Host.click("magnet-upgrade");
        Host.click("shield-upgrade");
        screen = Host.show();
        // 5000 - 1000 - 1500 leaves 2500, each bought level adds its own line, and both offers
        // move to the next time and price.
        Assert.Contains("  coins: 2500\n  magnet-time: 14\n  magnet-price: 2500\n  shield-time: 10\n  shield-price: 3500\n  magnet-level-1\n  shield-level-1\n", screen);

        Host.click("exit-store");
        Assert.Contains("[mainMenu]\n  coins: 2500\n", Host.show());
    }

    [Fact]
    public void tooFewCoinsOpenMoreCoinAndSpendNothing() {
        Session.start("coinCount=900");
        Host.frames(150);
        Host.click("Store");
        // 900 coins are short of the magnet's 1000, so the moreCoin panel opens instead of a
        // purchase.
        Host.click("magnet-upgrade");
        Assert.Contains("[moreCoin]", Host.show());
        Host.click("morecoin-ok");
        Assert.DoesNotContain("[moreCoin]", Host.show());

        Host.click("exit-store");
        Host.click("runner-select");
        for (int i = 0; i < 4; i++) {
            Host.click("runner-right");
        }
        // Runner 4 costs 1000, also more than 900, so buying it opens the same panel while its
        // price and buy button stay shown.
        Host.click("runner-buy");
        Host.frames(1);
        string screen = Host.show();
        Assert.Contains("[moreCoin]", screen);
        Assert.Contains("  price: 1000\n  runner-buy\n", screen);
        Assert.Equal(900, PlayerPrefs.GetInt("coinCount", 0));
    }

    [Fact]
    public void statsShowWhatTheLastRunSaved() {
        Session.startRun("coinCount=100");
        Session.until(() => Session.runner.gameStatus == GameStatus.over, 6000);
        int metres = (int)Session.runner.runnerMapLength;
        // Coins still flying to the runner when it dies show on the HUD but are not saved.
        int coins = PlayerPrefs.GetInt("totalCoins", -1);
        Assert.InRange(coins, 0, Session.runner.coinCount);
        Host.click("Back");
        Host.frames(150);
        Host.click("Stats");
        // One saved run makes best and total equal: longest run and total distance are the same
        // metres, and most coins and total coins the same count. The shown coins are the seeded
        // 100 plus those saved.
        Assert.Contains("[statsMenu]\n  coins: " + (100 + coins) + "\n  longest-run: " + metres + " m\n  most-coins: " + coins
            + "\n  total-distance: " + metres + " m\n  total-games: 1\n  total-coins: " + coins + "\n", Host.show());
        Host.click("exit-stats");
        Assert.Contains("[mainMenu]", Host.show());
    }

    [Fact]
    public void runnerSelectBrowsesBuysAndPicksTheRunnerForTheNextRun() {
        Session.start("coinCount=1500");
        Host.frames(150);
        Host.click("runner-select");
        Host.click("runner-right");
        // From index 1, two left swipes go to 3 and the right swipe back to 2, so a left swipe
        // steps forward like runner-right. Two more clicks reach 4.
        Host.execute("swipe -100 0");
        Host.execute("swipe -100 0");
        Host.execute("swipe 100 0");
        Host.click("runner-right");
        Host.click("runner-right");
        Assert.Equal(4, Session.menu.runnerIndex);
        Host.frames(1);
        Assert.Contains("  runner-left\n  runner-right\n  price: 1000\n  runner-buy\n", Host.show());

        Host.click("runner-buy");
        Host.frames(1);
        Assert.Contains("  runner-left\n  runner-right\n  runner-ok\n", Host.show());
        // 1500 - 1000 leaves 500, and the bought runner shows runner-ok in place of its price.
        Assert.Equal(500, PlayerPrefs.GetInt("coinCount", 0));
        Host.frames(30);
        Assert.Equal(Session.menu.targetCamPositions[4], Session.menu.runnerCamera.transform.localPosition);

        Host.click("runner-ok");
        Assert.Contains("[mainMenu]\n  coins: 500\n", Host.show());
        Host.click("Play");
        Host.frames(1);
        // The picked runner's model is put under the runner object in the next run.
        Assert.Contains(Engine.sceneObjects, o => o.name == "runner4" && o.transform.parent == Session.runnerObject.transform);
    }

    [Fact]
    public void theRunnerListStopsAtBothEndsAndHidesThatArrow() {
        Session.start();
        Host.frames(150);
        Host.click("runner-select");
        Host.click("runner-left");
        Host.frames(1);
        // Left at index 0 does nothing, and that arrow is hidden there.
        Assert.Equal(0, Session.menu.runnerIndex);
        Assert.False(Session.menu.runnerLeft.activeSelf);
        for (int i = 0; i < 20; i++) {
            Host.execute("swipe -100 0");
        }
        // Twenty swipes stop at 15, where the right arrow hides and the left one shows again.
        Assert.Equal(15, Session.menu.runnerIndex);
        Assert.False(Session.menu.runnerRight.activeSelf);
        Assert.True(Session.menu.runnerLeft.activeSelf);

        Host.click("runner-back");
        Assert.Contains("[mainMenu]", Host.show());
    }

    [Fact]
    public void soundOffStopsTheMusicIsSavedAndHoldsInTheRun() {
        Session.start();
        Host.frames(150);
        Host.click("Sound-on");
        string screen = Host.show();
        // The label switches to the other state, the menu music stops and the choice is saved as
        // the string false.
        Assert.Contains("toggle: Sound-off\n", screen);
        Assert.DoesNotContain("mainBg", screen);
        Assert.Equal("false", PlayerPrefs.GetString("soundEnabled", ""));

        Host.click("Play");
        Host.frames(10);
        Assert.DoesNotContain("runningBg", Host.show());
        Session.until(() => Session.runner.gameStatus == GameStatus.running, 300);
        // Pause then Back returns to the main menu, where sound on brings the music back and saves
        // true.
        Host.click("Pause");
        Host.click("Back");
        Host.frames(1);
        Host.click("Sound-off");
        screen = Host.show();
        Assert.Contains("toggle: Sound-on\n", screen);
        Assert.Contains("mainBg", screen);
        Assert.Equal("true", PlayerPrefs.GetString("soundEnabled", ""));
    }

    [Fact]
    public void aHiddenButtonChangesNothingUntilItShows() {
        Session.startRun("coinCount=1000");
        Session.until(() => Session.runner.gameStatus == GameStatus.over, 6000);
        // Resume does not show after the run is over, so the click only gets this reply, and the
        // game stays over with the run counted once.
        Assert.Equal("no button Resume shows\n", Host.execute("click Resume"));
        Host.frames(300);
        Assert.Equal(GameStatus.over, Session.runner.gameStatus);
        Assert.Equal(1, PlayerPrefs.GetInt("totalGames", 0));

        Host.click("Back");
        Host.frames(150);
        Host.click("runner-select");
        for (int i = 0; i < 4; i++) {
            Host.click("runner-right");
        }
        Host.frames(1);
        // The runner not yet bought has no runner-ok, so the choice stays 0 until buying it makes
        // that button show and a click picks runner 4.
        Assert.Equal("no button runner-ok shows\n", Host.execute("click runner-ok"));
        Assert.Equal(0, MainMenu.globalRunnerIndex);
        Host.click("runner-buy");
        Host.frames(1);
        Assert.Equal("", Host.execute("click runner-ok"));
        Assert.Equal(4, MainMenu.globalRunnerIndex);
    }
}
