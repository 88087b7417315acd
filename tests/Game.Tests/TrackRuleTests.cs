/*
 * Checks the run's trap, fork and map-generation rules against a live run that each test starts
 * with Session.startRun. The trap theory plants a block under the runner and steps single frames
 * through meet. The other tests let the pilot or plain frames play for thousands of frames. Two
 * tests read private TempleMap fields by reflection, so renaming those fields fails only when the
 * test runs.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class TrackRuleTests {
    private static RunnerController r { get { return Session.runner; } }

    /// <summary>
    /// Puts the runner into a block of the given kind, into units from its start and side units to the
    /// right of its middle, then runs the frame that checks it.
    /// </summary>
    private static void meet(Block block, float into, float side = 0, RunnerStatus status = RunnerStatus.run) {
        // into counts from the block's own start, since the runner's map distance becomes
        // startLength plus into. x is set to side outright, with y at the block's origin and z
        // unchanged; the theory builds its blocks at Vector3.zero, so x is also the offset from
        // that origin.
        r.runnerBlock = block;
        r.runnerMapLength = block.startLength + into;
        r.runnerStatus = status;
        Session.runnerObject.transform.position = new Vector3(side, block.origin.y, Session.runnerObject.transform.position.z);
        Host.frames(1);
    }

    [Theory]
    [InlineData(BlockType.left, BlockMaterial.temple, 5, 4.2f, 0f, DeadType.turnWater, 0f, RunnerStatus.run)]
    [InlineData(BlockType.T, BlockMaterial.stone, 5, 3.4f, 0f, DeadType.turnWater, 0f, RunnerStatus.run)]
    [InlineData(BlockType.leftEdge, BlockMaterial.temple, 20, 3.4f, 3.4f, DeadType.edge, -0.6f, RunnerStatus.jump)]
    [InlineData(BlockType.rightEdge, BlockMaterial.temple, 20, 3.4f, 3.4f, DeadType.edge, 0.6f, RunnerStatus.run)]
    [InlineData(BlockType.leftWoodFoot, BlockMaterial.temple, 5, 2.2f, 2.2f, DeadType.stumble, 0.6f, RunnerStatus.jump)]
    [InlineData(BlockType.rightWoodFoot, BlockMaterial.temple, 5, 2.2f, 2.2f, DeadType.stumble, -0.6f, RunnerStatus.run)]
    [InlineData(BlockType.stoneFoot, BlockMaterial.temple, 5, 1.7f, 1.7f, DeadType.foot, 0f, RunnerStatus.jump)]
    [InlineData(BlockType.woodFoot, BlockMaterial.temple, 5, 1.7f, 1.7f, DeadType.foot, 0f, RunnerStatus.run)]
    [InlineData(BlockType.boxOnWood, BlockMaterial.wood, 15, 6f, 6f, DeadType.foot, 0f, RunnerStatus.jump)]
    [InlineData(BlockType.spinCut, BlockMaterial.temple, 5, 1.6f, 1.6f, DeadType.cut, 0f, RunnerStatus.jump)]
    [InlineData(BlockType.head, BlockMaterial.temple, 5, 1.4f, 1.4f, DeadType.head, 0f, RunnerStatus.slide)]
    [InlineData(BlockType.stoneArchway, BlockMaterial.stone, 15, 6.8f, 6.8f, DeadType.head, 0f, RunnerStatus.slide)]
    [InlineData(BlockType.gap, BlockMaterial.temple, 15, 3.6f, 3.6f, DeadType.gapWater, 0f, RunnerStatus.jump)]
    [InlineData(BlockType.gap, BlockMaterial.stoneBridge, 15, 3.4f, 3.4f, DeadType.gapWater, 0f, RunnerStatus.run)]
    [InlineData(BlockType.gap, BlockMaterial.stone, 15, 3.3f, 3.3f, DeadType.gapWater, 0f, RunnerStatus.run)]
    [InlineData(BlockType.gap, BlockMaterial.wood, 15, 2.6f, 2.6f, DeadType.gapWater, 0f, RunnerStatus.run)]
    [InlineData(BlockType.templeToStoneBridge, BlockMaterial.stoneBridge, 15, 3.6f, 3.4f, DeadType.gapWater, 0f, RunnerStatus.jump)]
    [InlineData(BlockType.templeToWood, BlockMaterial.wood, 15, 3.6f, 2.6f, DeadType.gapWater, 0f, RunnerStatus.run)]
    [InlineData(BlockType.stoneBridgeToTemple, BlockMaterial.temple, 15, 3.4f, 3.6f, DeadType.gapWater, 0f, RunnerStatus.run)]
    [InlineData(BlockType.woodToTemple, BlockMaterial.temple, 15, 2.6f, 3.6f, DeadType.gapWater, 0f, RunnerStatus.run)]
    public void eachTrapKillsOnlyInsideItsDangerZone(BlockType type, BlockMaterial material, int length, float from, float to,
                                                     DeadType dead, float safeSide, RunnerStatus safeStatus) {
        Session.startRun();
        // The planted block copies the runner's startLength and index, and Block.currentIndex is
        // stepped back one after it is built, so the block stands in for the current one.
        Block block = new Block(material, type, BlockDirection.north, Vector3.zero, r.runnerBlock.startLength);
        Block.currentIndex--;
        block.index = r.runnerBlock.index;
        block.length = length;

        // from is where the deadly zone starts, counted from the block's start, and to is where it
        // ends, counted back from the block's end; a to of 0 skips the end probe. For leftEdge
        // with length 20, from 3.4 and to 3.4, the safe probes land at 3.3, at 16.7, at 3.5
        // shifted -0.6 sideways and at 3.5 while jumping. Only 3.5, centred and running, kills,
        // with edge.
        meet(block, from - 0.1f);
        if (to > 0) {
            meet(block, length - to + 0.1f);
        }
        if (safeSide != 0) {
            meet(block, from + 0.1f, safeSide);
        }
        if (safeStatus != RunnerStatus.run) {
            meet(block, from + 0.1f, 0, safeStatus);
        }
        Assert.Equal(GameStatus.running, r.gameStatus);
        Assert.Equal(0, r.stumbleCount);

        meet(block, from + 0.1f);
        // A stumble row leaves the run going with stumbleCount at 1, while every other row sends
        // the game to toOver with the row's death type.
        if (dead == DeadType.stumble) {
            Assert.Equal(GameStatus.running, r.gameStatus);
            Assert.Equal(1, r.stumbleCount);
        } else {
            Assert.Equal(GameStatus.toOver, r.gameStatus);
            Assert.Equal(dead, r.deadType);
        }
    }

    [Fact]
    public void aTKeepsTheBranchTheRunnerTurnsInto() {
        foreach (string key in new[] { "LeftArrow", "RightArrow" }) {
            Session.startRun();
            // Each arrow key gets a fresh run. The pilot stops while running with a T next and
            // under 3 units left, so the key press lands before the fork.
            Session.pilot(() => r.runnerStatus == RunnerStatus.run && Session.next.type == BlockType.T && Session.blockLeft < 3f);
            Block t = Session.next;
            Host.execute("key " + key);
            Session.until(() => r.runnerDirection != t.direction, 60);
            BlockDirection taken = key == "LeftArrow" ? Helper.turnLeft(t.direction) : Helper.turnRight(t.direction);
            Assert.Equal(taken, r.runnerDirection);
            // The three blocks past the T follow the taken way, and their blocksLeft twins go the
            // opposite way. Once the runner is on the block after the T and block T+4 exists, that
            // block must follow the taken way too.
            for (int i = t.index + 1; i <= t.index + 3; i++) {
                Assert.Equal(taken, Session.map.blocks[i].direction);
                Assert.Equal(Helper.oppositeDirection(taken), Session.map.blocksLeft[i].direction);
            }
            Session.until(() => r.runnerBlock.index == t.index + 1 && Session.map.blocks.ContainsKey(t.index + 4), 120);
            Assert.Equal(taken, Session.map.blocks[t.index + 4].direction);
        }
    }

    [Fact]
    public void woodAndStoneSectionsDrawTheirOwnShorterLength() {
        FieldInfo material = typeof(TempleMap).GetField("currentMaterial", BindingFlags.NonPublic | BindingFlags.Instance);
        FieldInfo change = typeof(TempleMap).GetField("materialChangeLength", BindingFlags.NonPublic | BindingFlags.Instance);
        HashSet<BlockMaterial> sections = new HashSet<BlockMaterial>();
        int changes = 0;
        BlockMaterial last = BlockMaterial.temple;
        Session.startRun();
        Session.pilot(() => {
            BlockMaterial current = (BlockMaterial)material.GetValue(Session.map);
            int length = (int)change.GetValue(Session.map);
            // A zero change length is skipped; any other must lie within 700 to 899 inclusive on
            // temple and within 300 to 499 on other materials. last starts at temple, so the first
            // change counted is the one leaving temple.
            if (length != 0) {
                Assert.InRange(length, current == BlockMaterial.temple ? 700 : 300, current == BlockMaterial.temple ? 899 : 499);
            }
            changes += current != last ? 1 : 0;
            last = current;
            return changes >= 3;
        }, 100000);
    }

    [Fact]
    public void theShieldEasesTheHeightBetweenTheTwoLevelsOnTransitions() {
        HashSet<BlockType> passed = new HashSet<BlockType>();
        Session.startRun();
        Session.until(() => passed.Contains(BlockType.templeToStoneBridge) && passed.Contains(BlockType.stoneBridgeToTemple)
                       && passed.Contains(BlockType.templeToWood) && passed.Contains(BlockType.woodToTemple), 100000, () => {
            // The shield is restarted before every frame, and no input is given. On the four
            // transition types the height may lie anywhere from stoneWoodY to 0. On any other
            // block it must equal that block's level: 0 on temple and stoneWoodY otherwise.
            Session.powerups.isInvincibleOn = true;
            Session.powerups.invincibleStartTime = Time.time;
            float y = Session.runnerObject.transform.position.y;
            BlockType type = r.runnerBlock.type;
            if (type == BlockType.templeToStoneBridge || type == BlockType.stoneBridgeToTemple || type == BlockType.templeToWood || type == BlockType.woodToTemple) {
                passed.Add(type);
                Assert.InRange(y, TempleMap.stoneWoodY, 0f);
            } else {
                Assert.Equal(r.runnerBlock.material == BlockMaterial.temple ? 0f : TempleMap.stoneWoodY, y);
            }
        });
    }
}
