// Stand-in for ProBuilder 2's mesh types that src/HighlightNearestFace.cs uses (pb_Object, pb_Face, pb_ShapeGenerator …): a generated plane kept as vertices, faces and per-face colour/material state.
using UnityEngine;

namespace ProBuilder2.Common
{
    public enum Axis
    {
        Right,
        Left,
        Up,
        Down,
        Forward,
        Backward
    }

    public class pb_Face
    {
        public int[] distinctIndices;
        public Color color = Color.white;
        public Material material;

        public pb_Face(int[] distinctIndices)
        {
            this.distinctIndices = distinctIndices;
        }
    }

    public class pb_Object : MonoBehaviour
    {
        public Vector3[] vertices = new Vector3[0];
        public pb_Face[] faces = new pb_Face[0];

        public void SetFaceMaterial(pb_Face[] targetFaces, Material material)
        {
            if (targetFaces == null) return;
            foreach (pb_Face f in targetFaces) if (f != null) f.material = material;
        }

        public void SetFaceColor(pb_Face face, Color color)
        {
            if (face != null) face.color = color;
        }

        /// <summary>Nothing is drawn here, so building the mesh changes nothing.</summary>
        public void ToMesh() { }

        /// <summary>
        /// Empty, like RefreshColors, where ProBuilder's versions update the mesh's UVs, normals
        /// and colours; here colour and material changes stay only on the pb_Face objects.
        /// </summary>
        public void Refresh() { }

        public void RefreshColors() { }
    }

    public static class pb_Constant
    {
        static Material s_defaultMaterial;

        public static Material DefaultMaterial
        {
            get
            {
                if (s_defaultMaterial == null) s_defaultMaterial = new Material(Shader.Find("Standard"));
                return s_defaultMaterial;
            }
        }
    }

    public static class pb_ShapeGenerator
    {
        /// <summary>
        /// A width × height plane centred on the object's origin, split into (widthCuts+1) ×
        /// (heightCuts+1) quad faces of four vertices each, facing the given axis.
        /// </summary>
        public static pb_Object PlaneGenerator(float width, float height, int widthCuts, int heightCuts, Axis axis)
        {
            int cols = Mathf.Max(0, widthCuts) + 1;
            int rows = Mathf.Max(0, heightCuts) + 1;
            var verts = new Vector3[cols * rows * 4];
            var faces = new pb_Face[cols * rows];
            float cw = width / cols;
            float ch = height / rows;
            int v = 0;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    float x0 = -width * 0.5f + c * cw, x1 = x0 + cw;
                    float y0 = -height * 0.5f + r * ch, y1 = y0 + ch;
                    verts[v + 0] = Place(x0, y0, axis);
                    verts[v + 1] = Place(x1, y0, axis);
                    verts[v + 2] = Place(x0, y1, axis);
                    verts[v + 3] = Place(x1, y1, axis);
                    faces[r * cols + c] = new pb_Face(new[] { v, v + 1, v + 2, v + 3 });
                    v += 4;
                }
            }

            var go = new GameObject("Plane");
            pb_Object pb = go.AddComponent<pb_Object>();
            pb.vertices = verts;
            pb.faces = faces;
            return pb;
        }

        static Vector3 Place(float a, float b, Axis axis)
        {
            switch (axis)
            {
                case Axis.Up:
                case Axis.Down:
                    return new Vector3(a, 0f, b);
                case Axis.Forward:
                case Axis.Backward:
                    return new Vector3(a, b, 0f);
                default:
                    return new Vector3(0f, b, a);
            }
        }
    }
}
