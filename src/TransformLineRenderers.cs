/*
 * Keeps one LineRenderer per configured group tracing that group's transforms: ReStart creates
 * each renderer on a new GameObject, and Update copies every transform's position into its point
 * each frame.
 */
using UnityEngine;

public class TransformLineRenderers : MonoBehaviour
{

    [System.Serializable]
    public class LineGroup
    {
        public Transform[] transforms;
        public float width;
        public Material material;
        /// <summary>
        /// Runtime only; filled by ReStart and not saved with the component.
        /// </summary>
        [System.NonSerialized]
        public LineRenderer lr;
    }

    public LineGroup[] lines;

    public bool restart;

    void ReStart()
    {

        foreach (LineGroup g in lines)
        {
            // Each call creates new GameObjects, and positionCount is fixed at the transform count
            // when the renderer is made.
            GameObject go = new GameObject();
            g.lr = go.AddComponent<LineRenderer>();
            g.lr.positionCount = g.transforms.Length;
            g.lr.widthMultiplier = g.width;
            g.lr.sharedMaterial = g.material;
        }
    }

    public void Start()
    {
        ReStart();
    }

    private void OnDestroy()
    {
        for (int i = 0; i < lines.Length; i++)
        {
            for (int j = 0; j < lines[i].transforms.Length; j++)
            {
                // Any exception here, such as one from a group with no renderer, is swallowed.
                try
                {
                    Destroy(lines[i].lr.gameObject);
                }
                catch { }
            }
        }
    }

    void Update()
    {
        for (int i = 0; i < lines.Length; i++)
        {
            for (int j = 0; j < lines[i].transforms.Length; j++)
            {
                // Null renderers or transforms are skipped, so the point of a destroyed transform
                // stays where it last was.
                if (lines[i].lr != null && lines[i].transforms[j] != null)
                {
                    lines[i].lr.SetPosition(j, lines[i].transforms[j].position);
                }
            }
        }

        // Setting restart, for example in the Inspector, rebuilds the renderers at the end of the
        // next Update.
        if (restart) { restart = false; ReStart(); }
    }
}
