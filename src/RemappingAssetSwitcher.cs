/*
 * Shows the input glyph for the named Rewired action on this Image and refreshes it whenever
 * MetaManager signals a control switch. When the glyph is one of the blank key sprites, a text
 * child is created once and filled with the binding's visual name, or its element name if that is
 * empty. For any other glyph, existing text is cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using TMPro;
using System.Linq;

public class RemappingAssetSwitcher : MonoBehaviour
{
	public string actionName;
	public AxisRange axisRange;

	public bool useMouseVersion;

	UnityEngine.UI.Image imageComponent;
	TMP_Text keyboardText;

	private void Start()
	{
		imageComponent = GetComponent<Image>();
		MetaManager.I().controlSwitchDelegate += Switch;
		Switch();
	}

	private void OnDestroy()
	{
		MetaManager.I().controlSwitchDelegate -= Switch;
	}

	void Switch()
	{
		// Unity's overloaded == makes this true for a destroyed component that is still
		// subscribed.
		if (this == null || imageComponent == null)
		{
			return;
		}

		var sprite = ManagerSingleton<InputController>.I().GetIconForAction(actionName, axisRange, useMouseVersion);
		imageComponent.sprite = sprite;

		if (InputSpritesLibrary.Get().emptyKeySprites.Contains(sprite))
		{
			if (keyboardText == null)
			{
				var go = Instantiate(InputSpritesLibrary.Get().textPrefab, transform);
				keyboardText = go.GetComponent<TMP_Text>();
			}

			var entry = ManagerSingleton<InputController>.I().GetGlyphEntryForAction(actionName, axisRange, useMouseVersion);

			if (entry != null && keyboardText)
			{
				keyboardText.text = entry.visualName != "" ? entry.visualName : entry.elementName;
				return;
			}
		}
		else if (keyboardText != null)
		{
			keyboardText.text = "";
		}
	}
}
