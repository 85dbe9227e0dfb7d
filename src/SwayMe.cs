/*
 * Makes its object sway by putting a new empty parent at its position and attaching NewNewTest to
 * that parent, set to the z axis for mode 0 and the x axis for any other mode. Go runs from Start
 * when auto is set, or from callers such as Snowglobe.Init.
 */
using UnityEngine;

public class SwayMe : MonoBehaviour
{
    public int mode;
    public bool auto;

    public float speed = 1f;
    public float multiplier = 1f;

    void Start()
    {
        if (auto)
            Go();
    }

    public void Go()
    {
        GameObject a = new GameObject();

        NewNewTest t = null;

        // The new parent is placed under the old parent first, so the object keeps its place in
        // the hierarchy; every Go call adds one more parent layer.
        HelperMonkey.ZeroParent(a.transform, transform.parent, false);
        a.transform.position = transform.position;

        transform.parent = a.transform;

        t = a.AddComponent<NewNewTest>();

        if (mode == 0)
        {
            t.zMultiplier = 4f * multiplier;
            t.z = true;
        }
        else
        {
            t.xMultiplier = 4f * multiplier;
            t.x = true;
        }

        t.ySpeed = speed;
    }
    
    void Update()
    {
    }
}
