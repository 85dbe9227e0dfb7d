/*
 * Cycles the MeshFilter's shared mesh through meshes, one step each time interval seconds pass,
 * forward or in reverse, wrapping at both ends.
 */
using UnityEngine;

public class MeshAnimation : MonoBehaviour
{
    public float interval = 1.0f;
    public Mesh[] meshes;
    MeshFilter meshFilter;
    int i = 0;
    float lastFrame = 0;
    public bool reverse;
    void Awake()
    {
        meshFilter = GetComponent<MeshFilter>();
    }

    void Update()
    {
        if(Time.time > lastFrame+ interval)
        {
            lastFrame = Time.time;
            meshFilter.sharedMesh = meshes[i];
            if (reverse)
            {
                i--;
            }
            else
            {
                i++;
            }
            // Wrapping runs after the step. For example, with 3 meshes and reverse set, index 0
            // becomes -1 and then 2.
            if(i> meshes.Length-1)
            {
                i = 0;
            }

            if (i<0)
            {
                i = meshes.Length - 1;
            }
        }
    }
}
