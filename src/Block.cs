/*
 * Describes one segment of the run path: its material, shape, heading, world origin and where it
 * starts along the run. Each new block takes the next number from a shared static counter. The
 * constructor pins the origin's height to TempleMap.stoneWoodY for stone, bridge and wood pieces.
 * Callers compare the runner's run length against the block's span and its turn point.
 */
using System.Collections.Generic;
using UnityEngine;

public class Block {
    /// <summary>
    /// Shared source of block indexes; GameData.reload sets it back to 0 so a new run numbers its
    /// blocks from 0 again.
    /// </summary>
    public static int currentIndex;

    public int index;
    public BlockMaterial material;
    public BlockType type;
    public BlockDirection direction;
    public Vector3 origin;
    public int startLength;
    public int length;
    public List<GameObject> cells;
    public List<GameObject> coins;
    public List<GameObject> decos;

    public Block(BlockMaterial m, BlockType t, BlockDirection d, Vector3 o, int sl) {
        index = currentIndex++;
        material = m;
        type = t;
        direction = d;
        origin = o;
        startLength = sl;
        length = 0;

        cells = new List<GameObject>();
        coins = new List<GameObject>();
        decos = new List<GameObject>();

        if (material == BlockMaterial.temple) {
            if (type == BlockType.stoneBridgeToTemple || type == BlockType.woodToTemple) {
                origin = new Vector3(origin.x, TempleMap.stoneWoodY, origin.z);
            }
        } else if (material == BlockMaterial.stoneBridge || material == BlockMaterial.stone || material == BlockMaterial.wood) {
            if (type != BlockType.templeToWood && type != BlockType.templeToStoneBridge) {
                origin = new Vector3(origin.x, TempleMap.stoneWoodY, origin.z);
            }
        }
    }

    public void log() {

    }

    /// <summary>
    /// A run length exactly equal to startLength + length still counts as on the block; with
    /// startLength 20 and length 15, 35.0 is on and 35.1 is off.
    /// </summary>
    public bool isOnBlock(float runnerLength) {
        if (runnerLength > startLength + length) {
            return false;
        }
        return true;
    }

    public bool needTurn(float length) {
        if (type == BlockType.left || type == BlockType.right || type == BlockType.T) {
            if (length >= this.startLength + 2.8f) {
                return true;
            }
            return false;
        }
        return false;
    }
}
