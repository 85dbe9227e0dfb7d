/*
 * Snaps a placement position to a 1-unit or 0.5-unit grid and adds a quarter-unit offset on each
 * axis according to whether the footprint along it is odd or even. Odd rotation steps swap the x
 * and z footprint.
 */
using UnityEngine;

public class NewPlaceItemSnapper : MonoBehaviour
{
    public static Vector3 SnappedPos(Vector3 src, bool halfTiles, int x, int z, int rot)
    {
        // E.g. full tiles, x=2, z=1, rot=1: tX=1 and tZ=2, and after inversion offX is false and
        // offZ true, so 0.25 is added to x only.
        int tX = rot % 2 == 0 ? x : z;
        int tZ = rot % 2 == 0 ? z : x;
        bool offX = tX % 2 != 0;
        bool offZ = tZ % 2 != 0;
        if (!halfTiles)
        {
            offX = !offX;
            offZ = !offZ;
        }
        if (halfTiles)
            return SnapMeHaf(src) + new Vector3(offX ? 0 : 0.25f, 0, offZ ? 0 : 0.25f);
        else
            return SnapMeFull(src) + new Vector3(offX ? 0 : 0.25f, 0, offZ ? 0 : 0.25f);
    }
    public static Vector3 SnapMeFull(Vector3 src)
    {
        return new Vector3(RoundedTo(src.x, 1), src.y, RoundedTo(src.z, 1));
    }
    public static Vector3 SnapMeHaf(Vector3 src)
    {
        Vector3 tPos = src;
        tPos = new Vector3(RoundedTo(tPos.x, 2f), tPos.y, RoundedTo(tPos.z, 2f));
        tPos += new Vector3(.25f, 0f, .25f);
        return tPos;
    }
    public static float RoundedTo(float src, float val)
    {
        return Mathf.Round(src * val) / val;
    }
}
