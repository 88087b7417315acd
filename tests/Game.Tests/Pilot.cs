using UnityEngine;

/// <summary>
/// Plays the run from the block the runner is on, as a player would: jumps gaps, feet, cutters and
/// boxes, slides under heads and archways, leans away from edges and half feet, and turns on turn
/// blocks (left on a T).
/// </summary>
public static class Pilot {
    private static Block handled;

    /// <summary>
    /// Also jumps through a magnet or shield floating ahead on the road.
    /// </summary>
    public static bool pickups;

    public static void step() {
        RunnerController r = Session.runner;
        Block block = r.runnerBlock;
        if (block == null || r.gameStatus != GameStatus.running) {
            return;
        }
        float into = r.runnerMapLength - block.startLength;
        Block next = Session.next;
        Block lean = next != null && Session.blockLeft < 3f ? next : block;
        float tilt = 0;
        if (lean.type == BlockType.leftEdge || lean.type == BlockType.rightWoodFoot) {
            tilt = -1;
        } else if (lean.type == BlockType.rightEdge || lean.type == BlockType.leftWoodFoot) {
            tilt = 1;
        }
        Input.acceleration = new Vector3(tilt, 0, 0);
        if (r.runnerStatus == RunnerStatus.run && pickups && block.type == BlockType.road) {
            jumpThrough(Session.powerups.magnet);
            jumpThrough(Session.powerups.invincible);
        }
        // A head is slid under from the end of the block before it.
        Block act = lean.type == BlockType.head ? lean : block;
        if (handled == act || r.runnerStatus != RunnerStatus.run) {
            return;
        }
        switch (act.type) {
            case BlockType.gap:
            case BlockType.templeToWood:
            case BlockType.templeToStoneBridge:
            case BlockType.boxOnWood:
                press(block, into >= 0.8f, KeyCode.UpArrow);
                break;
            case BlockType.woodToTemple:
            case BlockType.stoneBridgeToTemple:
                press(block, into >= 1.6f, KeyCode.UpArrow);
                break;
            case BlockType.woodFoot:
            case BlockType.stoneFoot:
            case BlockType.spinCut:
                press(block, true, KeyCode.UpArrow);
                break;
            case BlockType.head:
                press(act, true, KeyCode.DownArrow);
                break;
            case BlockType.stoneArchway:
                press(block, into >= 2.5f, KeyCode.DownArrow);
                break;
            case BlockType.right:
                press(block, true, KeyCode.RightArrow);
                break;
            case BlockType.left:
            case BlockType.T:
                press(block, true, KeyCode.LeftArrow);
                break;
        }
    }

    private static void jumpThrough(GameObject pickup) {
        Vector3 d = pickup.transform.position - Session.runnerObject.transform.position;
        Vector3 heading = Helper.directionToOffset(Session.runner.runnerDirection);
        float ahead = (float)System.Math.Sqrt(d.x * d.x + d.z * d.z);
        if (pickup.activeSelf && d.x * heading.x + d.z * heading.z > 0 && ahead > 6.3f && ahead < 6.9f) {
            Input.hold(KeyCode.UpArrow, 1);
        }
    }

    private static void press(Block block, bool now, KeyCode key) {
        if (now) {
            Input.hold(key, 1);
            handled = block;
        }
    }
}
