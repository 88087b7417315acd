using UnityEngine;

public class CutterRotate : MonoBehaviour {
    private Vector3 rotation = new Vector3(0, 0, 1);
    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        // Spins 600 degrees per second around the local z axis.
        transform.Rotate(rotation * Time.deltaTime * 60 * 10);
    }
}
