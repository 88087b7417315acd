/*
 * Places the camera behind and above a target and adds a short side-to-side wobble. Update drives
 * the wobble from the time that shakeCamera stores. smoothFollow, when called each frame, eases
 * the camera's yaw and height toward the target's. It then puts the camera a set horizontal
 * distance behind the target along that eased yaw and turns it to look at the target.
 */
using UnityEngine;

public class CameraController : MonoBehaviour {
    private float shakeStart;
    private int shakeCount;
    private readonly float shakeTimeLast = 0.6f;

    // Use this for initialization
    void Start() {
        shakeCount = 0;
    }

    // Update is called once per frame
    void Update() {
        shakeCount++;
        float timeDelta = Time.time - shakeStart;
        // Rotates only on even frames and alternates the direction: count 2 gives -1 degree, count
        // 4 gives +1, and so on, until 0.6 s after the shake began.
        if (timeDelta <= shakeTimeLast && shakeCount % 2 == 0) {
            Camera.main.transform.Rotate(Vector3.up, ((shakeCount / 2) % 2 != 0) ? -1 : 1);
        }
    }

    public void shakeCamera() {
        shakeStart = Time.time;
        shakeCount = 0;
    }

    public void smoothFollow(Camera camera, Transform target, Vector3 damping, RunnerStatus runnerStatus, float runnerTime) {
        float distance = 10;
        float altitude = 5;
        float stiff = 1.0f;
        float adDistance = distance;
        float adStiff = 2.0f;
        float adStiff2 = 6.0f;

        if (!target) {
            return;
        }

        if (damping.x != 0) {
            adStiff = damping.x;
            adStiff2 = damping.y;
            stiff = damping.z;
            adDistance = (new Vector2(camera.transform.position.x, camera.transform.position.z) -
                          new Vector2(target.transform.position.x, target.transform.position.z)).magnitude;
            // Mathf.Lerp clamps its factor to 0..1, so before runnerTime 1.5 the camera keeps its
            // current distance; with stiff 1 at runnerTime 2, a distance of 4 becomes 7.
            adDistance = Mathf.Lerp(adDistance, distance, stiff * (runnerTime - 1.5f));
        }

        if (runnerStatus == RunnerStatus.slide) {
            altitude = 2;
        }

        float wantedRotationAngle = target.eulerAngles.y;
        float wantedHeight = target.position.y + altitude;

        float currentRotationAngle = camera.transform.eulerAngles.y;
        float currentHeight = camera.transform.position.y;

        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, adStiff2 * Time.deltaTime);
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, adStiff * Time.deltaTime);

        Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        camera.transform.position = target.position;
        camera.transform.position -= currentRotation * Vector3.forward * adDistance;

        camera.transform.position = new Vector3(camera.transform.position.x, currentHeight, camera.transform.position.z);

        camera.transform.LookAt(target);
    }
}
