/*
 * Start is empty, so this component adds no behaviour at runtime.
 */
using UnityEngine;

public class HalloweenDecor : MonoBehaviour
{
    void Start()
    {
    }
}
