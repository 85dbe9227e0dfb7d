/*
 * Pops a coloured number over an ooblet and keeps it pinned to a world point. Go spawns a hidden
 * world anchor just above the ooblet's top and a UI copy of the number prefab, then starts two
 * coroutines that share that anchor. AnimatePooper destroys the anchor after testTime seconds.
 * MapInWorldToUI projects the anchor to the screen every frame and removes the UI copy once the
 * anchor has been destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using Prime31.ZestKit;

using UnityEngine.UI;

public class UI_OobletFloatingData : UI_Panel
{
    public static UI_OobletFloatingData instance;

	public RectTransform testBox;

	Camera cam;

    public Canvas canvas;

	List<Transform> inWorldHooks;

	public GameObject hpPrefab;

	public GameObject blobbyPrefab;

    public Color testColor;

    public float testTime;

    public float distance;

    public float time1;

    public float time2;

    public float scale;

    public float time3;

    public EaseType ease1;

    public EaseType ease2;

    public float testMultiplier;

    public float testMultiplier1;

    /// <summary>
    /// colors needs at least three entries: [0] tints the number text and the world material, [1]
    /// the background text, and [2] the background image. An amount of zero returns at once and
    /// spawns nothing.
    /// </summary>
    public void Go(OobletController mc, int amount, Color[] colors)
	{
		if(amount == 0)
		{
			return;
		}

		if(inWorldHooks == null)
		{
			inWorldHooks = new List<Transform>();
        }

		GameObject blobbyInstance = MakeBlobby();

        // Hides the prefab's mesh so only the UI number shows. Child 0 stays in use as the point
        // that MapInWorldToUI tracks.
        blobbyInstance.transform.GetChild(0).GetComponent<MeshRenderer>().enabled = false;

		// Sets the colour on the material that GraphicsLibrary holds, so anything drawn with that
		// same material changes colour too.
		GraphicsLibrary.Get().reColourableMaterial.color = colors[0];

		blobbyInstance.transform.position = mc.FindTop().position + Vector3.up * 0.2f;

		inWorldHooks.Add(blobbyInstance.transform);

		// The copy is cloned as a sibling of the prefab, under the same canvas parent. It is
		// switched on only after its texts and colours are set.
		RectTransform hpInstance = (RectTransform)(Instantiate(hpPrefab, hpPrefab.transform.parent) as GameObject).transform;

        TMP_Text hpText = hpInstance.Find("text").GetComponent<TMP_Text>();

		hpText.text = amount.ToString();

        hpText.color = colors[0];

        TMP_Text hpBGText = hpInstance.Find("text_bg").GetComponent<TMP_Text>();

        hpBGText.text = amount.ToString();

		hpBGText.color = colors[1];

		hpInstance.Find("bg").GetComponent<Image>().color = colors[2];

        hpInstance.gameObject.SetActive(true);

		CanvasGroup hpCG = hpInstance.GetComponent<CanvasGroup>();

		StartCoroutine(AnimatePooper(blobbyInstance.transform, hpCG));

		StartCoroutine(MapInWorldToUI(blobbyInstance.transform.GetChild(0), hpInstance));

	}

	/// <summary>
	/// Wraps the prefab instance in a new empty parent and returns that parent. Go positions the
	/// wrapper, and GetChild(0) on it is the prefab instance.
	/// </summary>
	GameObject MakeBlobby()
	{
		GameObject btransform = Instantiate(blobbyPrefab) as GameObject;

		btransform.transform.parent = new GameObject().transform;

        return btransform.transform.parent.gameObject;
    }

	IEnumerator MapInWorldToUI(Transform inWorld, RectTransform uiInstance)
	{

		// Unity's null check is also true for destroyed objects. Destroying the wrapper in
		// AnimatePooper also destroys this child, which ends the loop.
		while(inWorld != null)
		{
			ShowThisOne(inWorld, uiInstance);

			yield return null;
        }

		Destroy(uiInstance.gameObject);

    }

	IEnumerator AnimatePooper(Transform pooper, CanvasGroup cg)
	{
		yield return new WaitForSeconds(testTime);

        Destroy(pooper.gameObject);

	}

	public void ShowThisOne(Transform t, RectTransform ui)
	{
		// Turns screen pixels into canvas units. For example, a point at (800, 450) with
		// scaleFactor 2 gives anchoredPosition (400, 225).
		ui.anchoredPosition = ScreenPosition(t.position) / canvas.scaleFactor;

        ui.localScale = t.localScale * testMultiplier;
    }

	Vector3 ScreenPosition(Vector3 worldPosition)
	{
		// Caches Camera.main on first use and looks it up again if the cached camera is gone. With
		// no camera at all, the label is placed at the origin.
		if(!cam)
		{
			cam = Camera.main;
		}

		if(!cam)
		{
            return new Vector3(0, 0, 0);
        }

		return cam.WorldToScreenPoint(worldPosition);
    }

}
