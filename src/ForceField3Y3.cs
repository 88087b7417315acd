/*
 * Shows a shield sphere around the runner while the public isOn flag is set. Start builds a sphere
 * primitive that casts and receives no shadows and uses the assigned effect material. Each frame
 * Update either hides the sphere or moves it onto the runner.
 */
using UnityEngine;

public class ForceField3Y3 : MonoBehaviour {
    public Material effect;
    public bool isOn;
    private GameObject sphere;
    private float sphereRadius;
    private Vector3 sphereCenter;
    private GameObject runner;
    private RunnerController runnerController;

    // Use this for initialization
    void Start() {
        isOn = false;
        sphereRadius = 1.8f;
        sphereCenter = this.transform.position;

        sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.transform.localScale = new Vector3(sphereRadius, sphereRadius, sphereRadius);
        sphere.transform.position = sphereCenter;
        sphere.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        sphere.GetComponent<Renderer>().receiveShadows = false;
        sphere.GetComponent<Renderer>().material = effect;

        runner = GameObject.FindGameObjectWithTag(Constants.Runner_tag);
        runnerController = runner.GetComponent<RunnerController>();
    }

    // Update is called once per frame
    void Update() {
        if (isOn) {
            if (runnerController.runnerStatus == RunnerStatus.slide) {
                // When the runner slides, the sphere sits at the runner's position moved back
                // against the heading by 5/6 of a unit, because directionToOffset gives 5 units;
                // otherwise it sits 0.8 units above the runner.
                sphere.transform.position = runner.transform.position - Helper.directionToOffset(runnerController.runnerDirection) / 6.0f;
            } else {
                sphere.transform.position = runner.transform.position + Vector3.up * 0.8f;
            }
            sphere.SetActive(true);
        } else {
            sphere.SetActive(false);
        }
    }
}
