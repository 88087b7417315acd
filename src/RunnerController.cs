/*
 * Moves the player character of an endless runner along a block map and decides when the run ends.
 * Each frame, Update passes control to one handler chosen by gameStatus. The ready phase walks the
 * runner and the chasing monster in from behind the start. At z 7.5 it switches to running.
 * Running checks for death, unless autoRun or invincibility is on, in which case it queues turns
 * itself. It then applies queued swipe input, sideways tilt and stumbles, sets speed from distance
 * and moves the runner. runnerMapLength and runnerBlock tie the position to templeMap.blocks. On
 * death, toOver plays a short fall, then over.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RunnerController : MonoBehaviour
{
    /// <summary>
    /// When true, updateRunning skips checkDead and lets updateAutoRun queue turns, the same as
    /// invincibility does; nothing in this class sets it.
    /// </summary>
    bool autoRun = false;

    /// <summary>
    /// Captured together with runnerRecoverRotation at the moment checkDead reports a death, before
    /// any death motion is applied.
    /// </summary>
    public Vector3 runnerRecoverPosition;

    public Quaternion runnerRecoverRotation;

    // prefabs
    public GameObject[] runners;

	// rigidbody, script
	public GameObject runner;

    /// <summary>
    /// Animator of the instantiated model; its speed is 2 while running and is rescaled for each
    /// jump.
    /// </summary>
    private Animator runnerAnimator;

    /// <summary>
    /// Shown during the ready walk-in, hidden once running starts, and shown again for stumbles and
    /// for a stumble death.
    /// </summary>
    public GameObject monster;

    private Animator monsterAnimator;

    /// <summary>
    /// Tagged scene object the camera looks at or follows; while running it is kept 1.2 direction
    /// offsets ahead of the runner.
    /// </summary>
    private GameObject target;

    /// <summary>
    /// Seconds since the ready phase began; it picks the three camera stages in updateReady and is
    /// reset to 0 on entering running.
    /// </summary>
    private float runnerTime = 0f;

    private float runnerSpeed = 0f;

    /// <summary>
    /// Base speed; running speed is 12 plus one per 1000 units of runnerMapLength, so 3000 units
    /// gives 15 and the 20 cap is reached at 8000.
    /// </summary>
    private readonly float runnerSpeedInit = 12f;

    public readonly float runnerSpeedMax = 20f;

    public BlockDirection runnerDirection = BlockDirection.north;

    // the length from the start block
    public float runnerMapLength = 0f;

    /// <summary>
    /// Block the runner is counted as standing on; null until the ready phase reaches the start
    /// block, and it only moves forward by index.
    /// </summary>
    public Block runnerBlock = null;

    /// <summary>
    /// Index of the last block where updateAutoRun queued a turn, so each turn block gets at most
    /// one automatic turn; static, so all instances share it and initRunner resets it.
    /// </summary>
    public static int lastTurnBlockIndex = -1;

    public RunnerStatus runnerStatus = RunnerStatus.run;

    public GameStatus gameStatus = GameStatus.ready;

    public DeadType deadType = DeadType.none;

    /// <summary>
    /// Number of live stumbles; checkDead ends the run at 2, and updateStumble takes one away after
    /// stumbleTimeLast seconds.
    /// </summary>
    public int stumbleCount = 0;

    /// <summary>
    /// Time.time of the last accepted stumble; it starts the 6 s decay timer and blocks another
    /// stumble within 0.5 s.
    /// </summary>
    private float stumbleStartTime = 0f;

    private readonly float stumbleTimeLast = 6f;

    private bool stumbling = false;

    /// <summary>
    /// Sideways input written from outside this class; magnitudes up to 0.09 count as neutral and
    /// make the runner drift back to the lane centre.
    /// </summary>
    public float tilt = 0f;

    /// <summary>
    /// Counts up from a negative start during a jump; the arc peaks when it crosses 0, and landing
    /// is only checked after that.
    /// </summary>
    private float jumpTime = 0f;

    /// <summary>
    /// With the arc -9.61·t²+2.5, t = -0.51 gives about 0, so a jump starts at ground height and
    /// comes back to it near t = +0.51.
    /// </summary>
    private readonly float jumpTimeInit = -0.51f;

    /// <summary>
    /// Ground height the jump arc is added to, taken from the block under the runner at take-off.
    /// </summary>
    private float jumpStartY = 0f;

    private float jumpStartLength = 0f;

    private float jumpEndLength = 0f;

    /// <summary>
    /// Seconds spent in the current slide; the slide ends at slideMax·12/speed, e.g. 0.8·12/20 =
    /// 0.48 s at top speed.
    /// </summary>
    private float slide = 0f;

    private readonly float slideMax = 0.8f;

    /// <summary>
    /// A pending turn request; it stays set across frames until the turn is made on a valid block
    /// or is turned into a stumble.
    /// </summary>
    private bool toTurnLeft = false;

    private bool toTurnRight = false;

    /// <summary>
    /// Time.time when the toOver phase began; 0 means the phase has not started its timer yet.
    /// </summary>
    private float toOverTime = 0f;

    public int coinCount = 0;

    private System.Random random;

    private TempleMap templeMap;

    private CameraController cameraController;

    private PowerupController powerupController;

    private InGameUI inGameUI;

    /// <summary>
    /// Swipe direction written from outside; updateInput reads it once per frame and resets it to
    /// none, so each swipe acts only once.
    /// </summary>
    public BlockDirection touchingDirection = BlockDirection.none;

    private SoundController soundController;

    // Start is called before the first frame update
    void Start()
    {        
        // runner must be assigned before initRunner, which parents the model under it and reads
        // its PowerupController.
        runner = this.gameObject;
        initRunner();
    }

    // Update is called once per frame
    void Update()
    {
        updateGame();
    }

    private void initRunner()
    {
		// The model chosen in the main menu is spawned at world z = -26, behind the start, and
		// then parented under runner, keeping that world position; updateReady walks it forward.
		GameObject runnerModel = Instantiate(runners[MainMenu.globalRunnerIndex], Vector3.forward * -26f, Quaternion.Euler(Vector3.zero));
		runnerModel.transform.parent = runner.transform;
        runnerAnimator = runnerModel.GetComponent<Animator>();
        runnerAnimator.speed = 2f;

        monsterAnimator = monster.GetComponent<Animator>();
        monsterAnimator.speed = 2.5f;

        // A scene object tagged "target" has to exist, since every camera update moves it.
        target = GameObject.FindGameObjectWithTag("target");

        runnerTime = 0f;

        runnerSpeed = runnerSpeedInit;

        runnerDirection = BlockDirection.north;
        runnerMapLength = 0f;
        runnerBlock = null;

        // The static turn marker is reset here so a new run does not inherit the last run's block
        // index.
        lastTurnBlockIndex = -1;
    
        runnerStatus = RunnerStatus.run;
        gameStatus = GameStatus.ready;
        deadType = DeadType.none;

        stumbleCount = 0;
        stumbleStartTime = 0f;
        stumbling = false;

        tilt = 0f;

        // Each run starts with the jump clock at take-off value, not at 0, so the first landing
        // test does not fire early.
        jumpTime = jumpTimeInit;
        jumpStartY = 0f;
        jumpStartLength = 0f;
        jumpEndLength = 0f;

        slide = 0f;

        toTurnLeft = false;
        toTurnRight = false;

        toOverTime = 0f;

        coinCount = 0;

        random = new System.Random();
        
        templeMap = Camera.main.GetComponent<TempleMap>();

        cameraController = Camera.main.GetComponent<CameraController>();

        inGameUI = GameObject.FindGameObjectWithTag("inGameUI").GetComponent<InGameUI>();

        powerupController = runner.GetComponent<PowerupController>();

        touchingDirection = BlockDirection.none;

        soundController = Camera.main.gameObject.GetComponent<SoundController>();
        // Sound stays on unless the stored preference string differs from Constants.True; a
        // missing key defaults to on.
        soundController.soundEnabled = PlayerPrefs.GetString(Constants.Key_soundEnabled, Constants.True) == Constants.True;

        runnerAnimator.SetBool("Run", true);
        monsterAnimator.SetFloat("Speed", 1f);

        soundController.playMainBg();
        soundController.playRunningBg();
    }

    /// <summary>
    /// Only ready, running and toOver do work; pause, resume and over leave the runner, camera and
    /// monster untouched for that frame.
    /// </summary>
    void updateGame()
    {
        if (gameStatus == GameStatus.ready)
        {
            updateReady();
        }
        else if (gameStatus == GameStatus.running)
        {
            updateRunning();
        }
        else if (gameStatus == GameStatus.pause)
        {
            doNothing();
        }
        else if (gameStatus == GameStatus.resume)
        {
            doNothing();
        }
        else if (gameStatus == GameStatus.toOver)
        {
            updateToOver();
        }
        else if (gameStatus == GameStatus.over)
        {
            updateOver();
        }
    }


    /// <summary>
    /// Walks the runner forward at base speed. In the first second the camera tracks the runner's z
    /// and looks at it. For the next half second the look target slides 1.2 offsets ahead. After
    /// that the camera smooth-follows until the runner reaches the start block.
    /// </summary>
    private void updateReady()
    {
        runnerTime += Time.deltaTime;

        // The step is one fifth of the direction offset times speed and frame time, the same rule
        // updateRunning uses.
        Vector3 offset = Helper.directionToOffset(runnerDirection) / 5.0f * runnerSpeed * Time.deltaTime;        
        runner.transform.position += offset;

        if (runnerTime < 1f)
        {
            // The monster moves 0.9 of the runner's step, so it drops slowly behind; after 1.5 s
            // it moves 5/6 of the step and falls back faster.
            monster.transform.position += offset - offset / 10f;
            Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, runner.transform.position.z);
            Camera.main.transform.LookAt(runner.transform);
            
            target.transform.position = runner.transform.position;
        }
        else if (runnerTime >= 1f && runnerTime < 1.5f)
        {
            monster.transform.position += offset - offset / 10f;

            // The blend factor runs from 0 at 1 s to 1 at 1.5 s; at 1.25 s the target sits halfway
            // between the runner and the point 1.2 offsets ahead.
            target.transform.position = Vector3.Lerp(runner.transform.position, runner.transform.position + Helper.directionToOffset(runnerDirection) * 1.2f, (runnerTime - 1f) / 0.5f);
            Camera.main.transform.LookAt(target.transform);
        }
        else
        {
            monster.transform.position += offset - offset / 6f;

            target.transform.position = runner.transform.position + Helper.directionToOffset(runnerDirection) * 1.2f;
            target.transform.rotation = runner.transform.rotation;
            cameraController.smoothFollow(Camera.main, target.transform, new Vector3(1f, 4f, 1f), runnerStatus, runnerTime);

            // Crossing z 7.5 hands control to running; the map length starts at z - 2.5, so z 7.6
            // gives 5.1 on block 0.
            if (runner.transform.position.z >= 7.5f)
            {
                // on the start block now
                runnerBlock = templeMap.blocks[0];
                runnerMapLength = runner.transform.position.z - 2.5f;

                gameStatus = GameStatus.running;
                runnerTime = 0f;

                monster.SetActive(false);

                // The walk-in blocks are no longer needed once the runner is placed on block 0.
                templeMap.destroyStartBlocks();

                inGameUI.activeInGame();
            }
        }
    }

    /// <summary>
    /// Runs one frame of play. It checks for death first, so a dying frame stops before input or
    /// movement. It then updates input, tilt and stumble state, works out speed and moves the
    /// runner. Last, it advances runnerBlock when the length passes the current block.
    /// </summary>
    private void updateRunning()
    {
        if (autoRun || powerupController.isInvincibleOn)
        {
            updateAutoRun();
        }
        else
        {
            // The pose is saved and the method returns at once, so the runner does not move on the
            // frame it dies.
            if (checkDead())
            {
                gameStatus = GameStatus.toOver;
                runnerRecoverPosition = runner.transform.position;
                runnerRecoverRotation = runner.transform.rotation;

                return;
            }
        }        

        updateInput();
        updateTilt();
        updateStumble();

        // Speed depends only on distance covered; for example a length of 5000 gives 12 + 5 = 17.
        runnerSpeed = runnerSpeedInit + runnerMapLength / 1000f * 1f;
        if (runnerSpeed > runnerSpeedMax)
        {
            runnerSpeed = runnerSpeedMax;
        }

        // Invincibility runs at 22, two above the cap. In its last 1.2 s the speed eases back
        // toward the normal value. For example, with a normal speed of 15 and 0.6 s left, t = 0.5
        // gives 22 + (15 - 22)·0.5 = 18.5.
        if (powerupController.isInvincibleOn)
        {
            float normalSpeed = runnerSpeed;
            runnerSpeed = runnerSpeedMax + 2;

            if (Time.time - powerupController.invincibleStartTime < powerupController.invincibleLastTime && 
                Time.time - powerupController.invincibleStartTime > powerupController.invincibleLastTime - 1.2f)
            {
                float t = 1 - (powerupController.invincibleStartTime + powerupController.invincibleLastTime - Time.time) / 1.2f;
                runnerSpeed = runnerSpeedMax + 2 + (normalSpeed - runnerSpeedMax - 2) * t;
            }
        }

        Vector3 offset = Helper.directionToOffset(runnerDirection) / 5.0f * runnerSpeed * Time.deltaTime;

        // Caps the distance moved in one frame at 1.2 units, for example on a long frame.
        if (offset.magnitude > 1.2f)
        {
            offset = Vector3.ClampMagnitude(offset, 1.2f);
        }

        // The length grows by the real distance moved, so it keeps counting the same way after a
        // turn changes direction.
        runnerMapLength += offset.magnitude;
        runner.transform.position += offset;

        target.transform.position = runner.transform.position + Helper.directionToOffset(runnerDirection) * 1.2f;
        target.transform.rotation = runner.transform.rotation;
        cameraController.smoothFollow(Camera.main, target.transform, new Vector3(0f, 0f, 0f), runnerStatus, 0f);

        // On leaving the block's length range, turn blocks hold the runner until it has turned
        // away from the block's direction. Other blocks hand over to the next index. The length is
        // then re-synced so that standing 2.5 units from the new origin equals its startLength.
        // For example, a distance of 2.3 gives startLength + 0.2. Index + 1 must exist in
        // templeMap.blocks.
        if (!runnerBlock.isOnBlock(runnerMapLength))
        {
            // on a turn block the runner stays on it until it has turned
            bool toNextBlock = true;
            if (runnerBlock.type == BlockType.left || runnerBlock.type == BlockType.right || runnerBlock.type == BlockType.T)
            {
                if (runnerDirection == runnerBlock.direction)
                {
                    toNextBlock = false;
                }
            }

            if (toNextBlock)
            {
                runnerBlock = templeMap.blocks[runnerBlock.index + 1];

                runnerMapLength = runnerBlock.startLength + (2.5f - Vector3.Distance(runnerBlock.origin, runner.transform.position));
            }
        }
    }

    private void doNothing()
    {
    }

    /// <summary>
    /// Moves the runner sideways across its lane. The lane centre is the origin of the current
    /// block, or of the next block once a turn block has been turned. The x axis is used when
    /// heading north or south, the z axis when heading east or west.
    /// </summary>
    private void updateTilt()
    {
        // Free tilt is allowed within 1.5 units of the centre line, but only 0.2 on stone and
        // stone-bridge blocks; past that limit only steps back toward the centre are applied.
        float SIDE_TILT_DIST = 1.5f;       
        if (runnerBlock.material == BlockMaterial.stoneBridge || runnerBlock.material == BlockMaterial.stone)
        {
            SIDE_TILT_DIST = 0.2f;
        }

        float SIDE_TILT_ALLOW_DIST = 0.08f;
        float SIDE_TILT_SPEED = 0.2f;

        Vector3 tiltOffsetDirection = Helper.directionToTilt(runnerDirection);

        Block afterTBlock = runnerBlock;
        if (runnerBlock.type == BlockType.left || runnerBlock.type == BlockType.right || runnerBlock.type == BlockType.T)
        {
            if (runnerDirection != runnerBlock.direction)
            {
                afterTBlock = templeMap.blocks[runnerBlock.index + 1];
            }
        }

        // With neutral input the runner is nudged 0.05 per frame toward the centre whenever it is
        // more than 0.08 off.
        if (Mathf.Abs(tilt) <= 0.09)
        {
            if (runnerDirection == BlockDirection.north || runnerDirection == BlockDirection.south)
            {
                if (Mathf.Abs(runner.transform.position.x - afterTBlock.origin.x) > SIDE_TILT_ALLOW_DIST)
                {
                    float adjust = afterTBlock.origin.x > runner.transform.position.x ? 0.05f : -0.05f;
                    runner.transform.position = new Vector3(runner.transform.position.x + adjust, runner.transform.position.y, runner.transform.position.z);
                }
            }
            else if (runnerDirection == BlockDirection.east || runnerDirection == BlockDirection.west)
            {
                if (Mathf.Abs(runner.transform.position.z - afterTBlock.origin.z) > SIDE_TILT_ALLOW_DIST)
                {
                    float adjust = afterTBlock.origin.z > runner.transform.position.z ? 0.05f : -0.05f;
                    runner.transform.position = new Vector3(runner.transform.position.x, runner.transform.position.y, runner.transform.position.z + adjust);
                }
            }
        }
        else
        {
            // Each tilted frame moves 0.2·tilt along the tilt axis from Helper; the step is not
            // scaled by frame time.
            Vector3 tiltTo = tiltOffsetDirection * SIDE_TILT_SPEED * tilt;
            Vector3 nextTiltPosition = runner.transform.position + tiltTo;

            if (runnerDirection == BlockDirection.north || runnerDirection == BlockDirection.south)
            {
                if (Mathf.Abs(runner.transform.position.x - afterTBlock.origin.x) < SIDE_TILT_DIST)
                {
                    runner.transform.position = nextTiltPosition;
                }
                else
                {
                    if (Mathf.Abs(nextTiltPosition.x - afterTBlock.origin.x) < Mathf.Abs(runner.transform.position.x - afterTBlock.origin.x))
                    {
                        runner.transform.position = nextTiltPosition;
                    }
                }
            }
            else if (runnerDirection == BlockDirection.east || runnerDirection == BlockDirection.west)
            {
                if (Mathf.Abs(runner.transform.position.z - afterTBlock.origin.z) < SIDE_TILT_DIST)
                {
                    runner.transform.position = nextTiltPosition;
                }
                else
                {
                    if (Mathf.Abs(nextTiltPosition.z - afterTBlock.origin.z) < Mathf.Abs(runner.transform.position.z - afterTBlock.origin.z))
                    {
                        runner.transform.position = nextTiltPosition;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles the swipe stored in touchingDirection. North starts a jump and south starts a slide,
    /// both only from running. West and east queue a turn. It then advances an active jump or
    /// slide, and last tries the queued turn, so a turn swiped in mid-jump is still handled this
    /// frame.
    /// </summary>
    private void updateInput()
    {
        if (touchingDirection != BlockDirection.none)
        {
            if (touchingDirection == BlockDirection.north)
            {
                if (runnerStatus == RunnerStatus.run)
                {
                    // Jumps get shorter as speed rises: at speed 20 the clock starts at
                    // -0.51·12/20 = -0.306. The arc below multiplies the clock back up by
                    // speed/12, so the height profile stays the same and is only played faster.
                    jumpTime = jumpTimeInit * runnerSpeedInit / runnerSpeed;
                    jumpStartY = runnerBlock.origin.y;
                    // On temple-to-wood and temple-to-stone-bridge blocks the jump starts from
                    // height 0 instead of the block origin.
                    if (runnerBlock.type == BlockType.templeToWood || runnerBlock.type == BlockType.templeToStoneBridge)
                    {
                        jumpStartY = 0;
                    }

                    jumpStartLength = runnerMapLength;                    
                    runnerStatus = RunnerStatus.jump;

                    soundController.playJump(runner.transform.position, MainMenu.globalRunnerIndex);

                    runnerAnimator.SetBool("Run", false);
                    runnerAnimator.SetBool("Jump", true);
                    // Equals 1.4·speed/12, so the jump animation speeds up with the run; at speed
                    // 20 it is about 2.33.
                    runnerAnimator.speed = jumpTimeInit / jumpTime * 1.4f;
                }
            }
            else if (touchingDirection == BlockDirection.south)
            {
                if (runnerStatus == RunnerStatus.run)
                {
                    slide = 0f;
                    runner.transform.rotation = Helper.directionToSlide(runnerDirection);
                    
                    runnerStatus = RunnerStatus.slide;
                    runnerAnimator.SetBool("Run", false);
                }
            }
            else if (touchingDirection == BlockDirection.west)
            {
                toTurnLeft = true;
                toTurnRight = false;
            }
            else if (touchingDirection == BlockDirection.east)
            {
                toTurnRight = true;
                toTurnLeft = false;
            }

            touchingDirection = BlockDirection.none;
        }

        if (runnerStatus == RunnerStatus.run)
        {
            // pass
        }
        else if (runnerStatus == RunnerStatus.jump)
        {
            // The clock never moves more than 0.1 s in one frame, so a hitch cannot jump the arc
            // far ahead.
            jumpTime += Time.deltaTime < 0.1f ? Time.deltaTime : 0.1f;

            float groundY = 0f;
            // Wood, stone and stone-bridge blocks sit at TempleMap.stoneWoodY; other materials
            // land at 0.
            if (runnerBlock.material == BlockMaterial.wood || runnerBlock.material == BlockMaterial.stone || runnerBlock.material == BlockMaterial.stoneBridge)
            {
                groundY = TempleMap.stoneWoodY;
            }

            // Landing counts only after the apex (jumpTime > 0), so the take-off frame at ground
            // height is not taken as a landing; y is then snapped to the ground.
            if (runner.transform.position.y <= groundY && jumpTime > 0)
            {
                jumpEndLength = runnerMapLength;

                runnerAnimator.speed = 2f;

                soundController.play(soundController.jumpEnd, runner.transform.position);
                runnerAnimator.SetBool("Jump", false);
                runnerAnimator.SetBool("Run", true);
                runnerStatus = RunnerStatus.run;

                runner.transform.position = new Vector3(runner.transform.position.x, groundY, runner.transform.position.z);
            }
            else
            {
                // from temple on/to wood, stone bridge
                float heightAdjust = 1.0f;
                // Transitions from stone bridge or wood down to temple multiply the arc by 2.1,
                // raising the peak from 2.5 to 5.25 above jumpStartY.
                if (runnerBlock.type == BlockType.stoneBridgeToTemple || runnerBlock.type == BlockType.woodToTemple)
                {
                    heightAdjust *= 2.1f;
                }

                float normalJumpTime = jumpTime * runnerSpeed / runnerSpeedInit;
                Vector3 jumpOffset = Vector3.up * (-9.61f * normalJumpTime * normalJumpTime + 2.5f) * heightAdjust;

                if (jumpTime < 0)
                {
                    runner.transform.position = new Vector3(runner.transform.position.x, jumpStartY + jumpOffset.y, runner.transform.position.z);
                }
                else
                {
                    runner.transform.position = new Vector3(runner.transform.position.x, jumpStartY + jumpOffset.y, runner.transform.position.z);
                }
            }
        }
        else if (runnerStatus == RunnerStatus.slide)
        {
            // The slide clock is capped at 0.1 s per frame like the jump clock, and the slide
            // length shrinks as speed rises.
            slide += Time.deltaTime < 0.1f ? Time.deltaTime : 0.1f;

            if (slide >= slideMax * runnerSpeedInit / runnerSpeed)
            {
                runnerAnimator.SetBool("Run", true);
                runnerAnimator.speed = 2f;
                runner.transform.rotation = Helper.directionToRotate(runnerDirection);
                runnerStatus = RunnerStatus.run;
            }
        }

        // A queued turn is tried every frame. If canToTurn refuses, the request becomes a stumble
        // and is dropped. If it allows the turn but the runner is not yet a turn block with at
        // least 2.4 units passed, the request stays queued for later frames.
        if (toTurnLeft)
        {
            if (canToTurn(BlockType.left))
            {
                if (runnerMapLength - runnerBlock.startLength >= 2.4)
                {
                    if (runnerBlock.type == BlockType.left || runnerBlock.type == BlockType.T)
                    {
                        runnerDirection = Helper.turnLeft(runnerDirection);
                        runner.transform.rotation = Helper.directionToRotate(runnerDirection);

                        if (runnerBlock.type == BlockType.T)
                        {
                            // On a T block the map is told which branch was taken.
                            templeMap.chooseAfterT(Constants.LEFT, runnerDirection);
                        }

                        toTurnLeft = false;

                        soundController.play(soundController.turn, runner.transform.position);
                    }
                }
            }
            else
            {
                startStumble();
               
                toTurnLeft = false;
            }
        }
        else if (toTurnRight)
        {
            if (canToTurn(BlockType.right))
            {
                if (runnerMapLength - runnerBlock.startLength >= 2.4)
                {
                    if (runnerBlock.type == BlockType.right || runnerBlock.type == BlockType.T)
                    {
                        runnerDirection = Helper.turnRight(runnerDirection);
                        runner.transform.rotation = Helper.directionToRotate(runnerDirection);

                        if (runnerBlock.type == BlockType.T)
                        {
                            templeMap.chooseAfterT(Constants.RIGHT, runnerDirection);
                        }

                        toTurnRight = false;

                        soundController.play(soundController.turn, runner.transform.position);
                    }
                }
            }
            else
            {
                startStumble();

                toTurnRight = false;
            }
        }
    }

    /// <summary>
    /// Allows a turn only while the runner still faces the current block's direction, that is,
    /// before it has turned here. The current block must be of the requested kind or a T. Otherwise
    /// the next block must be of that kind or a T, with its origin within 6 units. All other cases,
    /// including any argument other than left or right, return false.
    /// </summary>
    private bool canToTurn(BlockType direction)
    {
        // the max distance of the block center point to runner        
        float SAFE_TURN_DIST = 6f;

        if (direction == BlockType.left || direction == BlockType.right)
        {
            if (runnerDirection == runnerBlock.direction)
            {
                if (runnerBlock.type == direction || runnerBlock.type == BlockType.T)
                {
                    return true;
                }
                else
                {
                    Block afterTBlock = templeMap.blocks[runnerBlock.index + 1];
                    if (afterTBlock.type == direction || afterTBlock.type == BlockType.T)
                    {
                        if (Vector3.Distance(runner.transform.position, afterTBlock.origin) <= SAFE_TURN_DIST)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    // stumble to cause death when stumbled into monster
    private void startStumble()
    {
        // if in last stumble, ignore
        float STUMBLE_MIN_TIME = 0.5f;

        // A new stumble is ignored within 0.5 s of the last one. Each accepted stumble adds one to
        // the count, shows the monster at 0.8 scale and shakes the camera.
        if (Time.time - stumbleStartTime > STUMBLE_MIN_TIME)
        {
            Debug.Log("startStumble " + runnerDirection + " " + runnerBlock.type + " " + runnerMapLength + " " + runnerBlock.startLength);

            soundController.howl();

            stumbleCount++;
                
            stumbleStartTime = Time.time;
            stumbling = true;
            
            monster.SetActive(true);
            monster.transform.localScale = Vector3.one * 0.8f;

            monsterAnimator.SetFloat("Speed", 1f);

            cameraController.shakeCamera();
        }
    }

    /// <summary>
    /// Runs every running frame. Invincibility clears all stumbles at once. While stumbling, the
    /// monster is kept a third of an offset behind the runner. Six seconds after the last accepted
    /// stumble, one stumble is removed and the monster hidden; a new stumble restarts that timer.
    /// </summary>
    private void updateStumble()
    {
        if (stumbling && powerupController.isInvincibleOn)
        {
            stumbleCount = 0;
            stumbling = false;

            monster.SetActive(false);
            // The monster is hidden at 1.2 scale; startStumble sets it back to 0.8 when it is
            // shown again.
            monster.transform.localScale = Vector3.one * 1.2f;
        }

        // follow runner
        if (stumbling)
        {
            monster.transform.position = runner.transform.position - Helper.directionToOffset(runnerDirection) / 3f;
            monster.transform.rotation = runner.transform.rotation;
        }

        // stumble decreasing after some time
        if (Time.time - stumbleStartTime >= stumbleTimeLast && stumbling)
        {
            stumbleCount = stumbleCount - 1 < 0 ? 0 : stumbleCount - 1;
            stumbling = false;

            monster.SetActive(false);
            monster.transform.localScale = Vector3.one * 1.2f;
        }
    }

    /// <summary>
    /// Uses Unity's Android bridge to get the current activity and call its Java method
    /// showFullscreenAd; the using declarations dispose both bridge objects when the method
    /// returns.
    /// </summary>
    private void showAd() 
    {        
        using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("showFullscreenAd");
    }

    /// <summary>
    /// Plays the death. The first call records the start time and stops the run animation. For one
    /// second a per-frame motion chosen by deadType is applied. From 1 s to 1.8 s nothing moves.
    /// After 1.8 s the running sound stops, the state becomes over and the ad is shown. toOverTime
    /// is reset so a later death starts a fresh timer.
    /// </summary>
    private void updateToOver()
    {
        if (toOverTime == 0)
        {
            runnerAnimator.SetBool("Run", false);
            toOverTime = Time.time;
        }

        if (Time.time - toOverTime > 1.8f)
        {
            soundController.stopRunningBg();
            gameStatus = GameStatus.over;
            toOverTime = 0;

            showAd();

            return;
        }
        else if (Time.time - toOverTime > 1)
        {
            // after 1s do nothing, run out, fall into, wait for revive
            return;
        }
            
        if (deadType == DeadType.stumble)
        {
            monster.SetActive(true);

            // The monster's attack is set only while its animator is in the Locomotion state, so
            // it is started once rather than every frame.
            if (monsterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Locomotion"))
            {
                monsterAnimator.SetInteger("Action", 1);
            }

            // All death motions are per frame, not scaled by frame time; the runner creeps forward
            // 1/60 of an offset each frame.
            runner.transform.Rotate(Helper.deadRotation(runnerDirection) * 1.5f);
            runner.transform.position += Helper.directionToOffset(runnerDirection) / 60f;

            monster.transform.position = runner.transform.position - Helper.directionToOffset(runnerDirection) / 4f;
        }
        else if (deadType == DeadType.edge)
        {
            runner.transform.position += Helper.directionToOffset(runnerDirection) / 60f;

            Vector3 tilt = Helper.directionToTilt(runnerDirection);
            // A fall from an edge drifts sideways along the tilt axis, with the sign flipped
            // between left and right edges, and sinks 0.25 per frame.
            if (runnerBlock.type == BlockType.leftEdge)
            {
                tilt *= 1.5f;
            }
            else if (runnerBlock.type == BlockType.rightEdge)
            {
                tilt *= -1.5f;
            }
        
            Vector3 verticalOffset = new Vector3(0f, -0.25f, 0f);
            runner.transform.position += verticalOffset + tilt / 20f;
        }
        else if (deadType == DeadType.foot || deadType == DeadType.cut)
        {
            runner.transform.Rotate(Helper.deadRotation(runnerDirection) * 1.5f);
            runner.transform.position += Helper.directionToOffset(runnerDirection) / 60f;
        }
        else if (deadType == DeadType.head)
        {
            runner.transform.Rotate(Helper.deadRotation(runnerDirection) * -1.5f);
            runner.transform.position += Helper.directionToOffset(runnerDirection) / 60f;
        }
        else
        {
            runner.transform.position += Helper.directionToOffset(runnerDirection) / 60f;

            Vector3 verticalOffset = new Vector3(0f, -0.25f, 0f);
            runner.transform.position += verticalOffset;
        }

        // The camera drifts forward at 1/90 of an offset per frame while the death plays.
        Camera.main.transform.position += Helper.directionToOffset(runnerDirection) / 90f;
    }

    private void updateOver()
    {
    }

    // All hit:
    // 1. stumble hit
    // 2. turn water, turning incorrect
    // 3. fall to water, falling off from edge
    // 4. hit by obstacle, being caught up, cut by it
    private bool checkDead()
    {
        // Every hazard below is checked, with no early return, so a later match overwrites
        // deadType. Most checks use a danger window: runnerMapLength strictly between startLength
        // + d and startLength + length - d. For example, a spinCut block starting at 100 with
        // length 10 and d = 1.6 kills for 101.6 < L < 108.4.
        bool result = false;

        BlockMaterial material = runnerBlock.material;
        BlockType blockType = runnerBlock.type;

        // Two live stumbles end the run, no matter which block the runner is on.
        if (stumbleCount >= 2)
        {
            deadType = DeadType.stumble;

            result = true;

            soundController.playHit(runner.transform.position, MainMenu.globalRunnerIndex);
        }

        // from the distance of turning from block origin, turn wrong to die
        if (Helper.isTurnBlock(blockType))
        {
            // at turn point or after turn position
            float turnIncorrectLength = 4.2f;
            if (material == BlockMaterial.stoneBridge || material == BlockMaterial.stone)
            {
                turnIncorrectLength = 3.4f;
            }

            // After 4.2 units into a turn block (3.4 on stone or stone bridge), facing a direction
            // Helper.turnCorrect rejects is a fall into the water.
            if (runnerMapLength >= runnerBlock.startLength + turnIncorrectLength)
            {
                if (!Helper.turnCorrect(runnerDirection, blockType, runnerBlock.direction))
                {
                    deadType = DeadType.turnWater;

                    result = true;

                    soundController.playFall(runner.transform.position, MainMenu.globalRunnerIndex);
                }
            }
        }

        // on the edge
        if (blockType == BlockType.leftEdge || blockType == BlockType.rightEdge)
        {
            // keep distance to edge
            if (runnerStatus != RunnerStatus.jump)
            {
                float edgeDangerLength = 3.4f;
                float sideFallAllowDistance = 0.5f;

                // Both points are rotated into the runner's frame so x is the sideways offset.
                // Inside the window, a left-edge block needs deltaX at or below -0.5 and a
                // right-edge block needs it at or above 0.5; jumping skips the test.
                Vector3 rotatedOrigin = Helper.vector3Rotate(runnerBlock.origin, runnerDirection);
                Vector3 rotatedPosition = Helper.vector3Rotate(runner.transform.position, runnerDirection);
                float deltaX = (rotatedPosition - rotatedOrigin).x;

                if (runnerMapLength > runnerBlock.startLength + edgeDangerLength 
                    && runnerMapLength < runnerBlock.startLength + runnerBlock.length - edgeDangerLength)
                {
                    if (blockType == BlockType.leftEdge)
                    {
                        if (deltaX > -sideFallAllowDistance)
                        {
                            deadType = DeadType.edge;

                            result = true;

                            soundController.playFall(runner.transform.position, MainMenu.globalRunnerIndex);
                        }
                    }
                    else
                    {
                        if (deltaX < sideFallAllowDistance)
                        {
                            deadType = DeadType.edge;

                            result = true;

                            soundController.playFall(runner.transform.position, MainMenu.globalRunnerIndex);
                        }
                    }
                }
            }
        }

        // hit by monster obstacle
        if (blockType == BlockType.leftWoodFoot || blockType == BlockType.rightWoodFoot)
        {
            // Wood-foot blocks cause a stumble rather than a death. Staying on the wrong side for
            // more than 0.5 s lets a second stumble through, and the count of 2 then ends the run
            // on the next frame.
            if (runnerStatus != RunnerStatus.jump)
            {
                float footDistance = 2.2f;
                float footAllowOffset = 0.5f;

                Vector3 rotatedOrigin = Helper.vector3Rotate(runnerBlock.origin, runnerDirection);
                Vector3 rotatedPosition = Helper.vector3Rotate(runner.transform.position, runnerDirection);
                float deltaX = (rotatedPosition - rotatedOrigin).x;

                if (runnerMapLength > runnerBlock.startLength + footDistance 
                    && runnerMapLength < runnerBlock.startLength + runnerBlock.length - footDistance)
                {
                    if (blockType == BlockType.leftWoodFoot)
                    {
                        if (deltaX < footAllowOffset)
                        {
                            startStumble();

                            soundController.playStumble(runner.transform.position, MainMenu.globalRunnerIndex);
                        }
                    }
                    else
                    {
                        if (deltaX > -footAllowOffset)
                        {
                            startStumble();

                            soundController.playStumble(runner.transform.position, MainMenu.globalRunnerIndex);
                        }
                    }
                }
            }
        }

        // hit by monster obstacle
        if (blockType == BlockType.stoneFoot || blockType == BlockType.woodFoot)
        {
            if (runnerStatus != RunnerStatus.jump)
            {
                // Solid foot obstacles kill across the whole window unless the runner is in the
                // air; sideways position does not matter.
                float footDangerLength = 1.7f;

                if (blockType == BlockType.woodFoot)
                {
                    footDangerLength = 1.7f;
                }

                if (runnerMapLength > runnerBlock.startLength + footDangerLength 
                    && runnerMapLength < runnerBlock.startLength + runnerBlock.length - footDangerLength)
                {
                    deadType = DeadType.foot;

                    result = true;

                    soundController.playHit(runner.transform.position, MainMenu.globalRunnerIndex);
                }                
            }
        }

        // hit by monster obstacle
        if (blockType == BlockType.boxOnWood)
        {
            if (runnerStatus != RunnerStatus.jump)
            {
                float footDangerLength = 6.0f;

                if (runnerMapLength > runnerBlock.startLength + footDangerLength 
                    && runnerMapLength < runnerBlock.startLength + runnerBlock.length - footDangerLength)
                {
                    deadType = DeadType.foot;

                    result = true;

                    soundController.playHit(runner.transform.position, MainMenu.globalRunnerIndex);
                }
            }
        }

        // hit by monster obstacle
        if (blockType == BlockType.spinCut)
        {
            if (runnerStatus != RunnerStatus.jump)
            {
                float spinDangerLength = 1.6f;

                if (runnerMapLength > runnerBlock.startLength + spinDangerLength 
                    && runnerMapLength < runnerBlock.startLength + runnerBlock.length - spinDangerLength)
                {
                    deadType = DeadType.cut;

                    result = true;

                    soundController.playHit(runner.transform.position, MainMenu.globalRunnerIndex);
                }
            }
        }

        if (blockType == BlockType.head)
        {
            // Head-height obstacles are avoided only by sliding; a jump does not protect here.
            if (runnerStatus != RunnerStatus.slide)
            {
                float headDangerLength = 1.4f;

                if (runnerMapLength > runnerBlock.startLength + headDangerLength 
                    && runnerMapLength < runnerBlock.startLength + runnerBlock.length - headDangerLength)
                {
                    deadType = DeadType.head;

                    result = true;

                    soundController.playHit(runner.transform.position, MainMenu.globalRunnerIndex);
                }
            }
        }

        if (blockType == BlockType.stoneArchway)
        {
            if (runnerStatus != RunnerStatus.slide)
            {
                float headDangerLength = 6.8f;

                if (runnerMapLength > runnerBlock.startLength + headDangerLength 
                    && runnerMapLength < runnerBlock.startLength + runnerBlock.length - headDangerLength)
                {
                    deadType = DeadType.head;

                    result = true;

                    soundController.playHit(runner.transform.position, MainMenu.globalRunnerIndex);
                }
            }
        }

        // keep distance to gap
        if (blockType == BlockType.gap)
        {
            // Gaps need a jump. The safe run-up before and after the gap is 3.6 on temple, 3.4 on
            // stone bridge, 3.3 on stone and 2.6 on wood.
            if (material == BlockMaterial.temple || material == BlockMaterial.stoneBridge || material == BlockMaterial.stone || material == BlockMaterial.wood)
            {
                if (runnerStatus != RunnerStatus.jump)
                {
                    float gapDangerLength = 3.6f;

                    if (material == BlockMaterial.stoneBridge)
                    {
                        gapDangerLength = 3.4f;
                    }
                    else if (material == BlockMaterial.stone)
                    {
                        gapDangerLength = 3.3f;
                    }
                    else if (material == BlockMaterial.wood)
                    {
                        gapDangerLength = 2.6f;
                    }

                    if (runnerMapLength > runnerBlock.startLength + gapDangerLength 
                        && runnerMapLength < runnerBlock.startLength + runnerBlock.length - gapDangerLength)
                    {
                        deadType = DeadType.gapWater;

                        result = true;

                        soundController.playFall(runner.transform.position, MainMenu.globalRunnerIndex);
                    }
                }
            }
        }
        
        // from templeOn to wood or stoneBridge
        if (blockType == BlockType.templeToStoneBridge || blockType == BlockType.templeToWood
            || blockType == BlockType.stoneBridgeToTemple || blockType == BlockType.woodToTemple)
        {
            // Transition blocks use separate margins at the start and end of the window, each
            // shortened only on the side that is stone bridge or wood.
            if (runnerStatus != RunnerStatus.jump)
            {
                float gapDangerLength = 3.6f;
                float toDangerlength = 3.6f;

                if (blockType == BlockType.templeToStoneBridge)
                {
                    toDangerlength = 3.4f;
                }
                else if (blockType == BlockType.templeToWood)
                {
                    toDangerlength = 2.6f;
                }
                else if (blockType == BlockType.stoneBridgeToTemple)
                {
                    gapDangerLength = 3.4f;
                }
                else if (blockType == BlockType.woodToTemple)
                {
                    gapDangerLength = 2.6f;
                }

                if (runnerMapLength > runnerBlock.startLength + gapDangerLength 
                    && runnerMapLength < runnerBlock.startLength + runnerBlock.length - toDangerlength)
                {
                    deadType = DeadType.gapWater;

                    result = true;

                    soundController.playFall(runner.transform.position, MainMenu.globalRunnerIndex);
                }
            }
        }

        // On any death the camera shakes for impacts, and the coin total and the whole-number
        // distance are saved before gameStatus changes.
        if (result)
        {
            if (deadType == DeadType.cut || deadType == DeadType.foot || deadType == DeadType.head)
            {
                cameraController.shakeCamera();
            }

            CoinController.saveCoin(coinCount);
            MainMenu.saveStats((int)runnerMapLength, coinCount);
        }

        return result;
    }

    // auto run while invincible: turns by itself and follows the height of transition blocks
    private void updateAutoRun()
    {
        // Runs instead of the death check while autoRun or invincibility is on. At most once per
        // block, and only before turning, it asks the block whether to turn yet and queues the
        // matching turn; a T block picks a side at random. updateInput then carries out the turn
        // like a swipe.
        if (runnerBlock.index > lastTurnBlockIndex && runnerDirection == runnerBlock.direction)
        {
            if (runnerBlock.needTurn(runnerMapLength))
            {
                lastTurnBlockIndex = runnerBlock.index;

                // pick one direction valid
                if (runnerBlock.type == BlockType.right)
                {
                    toTurnRight = true;
                    toTurnLeft = false;
                }                
                else if (runnerBlock.type == BlockType.left)
                {
                    toTurnRight = false;
                    toTurnLeft = true;
                }
                else if (runnerBlock.type == BlockType.T)
                {
                    if (random.NextDouble() < 0.5)
                    {
                        toTurnRight = true;
                        toTurnLeft = false;
                    }
                    else
                    {
                        toTurnRight = false;
                        toTurnLeft = true;
                    }
                }                
            }
        }

        // Target height on transition blocks: TempleMap.stoneWoodY when going onto wood or stone
        // bridge, 0 when coming back to temple.
        float stoneWoodY = 0f;
        if (runnerBlock.type == BlockType.templeToStoneBridge || runnerBlock.type == BlockType.templeToWood)
        {
            stoneWoodY = TempleMap.stoneWoodY;
        }

        if (runnerBlock.type == BlockType.templeToStoneBridge || runnerBlock.type == BlockType.templeToWood
            || runnerBlock.type == BlockType.stoneBridgeToTemple || runnerBlock.type == BlockType.woodToTemple)
        {            
            if (runner.transform.position.y != stoneWoodY)
            {
                // The height is blended over 9 units after the first 3. Going onto wood it rises
                // from 0 to stoneWoodY, and coming back it falls from stoneWoodY to 0. For
                // example, 7.5 units into the block gives onLength 4.5, which is halfway.
                float onLength = Math.Max(0f, runnerMapLength - runnerBlock.startLength - 3f);
                float newY = 0f;
                if (onLength <= 9)
                {
                    float fromY = 0f;
                    if (stoneWoodY == 0)
                    {
                        fromY = TempleMap.stoneWoodY;
                    }

                    newY = fromY + (stoneWoodY - fromY) * onLength / 9f;
                }
                else
                {
                    newY = stoneWoodY;
                }

                runner.transform.position = new Vector3(runner.transform.position.x, newY, runner.transform.position.z);
            }
        }
    }
}
