/*
 * Builds a 25-by-25 ProBuilder plane in Start, then each frame wanders this object over it with
 * Perlin noise and tints the face whose centre is closest in blue. The face tinted on the previous
 * frame is set back to white before the search, so at most one face is blue at a time. Distances
 * are compared in the plane's local space, which is why the wanderer's position is converted
 * before it is matched against FaceCenter.
 */
using ProBuilder2.Common;
using UnityEngine;

public class HighlightNearestFace : MonoBehaviour
{
	public float travel = 50f;

	public float speed = 0.2f;

	private pb_Object target;

	private pb_Face nearest;

	private void Start()
	{
		target = pb_ShapeGenerator.PlaneGenerator(travel, travel, 25, 25, Axis.Up);
		target.SetFaceMaterial(target.faces, pb_Constant.DefaultMaterial);
		target.transform.position = new Vector3(travel * 0.5f, 0f, travel * 0.5f);
		target.ToMesh();
		target.Refresh();
		Camera mainCamera = Camera.main;
		mainCamera.transform.position = new Vector3(25f, 40f, 0f);
		mainCamera.transform.localRotation = Quaternion.Euler(new Vector3(65f, 0f, 0f));
	}

	private void Update()
	{
		float t = Time.time * speed;
		// Perlin noise mostly returns values between 0 and 1, so x and z land roughly between 0
		// and travel (0 to 50 by default), 2 units up.
		Vector3 position = new Vector3(Mathf.PerlinNoise(t, t) * travel, 2f, Mathf.PerlinNoise(t + 1f, t + 1f) * travel);
		base.transform.position = position;
		if (target == null)
		{
			Debug.LogWarning("Missing the ProBuilder Mesh target!");
			return;
		}
		Vector3 point = target.transform.InverseTransformPoint(base.transform.position);
		if (nearest != null)
		{
			target.SetFaceColor(nearest, Color.white);
		}
		int faceCount = target.faces.Length;
		float nearestDistance = float.PositiveInfinity;
		// Face 0 seeds the result, so the plane must have at least one face or this index throws.
		nearest = target.faces[0];
		for (int i = 0; i < faceCount; i++)
		{
			// FaceCenter reads raw vertex positions, so its centre is in the same local space as
			// point.
			float distance = Vector3.Distance(point, FaceCenter(target, target.faces[i]));
			if (distance < nearestDistance)
			{
				nearestDistance = distance;
				nearest = target.faces[i];
			}
		}
		target.SetFaceColor(nearest, Color.blue);
		target.RefreshColors();
	}

	private Vector3 FaceCenter(pb_Object pb, pb_Face face)
	{
		Vector3[] vertices = pb.vertices;
		Vector3 center = Vector3.zero;
		int[] distinctIndices = face.distinctIndices;
		foreach (int index in distinctIndices)
		{
			center.x += vertices[index].x;
			center.y += vertices[index].y;
			center.z += vertices[index].z;
		}
		// The divisor is the number of distinct indices, so each corner counts once; an empty
		// array would give 0/0, a NaN centre.
		float count = face.distinctIndices.Length;
		center.x /= count;
		center.y /= count;
		center.z /= count;
		return center;
	}
}
