/*
 * Turns touch swipes, arrow keys and device tilt into input for the RunnerController on the same
 * object. Each frame the touch path runs first and the keyboard path second, and both write
 * touchingDirection and tilt. A held Z or X key therefore overrides the accelerometer tilt for
 * that frame.
 */
using UnityEngine;

public class InputController : MonoBehaviour {
    private static float thresholdMax = 20.0f;
    private static float thresholdMin = 10.0f;

    /// <summary>
    /// Set once a swipe is recognised, so one touch yields at most one direction; cleared when a
    /// new touch begins.
    /// </summary>
    private bool processed;
    private Vector2 start;
    private Vector2 end;

    private RunnerController runnerController;

    // Use this for initialization
    void Start() {
        processed = false;
        start = new Vector2(0, 0);
        end = Vector2.zero;
        runnerController = GetComponent<RunnerController>();
    }

    // Update is called once per frame
    void Update() {
        mobileUpdate();
        computerUpdate();
    }

    void mobileUpdate() {
        if (Input.touchCount > 0) {
            if (Input.GetTouch(0).phase == TouchPhase.Began) {
                processed = false;
                start = Input.GetTouch(0).position;
            } else if (Input.GetTouch(0).phase == TouchPhase.Moved && !processed) {
                end = Input.GetTouch(0).position;
                doTouch(thresholdMax);
            } else if (Input.GetTouch(0).phase == TouchPhase.Ended && !processed) {
                end = Input.GetTouch(0).position;
                doTouch(thresholdMin);
                processed = true;
            }
        }

        // Written every frame, even when there is no touch.
        runnerController.tilt = Input.acceleration.x;
    }

    void doTouch(float threshHold) {
        Vector2 offset = end - start;
        // The larger axis decides the direction, so offset (-30, 12) gives west; screen up maps to
        // north, and equal offsets count as vertical.
        if ((Mathf.Abs(end.x - start.x) >= threshHold || Mathf.Abs(end.y - start.y) >= threshHold)) {
            if (Mathf.Abs(offset.x) > Mathf.Abs(offset.y)) {
                if (offset.x < 0) {
                    runnerController.touchingDirection = BlockDirection.west;
                } else {
                    runnerController.touchingDirection = BlockDirection.east;
                }
            } else {
                if (offset.y > 0) {
                    runnerController.touchingDirection = BlockDirection.north;
                } else {
                    runnerController.touchingDirection = BlockDirection.south;
                }
            }
            processed = true;
        }
    }

    void computerUpdate() {
        // GetKeyDown fires once per press, matching one swipe.
        if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            runnerController.touchingDirection = BlockDirection.west;
        } else if (Input.GetKeyDown(KeyCode.RightArrow)) {
            runnerController.touchingDirection = BlockDirection.east;
        } else if (Input.GetKeyDown(KeyCode.UpArrow)) {
            runnerController.touchingDirection = BlockDirection.north;
        } else if (Input.GetKeyDown(KeyCode.DownArrow)) {
            runnerController.touchingDirection = BlockDirection.south;
        }
        if (Input.GetKey(KeyCode.Z)) {
            runnerController.tilt = -0.5f;
        } else if (Input.GetKey(KeyCode.X)) {
            runnerController.tilt = 0.5f;
        }
    }

}
