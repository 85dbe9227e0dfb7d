/*
 * Each frame turns one grass transform to face the camera's horizontal forward, in a shuffled
 * round-robin, so N grasses each update once every N frames.
 */
using UnityEngine;

public class FaceForward : MonoBehaviour
{
    public Transform[] grasses;
    float lastTick;
    void Start()
    {
        HelperMonkey.RandomizeBuiltinArray(grasses);
    }

    int i;
    void Update()
    {
        lastTick = Time.time;
        var direction = Camera.main.transform.forward;
        direction.y = 0;
        i++;
        if(i >= grasses.Length)
        {
            i = 0;
        }
        grasses[i].forward = direction;
    }
}
