using UnityEngine;

/// <summary>
/// Keeps this light at the camera's position and facing on every frame.
/// </summary>
public class LightController : MonoBehaviour {
    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        this.transform.position = Camera.main.transform.position;
        this.transform.rotation = Camera.main.transform.rotation;
    }
}
