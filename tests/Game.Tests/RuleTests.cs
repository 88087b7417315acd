/*
 * Checks the game's rules without playing a run: turn directions, how long a block holds the
 * runner and when it asks for a turn, the store's upgrade prices, and how saved coins and stats
 * add up. The last two start from prefs seeded by Prefs.fresh.
 */
using UnityEngine;
using Xunit;

public class RuleTests {
    [Fact]
    public void turnsFollowTheCompassAndOnlyTurnBlocksAcceptThem() {
        BlockDirection[] compass = { BlockDirection.north, BlockDirection.east, BlockDirection.south, BlockDirection.west };
        for (int i = 0; i < 4; i++) {
            // On the north, east, south, west compass, right steps one place forward and left one
            // place back, since (i + 3) % 4 is the place before i.
            Assert.Equal(compass[(i + 1) % 4], Helper.turnRight(compass[i]));
            Assert.Equal(compass[(i + 3) % 4], Helper.turnLeft(compass[i]));
        }
        // The first argument is the heading after the turn and the last is the heading before it.
        // A T accepts both sides but not straight on, and a road accepts no turn.
        Assert.True(Helper.turnCorrect(BlockDirection.west, BlockType.left, BlockDirection.north));
        Assert.False(Helper.turnCorrect(BlockDirection.east, BlockType.left, BlockDirection.north));
        Assert.True(Helper.turnCorrect(BlockDirection.south, BlockType.right, BlockDirection.east));
        Assert.False(Helper.turnCorrect(BlockDirection.north, BlockType.right, BlockDirection.east));
        Assert.True(Helper.turnCorrect(BlockDirection.west, BlockType.T, BlockDirection.north));
        Assert.True(Helper.turnCorrect(BlockDirection.east, BlockType.T, BlockDirection.north));
        Assert.False(Helper.turnCorrect(BlockDirection.north, BlockType.T, BlockDirection.north));
        Assert.False(Helper.turnCorrect(BlockDirection.west, BlockType.road, BlockDirection.north));
    }

    [Fact]
    public void aBlockHoldsTheRunnerToItsEndAndAsksForATurnAfter2Point8() {
        Block road = new Block(BlockMaterial.temple, BlockType.road, BlockDirection.north, Vector3.zero, 100);
        road.length = 15;
        // A block starting at 100 with length 15 holds the runner up to and including 115.
        Assert.True(road.isOnBlock(115f));
        Assert.False(road.isOnBlock(115.01f));
        Assert.False(road.needTurn(114f));

        Block turn = new Block(BlockMaterial.temple, BlockType.T, BlockDirection.north, Vector3.zero, 100);
        Assert.False(turn.needTurn(102.7f));
        // A T starting at 100 asks for the turn from 102.8 on, that is 2.8 into it.
        Assert.True(turn.needTurn(102.8f));
    }

    [Fact]
    public void theStoreChargesTheNextLevelAndStopsAtLevel4() {
        Prefs.fresh("coinCount=3600");
        Assert.Equal(new[] { 11, 1000, 8, 1500, 0, 0 }, PowerupController.getTextForStore());
        // 3600 - 1000 - 1500 leaves 1100, less than the next prices of 2500 and 3500, so the
        // second upgrades fail and charge nothing.
        Assert.True(PowerupController.upgradeMagnet());
        Assert.True(PowerupController.upgradeShield());
        Assert.Equal(1100, PlayerPrefs.GetInt("coinCount", 0));
        Assert.Equal(new[] { 14, 2500, 10, 3500, 1, 1 }, PowerupController.getTextForStore());

        Assert.False(PowerupController.upgradeMagnet());
        Assert.False(PowerupController.upgradeShield());
        Assert.Equal(1100, PlayerPrefs.GetInt("coinCount", 0));

        Prefs.fresh("coinCount=50000", "magnetLevel=4", "invincibleLevel=4");
        // At level 4 an upgrade still returns true but charges nothing and keeps the level, and
        // the prices show as 0.
        Assert.True(PowerupController.upgradeMagnet());
        Assert.True(PowerupController.upgradeShield());
        Assert.Equal(50000, PlayerPrefs.GetInt("coinCount", 0));
        Assert.Equal(new[] { 23, 0, 16, 0, 4, 4 }, PowerupController.getTextForStore());
    }

    [Fact]
    public void savedCoinsAndStatsAddToWhatWasSaved() {
        Prefs.fresh("coinCount=10", "longestRun=500", "mostCoins=5", "totalDistance=1000", "totalGames=2", "totalCoins=30");
        CoinController.saveCoin(7);
        // Sums add: 10 + 7 coins, 1000 + 300 m, 2 + 1 games, 30 + 9 coins. The bests keep the
        // larger value, 500 over 300 and 9 over 5, and later 800 over 500.
        MainMenu.saveStats(300, 9);
        Assert.Equal(17, PlayerPrefs.GetInt("coinCount", 0));
        Assert.Equal(500, PlayerPrefs.GetInt("longestRun", 0));
        Assert.Equal(9, PlayerPrefs.GetInt("mostCoins", 0));
        Assert.Equal(1300, PlayerPrefs.GetInt("totalDistance", 0));
        Assert.Equal(3, PlayerPrefs.GetInt("totalGames", 0));
        Assert.Equal(39, PlayerPrefs.GetInt("totalCoins", 0));

        MainMenu.saveStats(800, 1);
        Assert.Equal(800, PlayerPrefs.GetInt("longestRun", 0));
        Assert.Equal(9, PlayerPrefs.GetInt("mostCoins", 0));
    }
}
