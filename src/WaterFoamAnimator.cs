/*
 * Animates a foam material. Start gives this renderer its own copy of the material, so the changes
 * do not reach other renderers. A coroutine picks a new alpha cutoff target every 0.2 to 1.5
 * seconds. Update eases toward that target, scrolls the texture sideways and bobs it on a sine
 * wave.
 */
using UnityEngine;
using System.Collections;

public class WaterFoamAnimator : MonoBehaviour 
{
	public float offsetSpeed;
	public float amplitude, speed, interpolateSpeed = 2;
	private float cutOffTarget, cutOffCurrent;
	private Vector2 textureOffset;
	public float cutOffMin, cutOffMax;
	private Material instancedMaterial;
	
	void Start () 
	{
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		instancedMaterial = Instantiate ( meshRenderer.sharedMaterial );
		GetComponent<MeshRenderer>().sharedMaterial = instancedMaterial;
		StartCoroutine ( AnimateCutoff() );
	}

	IEnumerator AnimateCutoff ()
	{
		while ( true )
		{
			float wait = UnityEngine.Random.Range ( 0.2f, 1.5f );
			yield return new WaitForSeconds( wait );
			cutOffTarget = UnityEngine.Random.Range ( cutOffMax, cutOffMin );
		}
	}

	void Update () 
	{
		// Exponential ease: each frame closes the deltaTime times interpolateSpeed fraction of the
		// gap to the target.
		cutOffCurrent = Mathf.Lerp ( cutOffCurrent, cutOffTarget, Time.deltaTime * interpolateSpeed );
		instancedMaterial.SetFloat ( "_Cutoff", cutOffCurrent );
		
		textureOffset.x += Time.deltaTime * offsetSpeed;
		// The x offset keeps adding up each frame, while the y offset is recomputed from the time
		// alone and stays within plus or minus amplitude.
		textureOffset.y = amplitude * Mathf.Sin(speed * Time.time);
		
		instancedMaterial.SetTextureOffset("_MainTex", textureOffset);
	}
}
