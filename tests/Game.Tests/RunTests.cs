/*
 * Plays whole runs frame by frame. Session.startRun seeds prefs and starts a run, Session.pilot
 * steps frames while the Pilot plays until a condition holds or a limit runs out, and
 * Session.until steps frames until its condition holds, calling an optional action on each frame.
 * Host.execute sends swipes, keys and tilts, and the tests check the runner, the map, the powerups
 * and the screen text. One second is 60 frames, so distance per frame times 60 is a speed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests {
    private static RunnerController r { get { return Session.runner; } }
    private static float y { get { return Session.runnerObject.transform.position.y; } }

    [Fact]
    public void theTrackIsBuiltAheadRemovedBehindAndHoldsEveryKindOfBlock() {
        // Every material and block type pair the track must have produced before the first loop
        // ends.
        string[] kinds = {
            "temple gap", "temple leftEdge", "temple rightEdge", "temple leftWoodFoot", "temple rightWoodFoot", "temple woodFoot",
            "temple stoneFoot", "temple head", "temple spinCut", "temple left", "temple right", "temple T",
            "wood templeToWood", "wood gap", "wood boxOnWood", "temple woodToTemple",
            "stoneBridge templeToStoneBridge", "stoneBridge road", "stone road", "stone gap", "stone stoneArchway", "temple stoneBridgeToTemple"
        };
        HashSet<string> seen = new HashSet<string>();
        bool coins = false, scenery = false;
        Session.startRun();
        Session.pilot(() => {
            // On each frame every block still in the map is recorded, along with whether any block
            // holds coins or scenery.
            foreach (Block b in Session.map.blocks.Values) {
                seen.Add(b.material + " " + b.type);
                coins |= b.coins.Count > 0;
                scenery |= b.decos.Count > 0;
            }
            // The map removes what lies two blocks behind the runner on its next frame.
            Assert.True(Session.map.blocks.Keys.Min() >= r.runnerBlock.index - 3);
            Assert.True(Session.map.blocks.Keys.Max() > r.runnerBlock.index);
            // The loop ends once every pair has been seen and the run is past 1500 m.
            return kinds.All(seen.Contains) && r.runnerMapLength > 1500;
        }, 100000);
        Assert.True(coins && scenery);

        // Speed grows by 1 a second for each 1000 m run, up to 20.
        Session.pilot(() => Session.onRoad(2));
        float before = r.runnerMapLength;
        Host.frames(1);
        // For example, at 1500 m the speed is 13.5, so one frame moves 0.225 m, within 0.002. From
        // 8000 m on, the cap of 20 holds.
        float speed = Math.Min(20f, 12f + before / 1000f);
        Assert.InRange(r.runnerMapLength - before, speed / 60f - 0.002f, speed / 60f + 0.002f);
    }

    [Fact]
    public void upJumpsAndLandsDownSlidesAndATurnKeyTurnsOnTheTurnBlock() {
        Session.startRun();
        Session.pilot(() => Session.onRoad(13.5f));
        float ground = y;
        Host.execute("swipe 0 100");
        Assert.Equal(RunnerStatus.jump, r.runnerStatus);
        float top = y;
        Session.until(() => r.runnerStatus == RunnerStatus.run, 90, () => top = Math.Max(top, y));
        // A jump rises 2.3 to 2.5 and lands at exactly the starting height within 90 frames.
        Assert.InRange(top - ground, 2.3f, 2.5f);
        Assert.Equal(ground, y);

        Session.pilot(() => Session.onRoad(11f));
        Host.execute("key DownArrow 2");
        // A down key starts a slide that still holds after 20 frames and ends within 40 more.
        Assert.Equal(RunnerStatus.slide, r.runnerStatus);
        Host.frames(20);
        Assert.Equal(RunnerStatus.slide, r.runnerStatus);
        Session.until(() => r.runnerStatus == RunnerStatus.run, 40);

        // Pressed before the turn block, within reach of it, the turn is kept for it.
        Session.pilot(() => r.runnerStatus == RunnerStatus.run && Helper.isTurnBlock(Session.next.type) && Session.blockLeft < 3f);
        Block turn = Session.next;
        BlockDirection heading = r.runnerDirection;
        bool right = turn.type == BlockType.right;
        // A left key answers both left and T blocks, so only a right block needs the right key.
        Host.execute(right ? "key RightArrow" : "key LeftArrow");
        Session.until(() => r.runnerDirection != heading, 60);
        Assert.Equal(right ? Helper.turnRight(heading) : Helper.turnLeft(heading), r.runnerDirection);
        // The turn happens while the runner is still on the turn block, and leaving it costs no
        // stumble.
        Assert.Equal(turn, r.runnerBlock);
        Session.until(() => r.runnerBlock.index > turn.index, 60);
        Assert.Equal(0, r.stumbleCount);
        Assert.Equal(GameStatus.running, r.gameStatus);
    }

    [Fact]
    public void tiltMovesSidewaysWithinTheLaneAndTheRunnerDriftsBack() {
        Session.startRun();
        Session.pilot(() => Session.onRoad(12f));
        Session.powerups.isInvincibleOn = true;
        Session.powerups.invincibleStartTime = Time.time;
        Host.execute("key X 20");
        // Holding X for 20 frames moves the runner 1.45 to 1.62 to one side, 35 idle frames bring
        // it back within 0.13 of the middle, and a tilt of -0.8 moves it to the other side.
        Assert.InRange(Session.lateral, 1.45f, 1.62f);
        Host.frames(35);
        Assert.InRange(Session.lateral, -0.13f, 0.13f);
        Host.execute("tilt -0.8");
        Host.frames(5);
        Assert.InRange(Session.lateral, -0.8f, -0.45f);
    }

    [Fact]
    public void coinsOnTheRowCountOnTheHud() {
        Session.startRun();
        Session.pilot(() => r.coinCount >= 5);
        Host.frames(1);
        // The frame after that lets the HUD show the latest count, and the metres are cut to whole
        // numbers.
        Assert.Contains("[inGame]\n  coins: " + r.coinCount + "\n  meters: " + (int)r.runnerMapLength + " m\n", Host.show());
    }

    [Fact]
    public void aMagnetDoublesCoinsAndAShieldRunsByItselfForTheirTime() {
        Session.startRun("magnetLevel=1", "invincibleLevel=1");
        // Level 1 of both powerups is seeded, and pickups make the Pilot jump through them on the
        // road.
        Pilot.pickups = true;
        Session.pilot(() => Session.powerups.isMagnetOn);
        float start = Time.time;
        Assert.True(GameObject.FindGameObjectWithTag("particle").GetComponent<ParticleSystem>().isPlaying);
        int coins = r.coinCount;
        Session.pilot(() => {
            // While the magnet is on, coins count in pairs, so the gain since it started stays
            // even.
            Assert.True(!Session.powerups.isMagnetOn || (r.coinCount - coins) % 2 == 0);
            return !Session.powerups.isMagnetOn;
        }, 1000);
        Assert.InRange(Time.time - start, 11f, 11.3f);
        Assert.True(r.coinCount > coins);

        Session.powerups.isInvincibleOn = false;
        // Clearing the flag makes this wait end only on a shield picked up later.
        Session.pilot(() => Session.powerups.isInvincibleOn);
        start = Time.time;
        float length = r.runnerMapLength;
        ForceField3Y3 field = Session.runnerObject.GetComponent<ForceField3Y3>();
        bool blinked = false;
        // The speed starts at 22, above the top speed of 20, so the first measured frame passes.
        float last = length, speed = 22f;
        int index = r.runnerBlock.index;
        Session.until(() => !Session.powerups.isInvincibleOn, 1000, () => {
            Assert.Equal(GameStatus.running, r.gameStatus);
            blinked |= !field.isOn && Time.time - start > 6.8f;
            // through the shield's time the speed never rises: top speed, then slowing in its last 1.2 s
            if (Time.time > start && Time.time - start < 8f && r.runnerBlock.index == index) {
                float now = (r.runnerMapLength - last) * 60f;
                Assert.True(now <= speed + 0.01f, now + " after " + speed);
                speed = now;
            }
            last = r.runnerMapLength;
            index = r.runnerBlock.index;
        });
        Assert.InRange(speed, 12f, 12.5f + r.runnerMapLength / 1000f);
        Assert.True(blinked);
        Assert.True(Time.time - start >= 8f);
        // The shield lasted at least 8 s and covered more than 8 × 21 = 168 m, and the field went
        // off at some point after 6.8 s.
        Assert.True(r.runnerMapLength - length > 8f * 21f);
    }

    [Fact]
    public void twoStumblesKillAndTheOverPanelComesAfterTheAd() {
        StringWriter log = new StringWriter();
        TextWriter stdout = Console.Out;
        // Console output is captured to find the ad call, and restored in finally because
        // Console.Out is shared by the whole process.
        Console.SetOut(log);
        try {
            Session.startRun();
            Session.pilot(() => Session.onRoad(8f));
            // A left key on plain road counts a stumble, and the monster then shows within 2 m of
            // the runner.
            Host.execute("key LeftArrow");
            Session.until(() => r.stumbleCount == 1, 2);
            Assert.True(r.monster.activeSelf);
            Assert.True(Vector3.Distance(r.monster.transform.position, Session.runnerObject.transform.position) < 2f);
            float first = Time.time;
            // A second stumble, more than 1 s after the first, ends the run, and the stats are
            // already saved at toOver.
            Session.pilot(() => Time.time - first > 1f && Session.onRoad(4f));
            Host.execute("key LeftArrow");
            Session.until(() => r.gameStatus == GameStatus.toOver, 2);
            Assert.Equal(DeadType.stumble, r.deadType);
            Assert.Equal((int)r.runnerMapLength, PlayerPrefs.GetInt("longestRun", 0));
            Assert.Equal(1, PlayerPrefs.GetInt("totalGames", 0));

            float dead = Time.time;
            Session.until(() => r.gameStatus == GameStatus.over, 200);
            // The over state follows 1.8 to 1.85 s after death, once the ad call is logged, and
            // the panel shows one frame later.
            Assert.InRange(Time.time - dead, 1.8f, 1.85f);
            Assert.Contains("showFullscreenAd", log.ToString());
            Host.frames(1);
            Assert.Contains("[overMenu]\n  meters: " + (int)r.runnerMapLength + " m\n  coins: " + r.coinCount + "\n", Host.show());
        } finally {
            Console.SetOut(stdout);
        }
    }

    [Fact]
    public void pauseStopsTheRunResumeCountsDownAndRestartOrBackLeave() {
        Session.startRun();
        Session.pilot(() => Session.onRoad(2f));
        Host.click("Pause");
        Vector3 at = Session.runnerObject.transform.position;
        int end = Session.map.blocks.Keys.Max();
        // While paused, 120 frames neither move the runner nor add blocks.
        Host.frames(120);
        Assert.Equal(at, Session.runnerObject.transform.position);
        Assert.Equal(end, Session.map.blocks.Keys.Max());
        Assert.Contains("[pauseMenu]", Host.show());

        Host.click("Resume");
        Host.frames(1);
        // Resume counts down 3, 2, 1, 60 frames apart, with the runner still frozen, and the run
        // moves again within 30 more frames.
        Assert.Contains("[resumeCountdown]\n  countdown: 3\n", Host.show());
        Host.frames(60);
        Assert.Contains("  countdown: 2\n", Host.show());
        Host.frames(60);
        Assert.Contains("  countdown: 1\n", Host.show());
        Assert.Equal(at, Session.runnerObject.transform.position);
        Session.until(() => r.gameStatus == GameStatus.running, 30);
        Host.frames(2);
        Assert.NotEqual(at, Session.runnerObject.transform.position);

        Host.click("Pause");
        Host.click("Restart");
        // Restart goes straight back to ready, and the new run begins on block 0.
        Assert.Equal(GameStatus.ready, r.gameStatus);
        Session.until(() => r.gameStatus == GameStatus.running, 300);
        Assert.Equal(0, r.runnerBlock.index);
        Host.click("Pause");
        Host.click("Back");
        Host.frames(150);
        Assert.Contains("scene Main\n[mainMenu]", Host.show());
    }
}
