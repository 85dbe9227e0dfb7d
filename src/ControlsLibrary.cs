/*
 * Maps abstract input actions to button sprites for the active control scheme. Each static getter
 * indexes a sprite array with ControlMode, the control scheme cast to int, so every array needs
 * one entry per scheme value. SpriteToRichText builds a TextMeshPro sprite tag and can first swap
 * in a dark variant through parallel lookup arrays. SpawnControlsSpriteText lays text labels over
 * blank key sprites, reading each label from a hidden *name* marker that follows the sprite in the
 * string. HoldOrPress and HoldingOrPressing choose wording from the farm toggle preference.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class ControlsLibrary : ScriptableObject
{
	public Sprite[] primaryBtn;

	public Sprite[] secondaryBtn;

	public Sprite[] tertiaryBtn;

	public Sprite[] altbtnA;

	public Sprite[] altbtnB;

	public Sprite[] cancelBtn;

	public Sprite[] submitBtn;

	public Sprite[] altSubmitBtn;

	public Sprite[] rightBumpBtn;

	public Sprite[] leftBumpBtn;

	public Sprite[] rightTriggerBtn;

	public Sprite[] leftTriggerBtn;

	public Sprite[] grumboireBtn;

	public Sprite[] farmingModeBtn;

	public Sprite[] questToggleBtn;

	public Sprite[] farmingBonusBtn;

	public Sprite[] altButton2;

	public Sprite[] leftBtn;

	public Sprite[] rightBtn;

	public Sprite[] minigameSecondaryBtnSpriteBtn;

	/// <summary>
	/// darkReplace_replaceThis and darkReplace_withThis are parallel arrays: a sprite at index i of
	/// this one is swapped for the sprite at the same index of darkReplace_withThis.
	/// </summary>
	public Sprite[] darkReplace_replaceThis;

	public Sprite[] darkReplace_withThis;

	public static ControlsLibrary Get()
	{
		return DataLibrary.Get().controlsLibrary;
	}

	public static Sprite PrimaryBtnSprite()
	{
		return Get().primaryBtn[ControlMode()];
	}

	public static Sprite FarmingBonusBtn()
	{
		return Get().farmingBonusBtn[ControlMode()];
	}

	/// <summary>
	/// Returns the same sprite as TertiaryBtnSprite.
	/// </summary>
	public static Sprite RotateBtn()
	{
		return Get().tertiaryBtn[ControlMode()];
	}

	public static Sprite SecondaryBtnSprite()
	{
		return Get().secondaryBtn[ControlMode()];
	}

	public static Sprite TertiaryBtnSprite()
	{
		return Get().tertiaryBtn[ControlMode()];
	}

	public static Sprite AltABtnSprite()
	{
		return Get().altbtnA[ControlMode()];
	}

	public static Sprite AltBBtnSprite()
	{
		return Get().altbtnB[ControlMode()];
	}

	public static Sprite CancelBtn()
	{
		return Get().cancelBtn[ControlMode()];
	}

	public static Sprite SubmitBtn()
	{
		return Get().submitBtn[ControlMode()];
	}

	public static Sprite AltSubmitBtn()
	{
		return Get().altSubmitBtn[ControlMode()];
	}

	public static Sprite RightBump()
	{
		return Get().rightBumpBtn[ControlMode()];
	}

	public static Sprite LeftBump()
	{
		return Get().leftBumpBtn[ControlMode()];
	}

	public static Sprite RightTrigger()
	{
		return Get().rightTriggerBtn[ControlMode()];
	}

	public static Sprite LeftTrigger()
	{
		return Get().leftTriggerBtn[ControlMode()];
	}

	public static Sprite GrumboireBtn()
	{
		return Get().grumboireBtn[ControlMode()];
	}

	public static Sprite FarmingModeBtn()
	{
		return Get().farmingModeBtn[ControlMode()];
	}

	public static Sprite QuestToggleBtn()
	{
		return Get().questToggleBtn[ControlMode()];
	}

	public static Sprite AltButton2()
	{
		return Get().altButton2[ControlMode()];
	}

	public static Sprite LeftBtn()
	{
		return Get().leftBtn[ControlMode()];
	}

	public static Sprite RightBtn()
	{
		return Get().rightBtn[ControlMode()];
	}

	public static Sprite MinigameSecondaryBtnSprite()
	{
		return Get().minigameSecondaryBtnSpriteBtn[ControlMode()];
	}

	public static string SpriteToRichText(Sprite sprite, bool dark = false)
	{
		Sprite shownSprite = sprite;
		if (dark)
		{
			shownSprite = FindDarkAlt(sprite);
		}
		// A sprite named btn_a gives <sprite name="btn_a">. Only the name is used, so the sprite
		// has to exist in a sprite asset that the text can reach.
		return "<sprite name=\"[spritename]\">".Replace("[spritename]", shownSprite.name);
	}

	public static string SpriteToRichText_New(Sprite sprite)
	{
		Sprite shownSprite = sprite;
		return "<sprite name=\"[spritename]\">".Replace("[spritename]", shownSprite.name);
	}

	public static Sprite FindDarkAlt(Sprite sprite)
	{
		// With no replacement list, every sprite is returned unchanged.
		if (Get().darkReplace_replaceThis == null || Get().darkReplace_replaceThis.Length == 0)
		{
			return sprite;
		}
		for (int i = 0; i < Get().darkReplace_replaceThis.Length; i++)
		{
			if (Get().darkReplace_replaceThis[i] == sprite)
			{
				// darkReplace_withThis must be at least as long as darkReplace_replaceThis for
				// each matched index to resolve.
				return Get().darkReplace_withThis[i];
			}
		}
		return sprite;
	}

	public static void SpawnControlsSpriteText(TMP_Text textComponent)
	{
		// Rebuilds textInfo so the character and sprite positions read below match the current
		// text.
		textComponent.ForceMeshUpdate();
		Transform spriteSubmesh = null;
		foreach (Transform child in textComponent.transform)
		{
			// TextMeshPro keeps inline sprites in a child object with this name. Its children are
			// the labels made by earlier calls, which are destroyed before new ones are made.
			if (child.name == "TMP SubMeshUI [TextMeshPro/Sprite]")
			{
				spriteSubmesh = child;
				break;
			}
		}
		if (spriteSubmesh != null)
		{
			foreach (Transform child in spriteSubmesh)
			{
				Object.Destroy(child.gameObject);
			}
		}
		else
		{
			return;
		}
		TMP_TextInfo textInfo = textComponent.textInfo;
		for (int i = 0; i < textInfo.characterCount; i++)
		{
			TMP_CharacterInfo charInfo = textInfo.characterInfo[i];
			if (charInfo.elementType != TMP_TextElementType.Sprite)
			{
				continue;
			}
			Sprite sprite = charInfo.spriteAsset.spriteGlyphTable[charInfo.spriteIndex].sprite;
			if (Enumerable.Contains(InputSpritesLibrary.Get().emptyKeySprites, sprite))
			{
				string text = "";
				bool inMarker = false;
				// Reads the characters after the blank sprite. The first must be '*', everything
				// up to the next '*' becomes the label, and that closing star stops the scan. For
				// example, a sprite followed by *Shift* gives the label Shift.
				for (int j = i + 1; j < textInfo.characterCount; j++)
				{
					char character = textInfo.characterInfo[j].character;
					if (character != '*' && !inMarker)
					{
						Debug.LogError("There's no sprite visual name hidden in this string to update the controls sprite!");
						return;
					}
					if (character == '*' && !inMarker)
					{
						inMarker = true;
						continue;
					}
					if (character == '*' && inMarker)
					{
						inMarker = false;
						break;
					}
					text += character;
				}
				string value = "<size=0>*" + text + "*</size>";
				int startIndex = textComponent.text.IndexOf(value);
				// Removes the hidden "<size=0>*label*</size>" text from the string so the marker
				// no longer takes up space once the label shows the name.
				textComponent.text = textComponent.text.Remove(startIndex, value.Length);
				GameObject label = Object.Instantiate(InputSpritesLibrary.Get().textPrefab, spriteSubmesh);
				label.GetComponent<TMP_Text>().text = text;
				// The label is sized to the sprite's quad and centred on it, using the corners
				// TextMeshPro reports for that character.
				Vector3 size = charInfo.topRight - charInfo.bottomLeft;
				Vector3 centre = (charInfo.topRight + charInfo.bottomLeft) / 2f;
				RectTransform labelRect = label.GetComponent<RectTransform>();
				labelRect.anchorMax = new Vector2(0.5f, 0.5f);
				labelRect.anchorMin = new Vector2(0.5f, 0.5f);
				labelRect.sizeDelta = new Vector2(size.x, size.y);
				labelRect.anchoredPosition3D = centre;
			}
		}
		// Rebuilds the mesh again because the text string changed above.
		textComponent.ForceMeshUpdate();
	}

	/// <summary>
	/// This int is the index into every sprite array in this class.
	/// </summary>
	public static int ControlMode()
	{
		return (int)MetaManager.I().ControlScheme();
	}

	public static string HoldingOrPressing()
	{
		// With the farm toggle off the wording is "holding", and with it on the wording is
		// "pressing". HoldOrPress follows the same rule.
		if (!MetaManager.I().UserPrefs().farmToggle)
		{
			return "holding";
		}
		return "pressing";
	}

	public static string HoldOrPress()
	{
		if (!MetaManager.I().UserPrefs().farmToggle)
		{
			return "hold";
		}
		return "press";
	}
}
