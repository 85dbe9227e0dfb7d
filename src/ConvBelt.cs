/*
 * Spawns belt items at rate per second, handing this belt's mesh, scale and texture to
 * ConvBeltItem.Go. The static Goofy and DeGoofy calls find the first belt with a matching name.
 * Goofy switches it to speed 6 and rate 3 with physics on new items, and DeGoofy restores the
 * field defaults of 2, 1 and no physics.
 */
using UnityEngine;

public class ConvBelt : MonoBehaviour
{
    public Transform[] beltPositions;
    public float spit;
    public Vector3 offset;
    public Texture2D textureIfApplicable;
    internal int numberOfPhysicals;

    public float rate = 1;
    public float speed = 2;
    public float scale = 1;
    public Mesh msh;

    public const float phsForce = 30;

    public string beltName;
    public bool allNewItemsUsePhysics;    //makes all new items that spawn on this belt fall off.
    public int physicsPoint;
    public float explode;
    public AudioSequence audioHit;

    void Update ()
    {
        spit += Time.deltaTime;
		// Example: rate 3 gives an interval of 1/3 second. Resetting the timer to 0 drops any
		// overshoot. A rate of 0 makes the limit infinite, so nothing spawns.
		if(spit >= 1 / rate)
        {
            spit = 0;
            Spit();
        }
	}

    public static void Goofy(string beltName)
    {
        // Only the first belt found with this name changes, and any others with the same name keep
        // their settings.
        foreach (ConvBelt cb in FindObjectsOfType<ConvBelt>())
        {
            if (cb.beltName == beltName)
            {
                cb.Goofy();
                return;
            }
        }
    }
    public static void DeGoofy(string beltName)
    {
        foreach (ConvBelt cb in FindObjectsOfType<ConvBelt>())
        {
            if (cb.beltName == beltName)
            {
                cb.DeGoofy();
                return;
            }
        }
    }

    public void Goofy()
    {
        speed = 6;
        allNewItemsUsePhysics = true;
        rate = 3;
    }
    public void DeGoofy()
    {
        speed = 2;
        allNewItemsUsePhysics = false;
        rate = 1;
    }

    private void Spit()
    {
        ConvBeltItem.Go(this, msh, scale, textureIfApplicable);
    }
}
