/*
 * Builds an endless runner track ahead of the runner out of blocks made of five-unit cells, and
 * removes blocks the runner has left behind. Each Update, generateMap first calls destroyBlocks.
 * It then runs one generation step for the current material (temple, wood or stone bridge), unless
 * the runner is ten or more blocks behind the end or more than twelve blocks are held. The block
 * builders lay cells through createCellRotate, which advances the shared currentPosition,
 * currentDirection and totalLength. After each step the next BlockType is planned, so roads
 * alternate with traps or turns, and long runs switch material through a transition block. A T
 * junction builds both branches and pauses generation through stopForT until chooseAfterT picks
 * one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class TempleMap: MonoBehaviour {

    /// <summary>
    /// Gate prefab used only by createDecoration around turn blocks, where it is scaled 1.5 and set
    /// at ground height.
    /// </summary>
    public GameObject ruin01_temleGate;

    public GameObject ruin02_templePillar;

    public GameObject ruin03_templeStone;

    public GameObject ruin04_templeStoneGrass;

    public GameObject tree_single;

    public GameObject tree_stoneRoot;

    public GameObject tree_multiple;

    public GameObject woodPile;

    public GameObject trap_templeBlock;

    public GameObject trap_cutterV;

    public GameObject trap_cutterH;

    public GameObject trap_woodFoot;

    public GameObject trap_woodFootHalf;

    public GameObject trap_woodHead;

    public GameObject trap_box;

    public GameObject trap_archway;

    public GameObject road_stone;

    public GameObject road_stoneStart;

    public GameObject road_stoneToBridge;

    public GameObject road_bridgeT;

    public GameObject road_bridgeRight;

    public GameObject road_bridgeLeft;

    public GameObject road_bridge;

    public GameObject road_bridgeEnd;

    public GameObject road_temple;

    public GameObject road_templeMiddleDeco;

    public GameObject road_templeFullDeco;

    public GameObject road_templeHighPillar;

    public GameObject road_templeT;

    public GameObject road_templeRight;

    public GameObject road_templeLeft;

    public GameObject road_templeStart;

    public GameObject road_templeEdgeEnd;

    public GameObject road_templeEdge;

    public GameObject road_templeCutter;

    public GameObject road_templeEdgeStart;

    public GameObject road_wood;

    public GameObject road_woodStart;

    public GameObject road_woodTurnT;

    /// <summary>
    /// Pool that randomDecoration draws from with equal odds. It is filled in Start after
    /// initTempleMap, which is still before any Update can build a block.
    /// </summary>
    private GameObject[] allDecos;

    /// <summary>
    /// Prefab that createCoins clones three times per cell; each clone gets a CoinController.
    /// </summary>
    public GameObject coin;

    /// <summary>
    /// Vertical offset that sets stone, bridge and wood pieces apart from temple pieces.
    /// createCellRotate applies it by material, and the wood and bridge T pieces and wood piles add
    /// it directly.
    /// </summary>
    public static readonly float stoneWoodY = -3f;

    /// <summary>
    /// Source of the game status and of the runner's current block, which set the generation and
    /// cleanup windows.
    /// </summary>
    private RunnerController runnerController;

    /// <summary>
    /// Asked to add powerups to each road block it is given, and to remove them when a block is
    /// deleted.
    /// </summary>
    private PowerupController powerupController;

    /// <summary>
    /// Running length of the laid track. createCellRotate adds 5 per cell, and each new Block is
    /// created with the current value. T junctions save and restore it around the branches.
    /// </summary>
    private int totalLength;

    /// <summary>
    /// Hold totalLength at the ends of the left and right branches of the latest T; chooseAfterT
    /// copies the chosen one back into totalLength.
    /// </summary>
    private int totalLengthLeft;

    private int totalLengthRight;

    /// <summary>
    /// Selects which generator generateMap calls. Only the material transitions in generateMap
    /// change it.
    /// </summary>
    private BlockMaterial currentMaterial;

    /// <summary>
    /// Type of the next block to build. Each generator sets it after building, so a road is always
    /// followed by one trap or turn, and that block by a road.
    /// </summary>
    private BlockType currentType;

    /// <summary>
    /// Set once a T junction's branches are built. generateMap adds nothing while it is true, and
    /// chooseAfterT clears it.
    /// </summary>
    private bool stopForT;

    private BlockDirection currentDirection;

    /// <summary>
    /// Where the next cell goes. createCellRotate moves it one step per cell, and sideways on turn
    /// cells.
    /// </summary>
    private Vector3 currentPosition;

    /// <summary>
    /// End points of the two branches of the latest T, kept so chooseAfterT can resume building
    /// from the chosen one.
    /// </summary>
    private Vector3 currentLeftPosition;

    private Vector3 currentRightPosition;

    private System.Random random;

    /// <summary>
    /// Length built since the last material change. generateMap compares it with
    /// materialChangeLength and resets it to 0 on each change.
    /// </summary>
    private int materialLength;

    /// <summary>
    /// Length built since the last turn. Once it reaches straightChangeLength, the next non-road
    /// block is a turn.
    /// </summary>
    private int straightLength;

    private int materialChangeLength;

    /// <summary>
    /// Drawn as 30 to 69 while it is zero. Nothing in this class sets it back to zero, so the first
    /// draw stays in use.
    /// </summary>
    private int straightChangeLength;

    /// <summary>
    /// Blocks of the track the runner follows, keyed by block index. destroyBlocks expects every
    /// key from startBlockIndex upward to be present.
    /// </summary>
    public Dictionary<int, Block> blocks;

    /// <summary>
    /// Left-branch blocks of a T, stored under the same indices as the right-branch blocks in
    /// blocks. After a left choice this holds the unchosen right branch instead. destroyBlocks
    /// clears matching indices here too.
    /// </summary>
    public Dictionary<int, Block> blocksLeft;

    /// <summary>
    /// Lowest index still kept in blocks. destroyBlocks deletes from here up to two blocks behind
    /// the runner.
    /// </summary>
    private int startBlockIndex;

    /// <summary>
    /// Index of the block the last generator returned. generateMap uses it to measure how far the
    /// track reaches ahead of the runner.
    /// </summary>
    private int endBlockIndex;

    /// <summary>
    /// Nine entries picked with equal odds. Edge builders cover two entries and foot builders four,
    /// so the temple trap builders run with odds of 1/9 gap, 2/9 edge, 4/9 foot, 1/9 head and 1/9
    /// cutter.
    /// </summary>
    private List<BlockType> straightTrap;

    /// <summary>
    /// Left, right and T are picked with equal odds. Each turn builder then rolls its own shape, so
    /// this pick only marks that a turn comes next.
    /// </summary>
    private List<BlockType> turnTrap;

    private void Start()
    {
        // initTempleMap runs first. allDecos is filled afterwards, but still before the first
        // Update, so the first decoration already finds it.
        this.initTempleMap();
        this.allDecos = new GameObject[]
        {
            this.ruin02_templePillar,
            this.ruin03_templeStone,
            this.ruin04_templeStoneGrass,
            this.tree_single,
            this.tree_multiple,
            this.tree_stoneRoot
        };
    }

    private void Update()
    {
        // Nothing is built or cleaned up while the game is over or paused. Otherwise generateMap
        // runs every frame and performs at most one generation step per call.
        if (this.runnerController.gameStatus == GameStatus.over || this.runnerController.gameStatus == GameStatus.pause)
        {
            return;
        }
        this.generateMap();
    }

    /// <summary>
    /// Resets all generation state. The runner is found by tag and must carry both RunnerController
    /// and PowerupController. The track starts at (0, 0, 5), heading north, with a temple road.
    /// </summary>
    private void initTempleMap()
    {
        GameObject runner = GameObject.FindGameObjectWithTag(Constants.Runner_tag);
        this.runnerController = runner.GetComponent<RunnerController>();
        this.powerupController = runner.GetComponent<PowerupController>();
        this.totalLength = 0;
        this.totalLengthLeft = 0;
        this.totalLengthRight = 0;
        this.currentMaterial = BlockMaterial.temple;
        this.currentType = BlockType.road;
        this.stopForT = false;
        this.currentDirection = BlockDirection.north;
        this.currentPosition = new Vector3(0f, 0f, 5f);
        this.currentLeftPosition = Vector3.zero;
        this.currentRightPosition = Vector3.zero;
        this.random = new System.Random();
        this.materialLength = 0;
        this.straightLength = 0;
        this.materialChangeLength = 0;
        this.straightChangeLength = 0;
        this.blocks = new Dictionary<int, Block>();
        this.blocksLeft = new Dictionary<int, Block>();
        this.startBlockIndex = 0;
        this.endBlockIndex = 0;
        // The two edge and four foot variants share builders, so listing each of them raises the
        // odds of those builders.
        BlockType[] collection = new BlockType[]
        {
            BlockType.gap,
            BlockType.leftEdge,
            BlockType.rightEdge,
            BlockType.leftWoodFoot,
            BlockType.rightWoodFoot,
            BlockType.woodFoot,
            BlockType.stoneFoot,
            BlockType.head,
            BlockType.spinCut
        };
        this.straightTrap = new List<BlockType>();
        this.straightTrap.AddRange(collection);
        this.turnTrap = new List<BlockType>();
        this.turnTrap.Add(BlockType.left);
        this.turnTrap.Add(BlockType.right);
        this.turnTrap.Add(BlockType.T);
    }

    public void generateMap()
    {
        // Cleanup runs before the limit check, so blocks the runner has passed are removed even on
        // frames that build nothing.
        this.destroyBlocks();
        // && binds tighter than ||, so this reads: (runner known and ten or more blocks behind the
        // end) or more than twelve blocks held. Before the runner has a block, only the count
        // limit applies. Example: runner on index 20 with endBlockIndex 30 returns here.
        if (this.runnerController.runnerBlock != null && this.endBlockIndex - this.runnerController.runnerBlock.index >= 10 || this.blocks.Count > 12)
        {
            return;
        }
        // After a T, nothing is built until chooseAfterT picks a branch.
        if (this.stopForT)
        {
            return;
        }
        if (this.currentMaterial == BlockMaterial.temple)
        {
            this.generateTemple();
        }
        else if (this.currentMaterial == BlockMaterial.stone)
        {
            this.generateStone();
        }
        else
        {
            this.generateWood();
        }
        // The threshold is drawn only while it is zero, and again after each change. Temple runs
        // get 700 to 899 units; wood and stone get 300 to 499.
        if (this.materialChangeLength == 0)
        {
            if (this.currentMaterial == BlockMaterial.temple)
            {
                this.materialChangeLength = (int)(700.0 + 200.0 * this.random.NextDouble());
            }
            else
            {
                this.materialChangeLength = (int)(300.0 + 200.0 * this.random.NextDouble());
            }
        }
        // A change happens only when the planned next block is a trap or turn, which the
        // transition block then replaces, and never while a T waits. Example: with a threshold of
        // 750 and materialLength 760 after a road that planned a gap, a transition is built
        // instead of the gap.
        if (this.materialLength >= this.materialChangeLength && this.currentType != BlockType.road && !this.stopForT)
        {
            // Temple moves to wood or to stone bridge with even odds; wood and stone always return
            // to temple.
            if (this.currentMaterial == BlockMaterial.temple)
            {
                if (this.random.NextDouble() > 0.5)
                {
                    this.generateTempleToWood(this.currentPosition, this.currentDirection);
                    this.currentMaterial = BlockMaterial.wood;
                }
                else
                {
                    this.generateTempleToStoneBridge(this.currentPosition, this.currentDirection);
                    this.currentMaterial = BlockMaterial.stone;
                }
            }
            else if (this.currentMaterial == BlockMaterial.wood)
            {
                this.generateWoodToTemple(this.currentPosition, this.currentDirection);
                this.currentMaterial = BlockMaterial.temple;
            }
            else if (this.currentMaterial == BlockMaterial.stone)
            {
                this.generateStoneBridgeToTemple(this.currentPosition, this.currentDirection);
                this.currentMaterial = BlockMaterial.temple;
            }
            // Setting the threshold back to 0 makes the next call draw one suited to the new
            // material. Planning a road after the transition keeps the road/trap alternation.
            this.materialLength = 0;
            this.materialChangeLength = 0;
            this.currentType = BlockType.road;
        }
    }

    /// <summary>
    /// Builds one temple block of the planned type, adds coins and decoration, updates the counters
    /// and plans the next type. Example with a threshold of 45: a road of 15 gives straightLength
    /// 15 and plans a trap; the trap brings it to 30; the next road of 15 brings it to 45, so a
    /// turn is planned.
    /// </summary>
    private void generateTemple()
    {
        Block block;
        if (this.currentType == BlockType.road)
        {
            block = this.generateTempleRoad(this.currentPosition, this.currentDirection);
            // Powerups are offered only on road blocks.
            this.powerupController.generate(block);
            this.straightLength += block.length;
        }
        else if (this.currentType == BlockType.left || this.currentType == BlockType.right || this.currentType == BlockType.T)
        {
            block = this.generateTempleTurn(this.currentPosition, this.currentDirection);
            // A turn restarts the straight count.
            this.straightLength = 0;
        }
        else
        {
            block = this.generateTempleStraightTrap(this.currentPosition, this.currentDirection);
            this.straightLength += block.length;
        }
        this.createCoins(block);
        this.createDecoration(block);
        // For a T, the returned block is the last right-branch road, so the end index follows the
        // right branch.
        this.endBlockIndex = block.index;
        this.materialLength += block.length;
        if (this.straightChangeLength == 0)
        {
            this.straightChangeLength = (int)(30.0 + 40.0 * this.random.NextDouble());
        }
        if (this.currentType == BlockType.road)
        {
            if (this.straightLength >= this.straightChangeLength)
            {
                this.currentType = this.turnTrap[this.random.Next(0, this.turnTrap.Count)];
            }
            else
            {
                this.currentType = this.straightTrap[this.random.Next(0, this.straightTrap.Count)];
            }
        }
        else
        {
            this.currentType = BlockType.road;
        }
    }

    /// <summary>
    /// Dispatches on currentType, so callers must set it first, as generateTempleTurn does for its
    /// branches. Any type outside the nine straight traps throws.
    /// </summary>
    private Block generateTempleStraightTrap(Vector3 position, BlockDirection direction)
    {
        Block result;
        if (this.currentType == BlockType.gap)
        {
            result = this.generateTempleGap(position, direction);
        }
        else if (this.currentType == BlockType.leftEdge || this.currentType == BlockType.rightEdge)
        {
            result = this.generateTempleEdge(position, direction);
        }
        else if (this.currentType == BlockType.leftWoodFoot || this.currentType == BlockType.rightWoodFoot || this.currentType == BlockType.woodFoot || this.currentType == BlockType.stoneFoot)
        {
            result = this.generateTempleFoot(position, direction);
        }
        else if (this.currentType == BlockType.head)
        {
            result = this.generateTempleHead(position, direction);
        }
        else
        {
            if (this.currentType != BlockType.spinCut)
            {
                throw new Exception("error temple block type");
            }
            result = this.generateTempleCutter(position, direction);
        }
        return result;
    }

    /// <summary>
    /// Follows the same cycle as generateTemple. Every wood trap is a gap or a box with even odds,
    /// chosen here whatever non-road type was planned, and the type planned after a road is always
    /// gap.
    /// </summary>
    private void generateWood()
    {
        Block block;
        if (this.currentType == BlockType.road)
        {
            block = this.generateWoodRoad(this.currentPosition, this.currentDirection);
            this.powerupController.generate(block);
            this.straightLength += block.length;
        }
        else if (this.currentType == BlockType.left || this.currentType == BlockType.right || this.currentType == BlockType.T)
        {
            block = this.generateWoodTurn(this.currentPosition, this.currentDirection);
            this.straightLength = 0;
        }
        else
        {
            if (this.random.NextDouble() < 0.5)
            {
                block = this.generateWoodGap(this.currentPosition, this.currentDirection);
            }
            else
            {
                block = this.generateWoodBox(this.currentPosition, this.currentDirection);
            }
            this.straightLength += block.length;
        }
        this.createCoins(block);
        this.createDecoration(block);
        this.endBlockIndex = block.index;
        this.materialLength += block.length;
        if (this.straightChangeLength == 0)
        {
            this.straightChangeLength = (int)(30.0 + 40.0 * this.random.NextDouble());
        }
        if (this.currentType == BlockType.road)
        {
            if (this.straightLength >= this.straightChangeLength)
            {
                this.currentType = this.turnTrap[this.random.Next(0, this.turnTrap.Count)];
            }
            else
            {
                this.currentType = BlockType.gap;
            }
        }
        else
        {
            this.currentType = BlockType.road;
        }
    }

    /// <summary>
    /// A road step builds a bridge road and then a whole stone section through
    /// generateStoneSubRoad. Turns and gaps stay on the bridge and get decoration but no coins.
    /// </summary>
    private void generateStone()
    {
        Block block;
        if (this.currentType == BlockType.road)
        {
            block = this.generateStoneBridgeRoad(this.currentPosition, this.currentDirection);
            this.createCoins(block);
            this.createDecoration(block);
            this.powerupController.generate(block);
            this.straightLength += block.length;
            // block now refers to the section's end block, so endBlockIndex becomes the last stone
            // block. That end block's length counts five times into materialLength (four here, one
            // below): a 10-long end block adds 50. The bridge road and the inner section blocks
            // add nothing.
            block = this.generateStoneSubRoad();
            this.materialLength += block.length * 4;
        }
        else if (this.currentType == BlockType.left || this.currentType == BlockType.right || this.currentType == BlockType.T)
        {
            block = this.generateStoneBridgeTurn(this.currentPosition, this.currentDirection);
            this.straightLength = 0;
            this.createDecoration(block);
        }
        else
        {
            block = this.generateStoneBridgeGap(this.currentPosition, this.currentDirection);
            this.straightLength += block.length;
            this.createDecoration(block);
        }
        this.endBlockIndex = block.index;
        this.materialLength += block.length;
        if (this.straightChangeLength == 0)
        {
            this.straightChangeLength = (int)(30.0 + 40.0 * this.random.NextDouble());
        }
        if (this.currentType == BlockType.road)
        {
            if (this.straightLength >= this.straightChangeLength)
            {
                this.currentType = this.turnTrap[this.random.Next(0, this.turnTrap.Count)];
            }
            else
            {
                this.currentType = BlockType.gap;
            }
        }
        else
        {
            this.currentType = BlockType.road;
        }
    }

    /// <summary>
    /// Resumes generation after a T. The chosen branch's end position and total length, plus the
    /// given direction, become current.
    /// </summary>
    public void chooseAfterT(string turn, BlockDirection direction)
    {
        if (turn == Constants.LEFT)
        {
            this.currentPosition = this.currentLeftPosition;
            this.totalLength = this.totalLengthLeft;
            // The three branch blocks follow the runner's index, so this expects the runner to be
            // on the T block. Swapping each of the three indices puts the left branch in blocks
            // and the right branch in blocksLeft, where destroyBlocks later removes it.
            int index = this.runnerController.runnerBlock.index;
            for (int i = index + 1; i < index + 4; i++)
            {
                Block rightBlock = this.blocks[i];
                this.blocks.Remove(i);
                this.blocks.Add(i, this.blocksLeft[i]);
                this.blocksLeft.Remove(i);
                this.blocksLeft.Add(i, rightBlock);
            }
        }
        else
        {
            // blocks already holds the right branch, so only the position and length change.
            this.currentPosition = this.currentRightPosition;
            this.totalLength = this.totalLengthRight;
        }
        this.currentDirection = direction;
        // Both branches end on a road, so a trap comes next to keep the alternation. The wood and
        // stone generators pick their own trap whatever is planned here.
        if (this.currentMaterial == BlockMaterial.temple)
        {
            this.currentType = this.straightTrap[this.random.Next(0, this.straightTrap.Count)];
        }
        else
        {
            this.currentType = BlockType.gap;
        }
        this.stopForT = false;
    }

    /// <summary>
    /// Decides whether a block gets a row of coins and on which side, then places three coins per
    /// cell.
    /// </summary>
    private void createCoins(Block block)
    {
        BlockDirection direction = block.direction;
        BlockType type = block.type;
        BlockMaterial material = block.material;
        Vector3 sideOffset = Vector3.zero;
        float sideShift = 1.2f;
        bool placeCoins = false;
        if (material == BlockMaterial.stone || material == BlockMaterial.stoneBridge)
        {
            // NextDouble returns values below 1, so every stone and stone-bridge road block gets a
            // centred row.
            if (type == BlockType.road && this.random.NextDouble() < 1.3f)
            {
                placeCoins = true;
            }
        }
        if (material == BlockMaterial.temple || material == BlockMaterial.wood)
        {
            // Temple and wood roads get coins 40% of the time. Of those, 60% shift the row by 1.2
            // tilt units to a random side.
            if (type == BlockType.road && this.random.NextDouble() < 0.4f)
            {
                placeCoins = true;
                if (this.random.NextDouble() > 0.4f)
                {
                    sideOffset = Helper.directionToTilt(direction);
                    if (this.random.NextDouble() < 0.5)
                    {
                        sideOffset *= sideShift;
                    }
                    else
                    {
                        sideOffset *= -sideShift;
                    }
                }
            }
            // Edge blocks get coins half the time. The row shifts negative for leftEdge and
            // positive for rightEdge.
            if ((type == BlockType.leftEdge || type == BlockType.rightEdge) && this.random.NextDouble() < 0.5)
            {
                placeCoins = true;
                sideOffset = Helper.directionToTilt(direction);
                if (type == BlockType.leftEdge)
                {
                    sideOffset *= -sideShift;
                }
                else
                {
                    sideOffset *= sideShift;
                }
            }
        }
        if (placeCoins)
        {
            // Coins step a third of a cell apart, starting a third of a cell before the origin and
            // floating one unit up. Integer division gives three coins per five units of length.
            // Example: a 15-long block gets 9 coins, running from origin minus one step to origin
            // plus seven steps.
            Vector3 coinStep = Helper.directionToOffset(direction) / 3f;
            Vector3 coinPosition = block.origin - Helper.directionToOffset(direction) / 3f;
            int coinCount = block.length / 5 * 3;
            for (int i = 0; i < coinCount; i++)
            {
                GameObject coinObject = UnityEngine.Object.Instantiate(this.coin, coinPosition + Vector3.up + sideOffset, Helper.directionToRotate(direction));
                // Each coin is kept in block.coins so that destroyBlocks can remove it with the
                // block.
                coinObject.AddComponent<CoinController>();
                block.coins.Add(coinObject);
                coinPosition += coinStep;
            }
        }
    }

    /// <summary>
    /// Scatters props around a block: a wide fan around turn blocks, and a few props along both
    /// sides of straight blocks at least two cells (10 units) long. Distances are in steps of
    /// directionToOffset.
    /// </summary>
    private void createDecoration(Block block)
    {
        BlockDirection direction = block.direction;
        BlockType type = block.type;
        Vector3 position = Vector3.zero;
        // For turn blocks, four props go straight ahead at 2.5, 4, 6 and 10 steps (each plus up to
        // one). Four more go to the right and four to the left at growing forward and sideways
        // distances. Each prop has its own chance, and half the time a gate is added.
        if (type == BlockType.left || type == BlockType.right || type == BlockType.T)
        {
            if (this.random.NextDouble() < 0.8)
            {
                position = Helper.directionToOffset(direction);
                this.randomDecoration(block, block.origin + position * (float)(2.5 + this.random.NextDouble()));
            }
            if (this.random.NextDouble() < 0.4)
            {
                position = Helper.directionToOffset(direction);
                this.randomDecoration(block, block.origin + position * (float)(4.0 + this.random.NextDouble()));
            }
            if (this.random.NextDouble() < 0.6)
            {
                position = Helper.directionToOffset(direction);
                this.randomDecoration(block, block.origin + position * (float)(6.0 + this.random.NextDouble()));
            }
            if (this.random.NextDouble() < 0.8)
            {
                position = Helper.directionToOffset(direction);
                this.randomDecoration(block, block.origin + position * (float)(10.0 + this.random.NextDouble()));
            }
            if (this.random.NextDouble() < 0.8)
            {
                position = Helper.directionToOffset(direction);
                Vector3 sidePosition = block.origin + position * (float)(2.5 + this.random.NextDouble());
                sidePosition += Helper.directionToOffset(Helper.turnRight(direction)) * (float)(1.5 + this.random.NextDouble());
                this.randomDecoration(block, sidePosition);
            }
            if (this.random.NextDouble() < 0.6)
            {
                position = Helper.directionToOffset(direction);
                Vector3 sidePosition = block.origin + position * (float)(4.0 + this.random.NextDouble());
                sidePosition += Helper.directionToOffset(Helper.turnRight(direction)) * (float)(2.5 + this.random.NextDouble());
                this.randomDecoration(block, sidePosition);
            }
            if (this.random.NextDouble() < 0.6)
            {
                position = Helper.directionToOffset(direction);
                Vector3 sidePosition = block.origin + position * (float)(6.0 + this.random.NextDouble());
                sidePosition += Helper.directionToOffset(Helper.turnRight(direction)) * (float)(4.0 + this.random.NextDouble());
                this.randomDecoration(block, sidePosition);
            }
            if (this.random.NextDouble() < 0.8)
            {
                position = Helper.directionToOffset(direction);
                Vector3 sidePosition = block.origin + position * (float)(9.0 + this.random.NextDouble());
                sidePosition += Helper.directionToOffset(Helper.turnRight(direction)) * (float)(3.0 + this.random.NextDouble());
                this.randomDecoration(block, sidePosition);
            }
            if (this.random.NextDouble() < 0.8)
            {
                position = Helper.directionToOffset(direction);
                Vector3 sidePosition = block.origin + position * (float)(2.5 + this.random.NextDouble());
                sidePosition += Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(1.5 + this.random.NextDouble());
                this.randomDecoration(block, sidePosition);
            }
            if (this.random.NextDouble() < 0.6)
            {
                position = Helper.directionToOffset(direction);
                Vector3 sidePosition = block.origin + position * (float)(4.0 + this.random.NextDouble());
                sidePosition += Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(2.5 + this.random.NextDouble());
                this.randomDecoration(block, sidePosition);
            }
            if (this.random.NextDouble() < 0.6)
            {
                position = Helper.directionToOffset(direction);
                Vector3 sidePosition = block.origin + position * (float)(6.0 + this.random.NextDouble());
                sidePosition += Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(4.0 + this.random.NextDouble());
                this.randomDecoration(block, sidePosition);
            }
            if (this.random.NextDouble() < 0.8)
            {
                position = Helper.directionToOffset(direction);
                Vector3 sidePosition = block.origin + position * (float)(9.0 + this.random.NextDouble());
                sidePosition += Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(3.0 + this.random.NextDouble());
                this.randomDecoration(block, sidePosition);
            }
            if (this.random.NextDouble() < 0.5)
            {
                position = Helper.directionToOffset(direction);
                Vector3 gatePosition = block.origin + position * (float)(5.0 + this.random.NextDouble());
                // The gate sits at ground height, unlike randomDecoration props, which are moved
                // to y = -5.
                gatePosition.y = 0f;
                GameObject gate = UnityEngine.Object.Instantiate(this.ruin01_temleGate, gatePosition, Helper.decoRotation(block.direction));
                gate.transform.localScale = Vector3.one * 1.5f;
                block.decos.Add(gate);
            }
        }
        else if (block.length >= 10)
        {
            // By default, props shift back along the track by a tenth of the block length: -1.5
            // steps for a 15-long block. If the previous block is a turn, they shift forward by a
            // fifth (+3). If only the block before that is a turn, they shift forward by a tenth
            // (+1.5).
            Vector3 alongOffset = -Helper.directionToOffset(direction) * block.length / 10f;
            if (this.blocks.ContainsKey(block.index - 1) && Helper.isTurnBlock(this.blocks[block.index - 1].type))
            {
                alongOffset = Helper.directionToOffset(direction) * block.length / 5f;
            }
            else if (this.blocks.ContainsKey(block.index - 2) && Helper.isTurnBlock(this.blocks[block.index - 2].type))
            {
                alongOffset = Helper.directionToOffset(direction) * block.length / 10f;
            }
            // Three props per side sit 2 to 3, 3.5 to 4.5 and 5 to 6 steps out. Each has its own
            // chance and a random shift of up to one step forward or back.
            if (this.random.NextDouble() < 0.8)
            {
                position = block.origin + Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(2.0 + this.random.NextDouble()) + alongOffset;
                position += ((this.random.NextDouble() >= 0.5) ? (Helper.directionToOffset(direction) * (float)this.random.NextDouble() * -1f) : (Helper.directionToOffset(direction) * (float)this.random.NextDouble()));
                this.randomDecoration(block, position);
            }
            if (this.random.NextDouble() < 0.4)
            {
                position = block.origin + Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(3.5 + this.random.NextDouble()) + alongOffset;
                position += ((this.random.NextDouble() >= 0.5) ? (Helper.directionToOffset(direction) * (float)this.random.NextDouble() * -1f) : (Helper.directionToOffset(direction) * (float)this.random.NextDouble()));
                this.randomDecoration(block, position);
            }
            if (this.random.NextDouble() < 0.6)
            {
                position = block.origin + Helper.directionToOffset(Helper.turnLeft(direction)) * (float)(5.0 + this.random.NextDouble()) + alongOffset;
                position += ((this.random.NextDouble() >= 0.5) ? (Helper.directionToOffset(direction) * (float)this.random.NextDouble() * -1f) : (Helper.directionToOffset(direction) * (float)this.random.NextDouble()));
                this.randomDecoration(block, position);
            }
            if (this.random.NextDouble() < 0.8)
            {
                position = block.origin + Helper.directionToOffset(Helper.turnRight(direction)) * (float)(2.0 + this.random.NextDouble()) + alongOffset;
                position += ((this.random.NextDouble() >= 0.5) ? (Helper.directionToOffset(direction) * (float)this.random.NextDouble() * -1f) : (Helper.directionToOffset(direction) * (float)this.random.NextDouble()));
                this.randomDecoration(block, position);
            }
            if (this.random.NextDouble() < 0.4)
            {
                position = block.origin + Helper.directionToOffset(Helper.turnRight(direction)) * (float)(3.5 + this.random.NextDouble()) + alongOffset;
                position += ((this.random.NextDouble() >= 0.5) ? (Helper.directionToOffset(direction) * (float)this.random.NextDouble() * -1f) : (Helper.directionToOffset(direction) * (float)this.random.NextDouble()));
                this.randomDecoration(block, position);
            }
            if (this.random.NextDouble() < 0.6)
            {
                position = block.origin + Helper.directionToOffset(Helper.turnRight(direction)) * (float)(5.0 + this.random.NextDouble()) + alongOffset;
                position += ((this.random.NextDouble() >= 0.5) ? (Helper.directionToOffset(direction) * (float)this.random.NextDouble() * -1f) : (Helper.directionToOffset(direction) * (float)this.random.NextDouble()));
                this.randomDecoration(block, position);
            }
        }
    }

    /// <summary>
    /// Picks a prop from allDecos with equal odds, moves it to y = -5 whatever height the caller
    /// gave, and scales it 1 to 2 times. Storing it in block.decos ties its lifetime to the block.
    /// </summary>
    private void randomDecoration(Block block, Vector3 position)
    {
        position.y = -5f;
        GameObject deco = UnityEngine.Object.Instantiate(this.allDecos[this.random.Next(0, this.allDecos.Length)], position, Helper.decoRotation(block.direction));
        deco.transform.localScale = Vector3.one * (float)(1.0 + this.random.NextDouble());
        block.decos.Add(deco);
    }

    /// <summary>
    /// Deletes every block more than two indices behind the runner, with its cells, coins,
    /// decorations and powerups, plus the blocksLeft entry under the same index. Example:
    /// startBlockIndex 5 and runner on 10 give keepFrom 8, so blocks 5, 6 and 7 go and
    /// startBlockIndex becomes 8. Each index in that range must exist in blocks, or the lookup
    /// throws.
    /// </summary>
    private void destroyBlocks()
    {
        // Nothing is deleted until the runner is at least three indices past startBlockIndex.
        if (this.runnerController.runnerBlock != null && this.runnerController.runnerBlock.index - this.startBlockIndex > 2)
        {
            int keepFrom = this.runnerController.runnerBlock.index - 2;
            for (int i = this.startBlockIndex; i < keepFrom; i++)
            {
                this.powerupController.destroy(this.blocks[i]);
                foreach (GameObject cell in this.blocks[i].cells)
                {
                    UnityEngine.Object.Destroy(cell);
                }

                foreach (GameObject coinObject in this.blocks[i].coins)
                {
                    // Unity's overloaded null check is true for objects already destroyed, so such
                    // coins and props are skipped.
                    if (coinObject != null)
                    {
                        UnityEngine.Object.Destroy(coinObject);
                    }
                }

                foreach (GameObject deco in this.blocks[i].decos)
                {
                    if (deco != null)
                    {
                        UnityEngine.Object.Destroy(deco);
                    }
                }
                this.blocks.Remove(i);
                if (this.blocksLeft.ContainsKey(i))
                {
                    this.powerupController.destroy(this.blocksLeft[i]);
                    foreach (GameObject cell in this.blocksLeft[i].cells)
                    {
                        UnityEngine.Object.Destroy(cell);
                    }
                    foreach (GameObject coinObject in this.blocksLeft[i].coins)
                    {
                        if (coinObject != null)
                        {
                            UnityEngine.Object.Destroy(coinObject);
                        }
                    }
                    foreach (GameObject deco in this.blocksLeft[i].decos)
                    {
                        if (deco != null)
                        {
                            UnityEngine.Object.Destroy(deco);
                        }
                    }
                    this.blocksLeft.Remove(i);
                }
            }
            this.startBlockIndex = keepFrom;
        }
    }

    /// <summary>
    /// Looks up one object tagged "start" and destroys it; only that single found object is
    /// removed.
    /// </summary>
    public void destroyStartBlocks()
    {
        GameObject start = GameObject.FindGameObjectWithTag("start");
        UnityEngine.Object.Destroy(start);
    }

    /// <summary>
    /// Lays one or two plain cells, then a last cell. The last cell is plain for rolls up to 0.6,
    /// middle-deco from 0.6 to 0.8, and full-deco above. The block is 10 or 15 long.
    /// </summary>
    private Block generateTempleRoad(Vector3 position, BlockDirection direction)
    {
        // Each builder registers its block in blocks at once; T branches move their blocks to
        // blocksLeft afterwards.
        Block block = new Block(BlockMaterial.temple, BlockType.road, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        int plainCells = this.random.Next(1, 3);
        for (int i = 0; i < plainCells; i++)
        {
            this.createCell(block, this.road_temple, this.currentPosition, direction);
        }
        double r = this.random.NextDouble();
        GameObject model = this.road_temple;
        if (r > 0.6)
        {
            if (r < 0.8)
            {
                model = this.road_templeMiddleDeco;
            }
            else
            {
                model = this.road_templeFullDeco;
            }
        }
        this.createCell(block, model, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// Three cells, always 15 long: a start piece turned back, an empty cell that only advances
    /// position and length, and a start piece facing forward.
    /// </summary>
    private Block generateTempleGap(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.temple, BlockType.gap, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        this.createCellOpposite(block, this.road_templeStart, this.currentPosition, direction);
        this.createCell(block, null, this.currentPosition, direction);
        this.createCell(block, this.road_templeStart, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// Even odds between a right and a left edge. Both use an edge start, one to four edge pieces
    /// and an edge end, so they are 15 to 30 long. The right edge uses the same pieces turned 180°
    /// and laid in reverse order.
    /// </summary>
    private Block generateTempleEdge(Vector3 position, BlockDirection direction)
    {
        Block block;
        double r = this.random.NextDouble();
        if (r < 0.5)
        {
            block = new Block(BlockMaterial.temple, BlockType.rightEdge, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            this.createCellOpposite(block, this.road_templeEdgeEnd, this.currentPosition, direction);
            int middleCells = this.random.Next(1, 5);
            while (middleCells-- > 0)
            {
                this.createCellOpposite(block, this.road_templeEdge, this.currentPosition, direction);
            }
            this.createCellOpposite(block, this.road_templeEdgeStart, this.currentPosition, direction);
        }
        else
        {
            block = new Block(BlockMaterial.temple, BlockType.leftEdge, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            this.createCell(block, this.road_templeEdgeStart, this.currentPosition, direction);
            int middleCells = this.random.Next(1, 5);
            while (middleCells-- > 0)
            {
                this.createCell(block, this.road_templeEdge, this.currentPosition, direction);
            }
            this.createCell(block, this.road_templeEdgeEnd, this.currentPosition, direction);
        }
        return block;
    }

    /// <summary>
    /// Splits the roll into stone block 30%, left half log 20%, right half log 20% and full log
    /// 30%. The trap is placed at the current position before createCell lays the single road cell
    /// beneath it, so each block is 5 long.
    /// </summary>
    private Block generateTempleFoot(Vector3 position, BlockDirection direction)
    {
        Block block;
        double r = this.random.NextDouble();
        if (r < 0.3)
        {
            block = new Block(BlockMaterial.temple, BlockType.stoneFoot, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            GameObject trap = UnityEngine.Object.Instantiate(this.trap_templeBlock, this.currentPosition, Helper.directionToRotate(direction));
            block.cells.Add(trap);
            this.createCell(block, this.road_temple, this.currentPosition, direction);
        }
        else if (r < 0.5)
        {
            block = new Block(BlockMaterial.temple, BlockType.leftWoodFoot, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            // The left half log sits half a step to the left, facing back; the right variant uses
            // a right offset and faces forward.
            Vector3 halfOffset = Helper.directionToOffset(Helper.turnLeft(direction)) / 2f;
            GameObject trap = UnityEngine.Object.Instantiate(this.trap_woodFootHalf, this.currentPosition + halfOffset, Helper.directionToRotate(Helper.oppositeDirection(direction)));
            block.cells.Add(trap);
            this.createCell(block, this.road_temple, this.currentPosition, direction);
        }
        else if (r < 0.7)
        {
            block = new Block(BlockMaterial.temple, BlockType.rightWoodFoot, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            Vector3 halfOffset = Helper.directionToOffset(Helper.turnRight(direction)) / 2f;
            GameObject trap = UnityEngine.Object.Instantiate(this.trap_woodFootHalf, this.currentPosition + halfOffset, Helper.directionToRotate(direction));
            block.cells.Add(trap);
            this.createCell(block, this.road_temple, this.currentPosition, direction);
        }
        else
        {
            block = new Block(BlockMaterial.temple, BlockType.woodFoot, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            // The full log sits a fifth of a step forward facing forward, or a sixth of a step
            // back (a fifth divided by 1.2) facing back.
            Vector3 footOffset = Helper.directionToOffset(direction) / 5f;
            if (this.random.NextDouble() < 0.5)
            {
                GameObject trap = UnityEngine.Object.Instantiate(this.trap_woodFoot, this.currentPosition + footOffset, Helper.directionToRotate(direction));
                block.cells.Add(trap);
            }
            else
            {
                GameObject trap = UnityEngine.Object.Instantiate(this.trap_woodFoot, this.currentPosition - footOffset / 1.2f, Helper.directionToRotate(Helper.oppositeDirection(direction)));
                block.cells.Add(trap);
            }
            this.createCell(block, this.road_temple, this.currentPosition, direction);
        }
        return block;
    }

    /// <summary>
    /// One road cell with the head trap on it, turned to face back along the track.
    /// </summary>
    private Block generateTempleHead(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.temple, BlockType.head, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        GameObject trap = UnityEngine.Object.Instantiate(this.trap_woodHead, this.currentPosition, Helper.directionToRotate(Helper.oppositeDirection(direction)));
        block.cells.Add(trap);
        this.createCell(block, this.road_temple, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// The vertical cutter is lowered 0.5 and spun by an added CutterRotate. It is stored in cells,
    /// so destroyBlocks removes it with the block.
    /// </summary>
    private Block generateTempleCutter(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.temple, BlockType.spinCut, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        GameObject cutter = UnityEngine.Object.Instantiate(this.trap_cutterV, this.currentPosition + new Vector3 (0f, -0.5f, 0f), Helper.directionToRotate(direction));
        cutter.AddComponent<CutterRotate>();
        block.cells.Add(cutter);
        this.createCell(block, this.road_templeCutter, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// Picks left, right or T with roughly equal odds from its own roll. A left or right block is
    /// one cell, and createCellRotate turns currentPosition and currentDirection because of the
    /// block type.
    /// </summary>
    private Block generateTempleTurn(Vector3 position, BlockDirection direction)
    {
        Block block;
        double r = this.random.NextDouble();
        if (r < 0.33)
        {
            block = new Block(BlockMaterial.temple, BlockType.left, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            this.currentType = BlockType.left;
            this.createCell(block, this.road_templeLeft, this.currentPosition, direction);
        }
        else if (r < 0.66)
        {
            block = new Block(BlockMaterial.temple, BlockType.right, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            this.currentType = BlockType.right;
            this.createCell(block, this.road_templeRight, this.currentPosition, direction);
        }
        else
        {
            block = new Block(BlockMaterial.temple, BlockType.T, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            this.currentType = BlockType.T;
            // The T piece is instantiated directly, so the position does not advance; its 5 units
            // of length are added by hand below. Its decoration is added before any branch exists.
            GameObject tCell = UnityEngine.Object.Instantiate(this.road_templeT, this.currentPosition, Helper.directionToRotate(direction));
            block.cells.Add(tCell);
            this.createDecoration(block);
            this.totalLength += 5;
            block.length += 5;
            // Saving the index counter and the length lets the right branch be built from the same
            // starting numbers as the left one. Both branches then share indices, which the
            // index-for-index swap in chooseAfterT relies on.
            int branchIndex = Block.currentIndex;
            int branchLength = this.totalLength;
            // Each branch starts one step to the side of the T and is built as road, straight
            // trap, road.
            Vector3 leftStart = this.currentPosition + Helper.directionToOffset(Helper.turnLeft(direction));
            Vector3 rightStart = this.currentPosition + Helper.directionToOffset(Helper.turnRight(direction));
            this.currentPosition = leftStart;
            this.currentType = BlockType.road;
            block = this.generateTempleRoad(this.currentPosition, Helper.turnLeft(direction));
            this.createDecoration(block);
            // Each left block is moved out of blocks into blocksLeft under the same key.
            this.blocksLeft.Add(block.index, block);
            this.blocks.Remove(block.index);
            this.currentType = this.straightTrap[this.random.Next(0, this.straightTrap.Count)];
            block = this.generateTempleStraightTrap(this.currentPosition, Helper.turnLeft(direction));
            this.createDecoration(block);
            this.blocksLeft.Add(block.index, block);
            this.blocks.Remove(block.index);
            block = this.generateTempleRoad(this.currentPosition, Helper.turnLeft(direction));
            this.createDecoration(block);
            this.blocksLeft.Add(block.index, block);
            this.blocks.Remove(block.index);
            this.currentLeftPosition = this.currentPosition;
            this.totalLengthLeft = this.totalLength;
            this.currentPosition = rightStart;
            Block.currentIndex = branchIndex;
            this.totalLength = branchLength;
            this.currentType = BlockType.road;
            block = this.generateTempleRoad(this.currentPosition, Helper.turnRight(direction));
            this.createDecoration(block);
            this.currentType = this.straightTrap[this.random.Next(0, this.straightTrap.Count)];
            block = this.generateTempleStraightTrap(this.currentPosition, Helper.turnRight(direction));
            this.createDecoration(block);
            block = this.generateTempleRoad(this.currentPosition, Helper.turnRight(direction));
            this.createDecoration(block);
            // currentDirection is left unchanged here; chooseAfterT supplies the new one.
            this.currentRightPosition = this.currentPosition;
            this.totalLengthRight = this.totalLength;
            // Generation pauses until chooseAfterT. The returned block is the last right-branch
            // road, which the caller uses for endBlockIndex.
            this.stopForT = true;
        }
        return block;
    }

    /// <summary>
    /// Two or three wood cells, so 10 or 15 long.
    /// </summary>
    private Block generateWoodRoad(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.wood, BlockType.road, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        int cellCount = this.random.Next(2, 4);
        for (int i = 0; i < cellCount; i++)
        {
            this.createCell(block, this.road_wood, this.currentPosition, direction);
        }
        return block;
    }

    /// <summary>
    /// Same structure as generateTempleTurn, with the wood T piece for all three shapes. Left and
    /// right turns add a wood pile half a step to the side opposite the turn, lowered by 1 plus
    /// stoneWoodY, 4 units in all. Each branch is road, gap, road.
    /// </summary>
    private Block generateWoodTurn(Vector3 position, BlockDirection direction)
    {
        Block block;
        double r = this.random.NextDouble();
        if (r < 0.33)
        {
            block = new Block(BlockMaterial.wood, BlockType.left, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            this.currentType = BlockType.left;
            Vector3 pileOffset = Helper.directionToOffset(Helper.turnRight(direction)) / 2f + new Vector3(0f, -2f, 0f) / 2f + Vector3.up * TempleMap.stoneWoodY;
            GameObject pile = UnityEngine.Object.Instantiate(this.woodPile, this.currentPosition + pileOffset, Helper.directionToRotate(direction));
            block.cells.Add(pile);
            this.createCell(block, this.road_woodTurnT, this.currentPosition, direction);
        }
        else if (r < 0.66)
        {
            block = new Block(BlockMaterial.wood, BlockType.right, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            this.currentType = BlockType.right;
            Vector3 pileOffset = Helper.directionToOffset(Helper.turnLeft(direction)) / 2f + new Vector3(0f, -2f, 0f) / 2f + Vector3.up * TempleMap.stoneWoodY;
            GameObject pile = UnityEngine.Object.Instantiate(this.woodPile, this.currentPosition + pileOffset, Helper.directionToRotate(direction));
            block.cells.Add(pile);
            this.createCell(block, this.road_woodTurnT, this.currentPosition, direction);
        }
        else
        {
            block = new Block(BlockMaterial.wood, BlockType.T, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            this.currentType = BlockType.T;
            // The T cell bypasses createCellRotate, so it is lowered by stoneWoodY here.
            GameObject tCell = UnityEngine.Object.Instantiate(this.road_woodTurnT, this.currentPosition + Vector3.up * TempleMap.stoneWoodY, Helper.directionToRotate(direction));
            block.cells.Add(tCell);
            this.createDecoration(block);
            this.totalLength += 5;
            block.length += 5;
            int branchIndex = Block.currentIndex;
            int branchLength = this.totalLength;
            Vector3 leftStart = this.currentPosition + Helper.directionToOffset(Helper.turnLeft(direction));
            Vector3 rightStart = this.currentPosition + Helper.directionToOffset(Helper.turnRight(direction));
            this.currentPosition = leftStart;
            this.currentType = BlockType.road;
            block = this.generateWoodRoad(this.currentPosition, Helper.turnLeft(direction));
            this.createDecoration(block);
            this.blocksLeft.Add(block.index, block);
            this.blocks.Remove(block.index);
            block = this.generateWoodGap(this.currentPosition, Helper.turnLeft(direction));
            this.createDecoration(block);
            this.blocksLeft.Add(block.index, block);
            this.blocks.Remove(block.index);
            block = this.generateWoodRoad(this.currentPosition, Helper.turnLeft(direction));
            this.createDecoration(block);
            this.blocksLeft.Add(block.index, block);
            this.blocks.Remove(block.index);
            this.currentLeftPosition = this.currentPosition;
            this.totalLengthLeft = this.totalLength;
            this.currentPosition = rightStart;
            Block.currentIndex = branchIndex;
            this.totalLength = branchLength;
            this.currentType = BlockType.road;
            block = this.generateWoodRoad(this.currentPosition, Helper.turnRight(direction));
            this.createDecoration(block);
            block = this.generateWoodGap(this.currentPosition, Helper.turnRight(direction));
            this.createDecoration(block);
            block = this.generateWoodRoad(this.currentPosition, Helper.turnRight(direction));
            this.createDecoration(block);
            this.currentRightPosition = this.currentPosition;
            this.totalLengthRight = this.totalLength;
            this.stopForT = true;
        }
        return block;
    }

    /// <summary>
    /// Like the temple gap but with wood start pieces. createCellRotate lowers them by stoneWoodY
    /// because the block is wood.
    /// </summary>
    private Block generateWoodGap(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.wood, BlockType.gap, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        this.createCellOpposite(block, this.road_woodStart, this.currentPosition, direction);
        this.createCell(block, null, this.currentPosition, direction);
        this.createCell(block, this.road_woodStart, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// Three wood cells, the first turned back. The box is placed after the first cell, so it sits
    /// on the second, 3.2 below. It has a fixed 60° yaw that ignores the track direction and is
    /// scaled 2.5.
    /// </summary>
    private Block generateWoodBox(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.wood, BlockType.boxOnWood, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        this.createCellOpposite(block, this.road_wood, this.currentPosition, direction);
        GameObject box = UnityEngine.Object.Instantiate(this.trap_box, this.currentPosition - Vector3.up * 3.2f, Quaternion.Euler(0f, 60f, 0f));
        box.transform.localScale = Vector3.one * 2.5f;
        block.cells.Add(box);
        this.createCell(block, this.road_wood, this.currentPosition, direction);
        this.createCell(block, this.road_wood, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// Opens a stone section with a bridge-to-stone piece and zero or one stone cell, so 5 or 10
    /// long.
    /// </summary>
    private Block generateStoneRoadStart(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.stone, BlockType.road, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        this.createCell(block, this.road_stoneToBridge, this.currentPosition, direction);
        int cellCount = this.random.Next(0, 2);
        for (int i = 0; i < cellCount; i++)
        {
            this.createCell(block, this.road_stone, this.currentPosition, direction);
        }
        return block;
    }

    /// <summary>
    /// One or two stone cells.
    /// </summary>
    private Block generateStoneRoad(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.stone, BlockType.road, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        int cellCount = this.random.Next(1, 3);
        for (int i = 0; i < cellCount; i++)
        {
            this.createCell(block, this.road_stone, this.currentPosition, direction);
        }
        return block;
    }

    /// <summary>
    /// Zero or one stone cell, then the bridge-to-stone piece turned back, closing the section.
    /// </summary>
    private Block generateStoneRoadEnd(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.stone, BlockType.road, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        int cellCount = this.random.Next(0, 2);
        for (int i = 0; i < cellCount; i++)
        {
            this.createCell(block, this.road_stone, this.currentPosition, direction);
        }
        this.createCellOpposite(block, this.road_stoneToBridge, this.currentPosition, direction);
        return block;
    }

    private Block generateStoneGap(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.stone, BlockType.gap, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        this.createCellOpposite(block, this.road_stoneStart, this.currentPosition, direction);
        this.createCell(block, null, this.currentPosition, direction);
        this.createCell(block, this.road_stoneStart, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// Three stone cells, the first turned back. The archway sits on the second cell, 6 below,
    /// scaled 4.5, and is kept in cells so it is removed with the block.
    /// </summary>
    private Block generateStoneArchway(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.stone, BlockType.stoneArchway, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        this.createCellOpposite(block, this.road_stone, this.currentPosition, direction);
        GameObject archway = UnityEngine.Object.Instantiate(this.trap_archway, this.currentPosition - Vector3.up * 6f, Helper.directionToRotate(block.direction));
        archway.transform.localScale = new Vector3(4.5f, 4.5f, 4.5f);
        block.cells.Add(archway);
        this.createCell(block, this.road_stone, this.currentPosition, direction);
        this.createCell(block, this.road_stone, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// Builds a stone section in the current direction: a start block, zero to two pairs of (gap or
    /// archway with even odds, then a road), and an end block. Only the inner roads get coins and
    /// decoration here. The end block is returned for the caller's length and index bookkeeping.
    /// </summary>
    private Block generateStoneSubRoad()
    {
        this.generateStoneRoadStart(this.currentPosition, this.currentDirection);
        int pairs = this.random.Next(0, 3);
        for (int i = 0; i < pairs; i++)
        {
            if (this.random.NextDouble() < 0.5)
            {
                this.generateStoneGap(this.currentPosition, this.currentDirection);
            }
            else
            {
                this.generateStoneArchway(this.currentPosition, this.currentDirection);
            }
            Block block = this.generateStoneRoad(this.currentPosition, this.currentDirection);
            this.createCoins(block);
            this.createDecoration(block);
        }
        return this.generateStoneRoadEnd(this.currentPosition, this.currentDirection);
    }

    /// <summary>
    /// A bridge end facing forward, an empty cell, then a bridge end turned back; the facing is the
    /// reverse of the temple gap's.
    /// </summary>
    private Block generateStoneBridgeGap(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.stoneBridge, BlockType.gap, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        this.createCell(block, this.road_bridgeEnd, this.currentPosition, direction);
        this.createCell(block, null, this.currentPosition, direction);
        this.createCellOpposite(block, this.road_bridgeEnd, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// Two or three bridge cells, so 10 or 15 long.
    /// </summary>
    private Block generateStoneBridgeRoad(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.stoneBridge, BlockType.road, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        int cellCount = this.random.Next(2, 4);
        for (int i = 0; i < cellCount; i++)
        {
            this.createCell(block, this.road_bridge, this.currentPosition, direction);
        }
        return block;
    }

    /// <summary>
    /// Same layout as generateTempleTurn with bridge pieces. Each branch is road, gap, road.
    /// </summary>
    private Block generateStoneBridgeTurn(Vector3 position, BlockDirection direction)
    {
        Block block;
        double r = this.random.NextDouble();
        if (r < 0.33)
        {
            block = new Block(BlockMaterial.stoneBridge, BlockType.left, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            this.currentType = BlockType.left;
            this.createCell(block, this.road_bridgeLeft, this.currentPosition, direction);
        }
        else if (r < 0.66)
        {
            block = new Block(BlockMaterial.stoneBridge, BlockType.right, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            this.currentType = BlockType.right;
            this.createCell(block, this.road_bridgeRight, this.currentPosition, direction);
        }
        else
        {
            block = new Block(BlockMaterial.stoneBridge, BlockType.T, direction, position, this.totalLength);
            this.blocks.Add(block.index, block);
            this.currentType = BlockType.T;
            GameObject tCell = UnityEngine.Object.Instantiate(this.road_bridgeT, this.currentPosition + Vector3.up * TempleMap.stoneWoodY, Helper.directionToRotate(direction));
            block.cells.Add(tCell);
            this.createDecoration(block);
            this.totalLength += 5;
            block.length += 5;
            int branchIndex = Block.currentIndex;
            int branchLength = this.totalLength;
            Vector3 leftStart = this.currentPosition + Helper.directionToOffset(Helper.turnLeft(direction));
            Vector3 rightStart = this.currentPosition + Helper.directionToOffset(Helper.turnRight(direction));
            this.currentPosition = leftStart;
            this.currentType = BlockType.road;
            block = this.generateStoneBridgeRoad(this.currentPosition, Helper.turnLeft(direction));
            this.createDecoration(block);
            this.blocksLeft.Add(block.index, block);
            this.blocks.Remove(block.index);
            block = this.generateStoneBridgeGap(this.currentPosition, Helper.turnLeft(direction));
            this.createDecoration(block);
            this.blocksLeft.Add(block.index, block);
            this.blocks.Remove(block.index);
            block = this.generateStoneBridgeRoad(this.currentPosition, Helper.turnLeft(direction));
            this.createDecoration(block);
            this.blocksLeft.Add(block.index, block);
            this.blocks.Remove(block.index);
            this.currentLeftPosition = this.currentPosition;
            this.totalLengthLeft = this.totalLength;
            this.currentPosition = rightStart;
            Block.currentIndex = branchIndex;
            this.totalLength = branchLength;
            this.currentType = BlockType.road;
            block = this.generateStoneBridgeRoad(this.currentPosition, Helper.turnRight(direction));
            this.createDecoration(block);
            block = this.generateStoneBridgeGap(this.currentPosition, Helper.turnRight(direction));
            this.createDecoration(block);
            block = this.generateStoneBridgeRoad(this.currentPosition, Helper.turnRight(direction));
            this.createDecoration(block);
            this.currentRightPosition = this.currentPosition;
            this.totalLengthRight = this.totalLength;
            this.stopForT = true;
        }
        return block;
    }

    /// <summary>
    /// Three cells: a temple start turned back, an empty cell, then a wood start. The block counts
    /// as wood, so createCellRotate lowers the wood piece by stoneWoodY and leaves the temple start
    /// at ground height.
    /// </summary>
    private Block generateTempleToWood(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.wood, BlockType.templeToWood, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        this.createCellOpposite(block, this.road_templeStart, this.currentPosition, direction);
        this.createCell(block, null, this.currentPosition, direction);
        this.createCell(block, this.road_woodStart, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// The block counts as temple. The wood start is still lowered, because temple blocks lower
    /// wood starts, and the temple start stays at ground height.
    /// </summary>
    private Block generateWoodToTemple(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.temple, BlockType.woodToTemple, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        this.createCellOpposite(block, this.road_woodStart, this.currentPosition, direction);
        this.createCell(block, null, this.currentPosition, direction);
        this.createCell(block, this.road_templeStart, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// The block counts as stone bridge. The temple start is exempt and stays at ground height,
    /// while the bridge end turned back is lowered by stoneWoodY.
    /// </summary>
    private Block generateTempleToStoneBridge(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.stoneBridge, BlockType.templeToStoneBridge, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        this.createCellOpposite(block, this.road_templeStart, this.currentPosition, direction);
        this.createCell(block, null, this.currentPosition, direction);
        this.createCellOpposite(block, this.road_bridgeEnd, this.currentPosition, direction);
        return block;
    }

    /// <summary>
    /// The block counts as temple. The bridge end is lowered by the temple rule, and the temple
    /// start stays at ground height.
    /// </summary>
    private Block generateStoneBridgeToTemple(Vector3 position, BlockDirection direction)
    {
        Block block = new Block(BlockMaterial.temple, BlockType.stoneBridgeToTemple, direction, position, this.totalLength);
        this.blocks.Add(block.index, block);
        this.createCell(block, this.road_bridgeEnd, this.currentPosition, direction);
        this.createCell(block, null, this.currentPosition, direction);
        this.createCell(block, this.road_templeStart, this.currentPosition, direction);
        return block;
    }

    private void createCell(Block b, GameObject model, Vector3 p, BlockDirection direction)
    {
        this.createCellRotate(b, model, p, direction, 0);
    }

    /// <summary>
    /// Lays a cell facing against the block direction.
    /// </summary>
    private void createCellOpposite(Block b, GameObject model, Vector3 p, BlockDirection direction)
    {
        this.createCellRotate(b, model, p, direction, 180);
    }

    /// <summary>
    /// Places one five-unit cell at currentPosition and advances the builder. A null model makes an
    /// empty cell: nothing is placed, but the position and lengths still move, which is how gaps
    /// are formed.
    /// </summary>
    private void createCellRotate(Block b, GameObject model, Vector3 p, BlockDirection direction, int rotate)
    {
        if (model != null)
        {
            // Temple blocks lower only bridge ends and wood starts. Stone, bridge and wood blocks
            // lower everything except temple starts. This way transition blocks keep each side at
            // its own material's height.
            Vector3 heightOffset = new Vector3(0f, 0f, 0f);
            if (b.material == BlockMaterial.temple)
            {
                if (model == this.road_bridgeEnd || model == this.road_woodStart)
                {
                    heightOffset = new Vector3(0f, TempleMap.stoneWoodY, 0f);
                }
            }
            else if (b.material == BlockMaterial.stone || b.material == BlockMaterial.stoneBridge || b.material == BlockMaterial.wood)
            {
                if (model != this.road_templeStart)
                {
                    heightOffset = new Vector3(0f, TempleMap.stoneWoodY, 0f);
                }
            }
            GameObject cell;
            // rotate is only compared with 180; any other value faces forward.
            if (rotate == 180)
            {
                cell = UnityEngine.Object.Instantiate(model, this.currentPosition + heightOffset, Helper.directionToRotate(Helper.oppositeDirection(direction)));
            }
            else
            {
                cell = UnityEngine.Object.Instantiate(model, this.currentPosition + heightOffset, Helper.directionToRotate(direction));
            }
            b.cells.Add(cell);
        }
        // Turn blocks move the position sideways and turn the builder, so the next cell continues
        // in the new direction. Other blocks step along the direction they were given, which for T
        // branches differs from currentDirection.
        if (b.type == BlockType.left)
        {
            this.currentPosition += Helper.directionToOffset(Helper.turnLeft(direction));
            this.currentDirection = Helper.turnLeft(direction);
        }
        else if (b.type == BlockType.right)
        {
            this.currentPosition += Helper.directionToOffset(Helper.turnRight(direction));
            this.currentDirection = Helper.turnRight(direction);
        }
        else
        {
            this.currentPosition += Helper.directionToOffset(direction);
        }
        // Every cell, empty or not, adds 5 to the block and to the total. This is the unit behind
        // materialLength, straightLength and the coin count.
        b.length += 5;
        this.totalLength += 5;
    }
}
