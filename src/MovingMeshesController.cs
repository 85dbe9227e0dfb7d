/*
 * Finds the scene's MeshFilters whose shared mesh is the grass mesh or one of the tree meshes,
 * then animates them every frame. Grass transforms are turned to face along the reverse of the
 * main camera's forward direction, in batches of 100 per frame. Tree transforms get one shared
 * sine-driven sway rotation, applied on top of the local rotation each had when it was scanned.
 * Start runs both scans once. The trees and their saved rotations live in two parallel arrays that
 * are rebuilt together.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class MovingMeshesController : MonoBehaviour {
    public float amplitude = 1;
    public float ySpeed = 1;

    public Transform[] grassBlades;
    /// <summary>
    /// Start of the next 100-blade batch. It wraps to 0 once it passes the end, so 250 blades are
    /// all covered every 3 frames.
    /// </summary>
    int grassIndex;
    public Mesh grassMesh;

    /// <summary>
    /// Latest sway value, amplitude times sine, recomputed in SwayTrees and read by GetAngle.
    /// </summary>
    public float t;

    public float xMultiplier;
    public float yMultiplier;
    public float zMultiplier;
    /// <summary>
    /// Select which Euler axes receive the sway; a disabled axis contributes 0 degrees.
    /// </summary>
    public bool x;
    public bool y;
    public bool z;

    public Mesh[] treeMeshes;
    public Vector3 offset;

    public Transform[] foundTrees;
    public Quaternion[] foundRotations;
    Quaternion treeRot;

    void Start()
    {
        FindGrassMeshes();
        FindTreeMeshes();
        HelperMonkey.RandomizeBuiltinArray<Transform>(grassBlades);
    }


    /// <summary>
    /// Every 5 seconds, rescans the grass and restarts batching from the first blade of the new
    /// array. It loops until the coroutine is stopped.
    /// </summary>
    public    IEnumerator RefreshRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(5);
            FindGrassMeshes();
            grassIndex = 0;
        }
    }

    void RotateGrasses()
    {
        // The length check covers a partial last batch, and the null check skips blades destroyed
        // since the scan. Every blade gets the same orientation, the reverse of the camera's
        // forward.
        for (int _i = grassIndex; _i < grassIndex + 100; _i++)
        {
            if (_i < grassBlades.Length)
            {
                if (grassBlades[_i] != null)
                    grassBlades[_i].transform.forward = -Camera.main.transform.forward;
            }
        }

        grassIndex += 100;

        if (grassIndex >= grassBlades.Length)
            grassIndex = 0;
    }

    void SwayTrees()
    {
        // For example, amplitude 1 and ySpeed 1 at Time.time = π/2 give t = 1, so with x on and
        // xMultiplier 5 the trees lean 5 degrees about X.
        t = amplitude * Mathf.Sin(ySpeed * Time.time);

        treeRot = Quaternion.Euler(GetAngle());
        // The fixed offset rotation is composed after the sway rotation.
        treeRot *= Quaternion.Euler(offset);

        for (int _i = 0; _i < foundTrees.Length; _i++)
        {
            // Each tree keeps the local rotation captured at scan time, multiplied into
            // localRotation; foundRotations must stay index-aligned with foundTrees.
            foundTrees[_i].localRotation = treeRot * foundRotations[_i];
        }
    }

    Vector3 GetAngle()
    {
        return new Vector3(
                x ? t * xMultiplier : 0,
                y ? t * yMultiplier : 0,
                z ? t * zMultiplier : 0
            );
    }

    void Update()
    {
        RotateGrasses();
        SwayTrees();
    }

    void FindGrassMeshes()
    {
        // Scans the whole scene on every call, including each RefreshRoutine tick.
        MeshFilter[] _meshFilters = FindObjectsOfType<MeshFilter>();
        List<Transform> _rotors = new List<Transform>();

        for (int _i = 0; _i < _meshFilters.Length; _i++)
        {
            if (_meshFilters[_i].sharedMesh == grassMesh)
                _rotors.Add(_meshFilters[_i].transform);
        }

        grassBlades = _rotors.ToArray();
    }

    public void  FindTreeMeshes()
    {
        MeshFilter[] _filters = FindObjectsOfType<MeshFilter>();

        List<Transform> _rotors = new List<Transform>();
        List<Quaternion> _rots = new List<Quaternion>();

        for (int _i = 0; _i < _filters.Length; _i++)
        {
            // The break adds a filter only once, even if several entries in treeMeshes match it.
            foreach (Mesh _m in treeMeshes)
            {
                if (_m == _filters[_i].sharedMesh)
                {
                    _rotors.Add(_filters[_i].transform);
                    // The local rotation at scan time becomes the rest pose that SwayTrees
                    // multiplies onto.
                    _rots.Add(_filters[_i].transform.localRotation);
                    break;
                }
            }

        }

        foundTrees = _rotors.ToArray();
        foundRotations = _rots.ToArray();
    }
}
