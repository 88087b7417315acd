/*
 * Static helpers that turn a compass BlockDirection into offsets, yaw rotations and side vectors,
 * rotate headings by a quarter turn, and decide or check turns at corner blocks. The direction
 * lookups share one mapping, with north as +z and east as +x, matching the yaws of 0 and 90
 * degrees used for rotations. autoTurn and decoRotation draw from one shared System.Random.
 * autoTurn leaves the side it chose for a T block in autoTurnDirection for the caller to read
 * afterwards.
 */
using System;
using UnityEngine;

public class Helper {

    /// <summary>
    /// Set only by autoTurn on T blocks, to Constants.LEFT or Constants.RIGHT; it keeps the last
    /// value until the next T block.
    /// </summary>
    public static string autoTurnDirection;

    /// <summary>
    /// Gives a 5-unit step along the heading; any other value yields zero.
    /// </summary>
    public static Vector3 directionToOffset(BlockDirection direction) {
        if (direction == BlockDirection.north) {
            return new Vector3(0, 0, 5);
        } else if (direction == BlockDirection.east) {
            return new Vector3(5, 0, 0);
        } else if (direction == BlockDirection.south) {
            return new Vector3(0, 0, -5);
        } else if (direction == BlockDirection.west) {
            return new Vector3(-5, 0, 0);
        } else {
            return new Vector3(0, 0, 0);
        }
    }

    private static System.Random random = new System.Random();

    /// <summary>
    /// Quarter turn counter-clockwise seen from above (north to west); any unlisted value falls
    /// back to north, as in turnRight and oppositeDirection.
    /// </summary>
    public static BlockDirection turnLeft(BlockDirection direction) {
        if (direction == BlockDirection.north) {
            return BlockDirection.west;
        } else if (direction == BlockDirection.east) {
            return BlockDirection.north;
        } else if (direction == BlockDirection.south) {
            return BlockDirection.east;
        } else if (direction == BlockDirection.west) {
            return BlockDirection.south;
        }
        return BlockDirection.north;
    }

    public static BlockDirection turnRight(BlockDirection direction) {
        if (direction == BlockDirection.north) {
            return BlockDirection.east;
        } else if (direction == BlockDirection.east) {
            return BlockDirection.south;
        } else if (direction == BlockDirection.south) {
            return BlockDirection.west;
        } else if (direction == BlockDirection.west) {
            return BlockDirection.north;
        }
        return BlockDirection.north;
    }

    public static BlockDirection oppositeDirection(BlockDirection direction) {
        if (direction == BlockDirection.north) {
            return BlockDirection.south;
        } else if (direction == BlockDirection.east) {
            return BlockDirection.west;
        } else if (direction == BlockDirection.south) {
            return BlockDirection.north;
        } else if (direction == BlockDirection.west) {
            return BlockDirection.east;
        }
        return BlockDirection.north;
    }

    /// <summary>
    /// Yaw in 90-degree steps clockwise from north, so the object's forward axis points along
    /// directionToOffset's step.
    /// </summary>
    public static Quaternion directionToRotate(BlockDirection direction) {
        if (direction == BlockDirection.north) {
            return Quaternion.Euler(0, 0, 0);
        } else if (direction == BlockDirection.east) {
            return Quaternion.Euler(0, 90, 0);
        } else if (direction == BlockDirection.south) {
            return Quaternion.Euler(0, 180, 0);
        } else if (direction == BlockDirection.west) {
            return Quaternion.Euler(0, 270, 0);
        }
        return Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// Unit vector to the right of the heading; north gives +x, which is east.
    /// </summary>
    public static Vector3 directionToTilt(BlockDirection direction) {
        if (direction == BlockDirection.north) {
            return new Vector3(1, 0, 0);
        } else if (direction == BlockDirection.east) {
            return new Vector3(0, 0, -1);
        } else if (direction == BlockDirection.south) {
            return new Vector3(-1, 0, 0);
        } else if (direction == BlockDirection.west) {
            return new Vector3(0, 0, 1);
        }
        return Vector3.zero;
    }

    /// <summary>
    /// North returns the input untouched; the other headings swap or negate x and z and set y to
    /// zero, so (1, 3, 2) with south gives (-1, 0, -2).
    /// </summary>
    public static Vector3 vector3Rotate(Vector3 value, BlockDirection direction) {
        if (direction == BlockDirection.east) {
            return new Vector3(-value.z, 0, value.x);
        } else if (direction == BlockDirection.south) {
            return new Vector3(-value.x, 0, -value.z);
        } else if (direction == BlockDirection.west) {
            return new Vector3(value.z, 0, -value.x);
        }
        return value;
    }

    /// <summary>
    /// Same type test that Block.needTurn uses.
    /// </summary>
    public static bool isTurnBlock(BlockType type) {
        if (type == BlockType.left || type == BlockType.right || type == BlockType.T) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Picks the new heading for a corner block: left and right blocks turn that way, T blocks pick
    /// either side with even odds, and any other block keeps its heading.
    /// </summary>
    public static BlockDirection autoTurn(Block block) {
        if (block.type == BlockType.left) {
            return turnLeft(block.direction);
        } else if (block.type == BlockType.right) {
            return turnRight(block.direction);
        } else if (block.type == BlockType.T) {
            // NextDouble returns a value in [0, 1), so values above 0.5 go left and the rest,
            // including exactly 0.5, go right.
            if (random.NextDouble() > 0.5) {
                autoTurnDirection = Constants.LEFT;
                return turnLeft(block.direction);
            } else {
                autoTurnDirection = Constants.RIGHT;
                return turnRight(block.direction);
            }
        }
        return block.direction;
    }

    /// <summary>
    /// direction is the heading after the turn and bDirection is the block's heading. On a
    /// north-facing left block only west passes, on a T block west or east pass, and other block
    /// types always fail.
    /// </summary>
    public static bool turnCorrect(BlockDirection direction, BlockType type, BlockDirection bDirection) {
        if (type == BlockType.left) {
            return direction == turnLeft(bDirection);
        } else if (type == BlockType.right) {
            return direction == turnRight(bDirection);
        } else if (type == BlockType.T) {
            return direction == turnLeft(bDirection) || direction == turnRight(bDirection);
        } else {
            return false;
        }
    }

    /// <summary>
    /// Same yaw as directionToRotate combined with a -80 degree pitch; unknown values give no
    /// rotation.
    /// </summary>
    public static Quaternion directionToSlide(BlockDirection direction) {
        if (direction == BlockDirection.north) {
            return Quaternion.Euler(-80, 0, 0);
        } else if (direction == BlockDirection.east) {
            return Quaternion.Euler(-80, 90, 0);
        } else if (direction == BlockDirection.south) {
            return Quaternion.Euler(-80, 180, 0);
        } else if (direction == BlockDirection.west) {
            return Quaternion.Euler(-80, 270, 0);
        }
        return Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// Same mapping as directionToRotate.
    /// </summary>
    public static Quaternion directionToMagnetRotate(BlockDirection direction) {
        if (direction == BlockDirection.north) {
            return Quaternion.Euler(0, 0, 0);
        } else if (direction == BlockDirection.east) {
            return Quaternion.Euler(0, 90, 0);
        } else if (direction == BlockDirection.south) {
            return Quaternion.Euler(0, 180, 0);
        } else if (direction == BlockDirection.west) {
            return Quaternion.Euler(0, 270, 0);
        }
        return Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// The yaw is directionToRotate's plus 180 degrees, so it faces against the heading.
    /// </summary>
    public static Quaternion directionToInvincibleRotate(BlockDirection direction) {
        if (direction == BlockDirection.north) {
            return Quaternion.Euler(0, 180, 0);
        } else if (direction == BlockDirection.east) {
            return Quaternion.Euler(0, 270, 0);
        } else if (direction == BlockDirection.south) {
            return Quaternion.Euler(0, 0, 0);
        } else if (direction == BlockDirection.west) {
            return Quaternion.Euler(0, 90, 0);
        }
        return Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// Chooses one of four quarter-turn yaws, each with a one-in-four chance from the shared
    /// generator.
    /// </summary>
    public static Quaternion decoRotation(BlockDirection direction) {
        double random0123 = random.NextDouble();
        if (random0123 < 0.25) {
            return Quaternion.Euler(0, 0, 0);
        } else if (random0123 < 0.5) {
            return Quaternion.Euler(0, 90, 0);
        } else if (random0123 < 0.75) {
            return Quaternion.Euler(0, 180, 0);
        } else {
            return Quaternion.Euler(0, 270, 0);
        }
    }

    public static Vector3 deadRotation(BlockDirection direction) {
        if (direction == BlockDirection.north) {
            return new Vector3(1, 0, 0);
        } else if (direction == BlockDirection.east) {
            return new Vector3(1, 0, 0);
        } else if (direction == BlockDirection.south) {
            return new Vector3(1, 0, 0);
        } else if (direction == BlockDirection.west) {
            return new Vector3(1, 0, 0);
        }
        return Vector3.zero;
    }
}
