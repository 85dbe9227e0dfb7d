/*
 * Attaches a SceneInfo.GrowthHook data record to a scene object, with no behaviour.
 */
using UnityEngine;

public class GrowthHook : MonoBehaviour
{
	public SceneInfo.GrowthHook data;
}
