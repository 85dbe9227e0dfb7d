/*
 * Flipbook animation over the child objects: each time the timer finishes, it hides the current
 * child, shows the next one (wrapping by modulo) and restarts the timer for 0.02 seconds.
 */
using System.Linq;
using UnityEngine;

public class BeeWing : MonoBehaviour
{
    Timer timer = new Timer();
    private GameObject[] children;
    private int index;
    private void Awake()
    {
        children = GetComponentsInChildren<Transform>(true).Where(o => o != transform).Select(o => o.gameObject).ToArray();
    }

    private void Update()
    {
        timer.OnTick();
        if (!timer.IsFinished())
            return;
        children[index].SetActive(false);
        index = (index + 1) % children.Length;
        children[index].SetActive(true);
        timer.StartTimer(0.02f);
    }
}
