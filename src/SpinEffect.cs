/*
 * Each frame, moves every object in spinners upward and turns it about its Y axis, while the
 * upward speed itself grows by acceleration per second, so the rise keeps speeding up.
 */
using UnityEngine;

public class SpinEffect : MonoBehaviour {
    public GameObject[] spinners;
    private Vector3 position;
    private Vector3 euler;

    public float translationSpeed;
    public float rotationSpeed;
    public float acceleration;
    void Start() {

    }

    void Update() {
        translationSpeed += Time.deltaTime * acceleration;
        for(int i = 0; i < spinners.Length; i++) {
            position = spinners[i].transform.position;
            euler = spinners[i].transform.eulerAngles;

            position.y += Time.deltaTime * translationSpeed;
            euler.y += Time.deltaTime * rotationSpeed;

            spinners[i].transform.position = position;
            spinners[i].transform.eulerAngles = euler;
        }
    }
}
