/*
 * Once at Start, and only while EventChain_HalloweenEvent.Running() is true, sets the colour of a
 * Light on this same object, if there is one, to test2.
 */
using UnityEngine;

public class HalloweenLight : MonoBehaviour
{
    public Color test2 = new Color(0.27f, 0.76f, 0.32f);
    private Light mLight;

    void Start()
    {
        if (EventChain_HalloweenEvent.Running())
        {
            if (TryGetComponent(out mLight))
            {
                mLight.color = test2;
            }
        }
    }
}
