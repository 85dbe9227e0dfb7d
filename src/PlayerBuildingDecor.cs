/*
 * Decor data asset holding cost, type, texture, meshes, color and UI scale. IsInterior groups
 * three of the five decor types as interior.
 */
using UnityEngine;

public class PlayerBuildingDecor : ScriptableObject
{
	public enum DecorType
	{
		innerWalls,
		flooring,
		outerWalls,
		interiorDecor,
		exteriorDecor
	}

	public string visualName;

	public int cost;

	public DecorType type;

	public Texture2D texture;

	public string usesPrefabTaggedWith;

	public Mesh[] meshes;

	public Color color;

	public Vector2 textureOffset;

	public float scaleInUI = 3f;

	public Material overrideMaterial;

	public bool IsInterior()
	{
		// innerWalls, interiorDecor and flooring count as interior. outerWalls and exteriorDecor
		// do not.
		if (type == DecorType.innerWalls || type == DecorType.interiorDecor || type == DecorType.flooring)
		{
			return true;
		}
		return false;
	}
}
