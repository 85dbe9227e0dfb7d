/*
 * Base for every item type here. It holds the mesh, replacement textures or material, sprite, icon
 * pose and the raw display and description text. Text is localized through LocThis, which builds a
 * key from the entry name, asset name and referenceUUID. Rendering uses a replacement texture when
 * one is set, and otherwise a replacement material or the shared biggerSwatch. Most members are
 * virtual and overridden by the item subclasses.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OobletsItem : ReferenceableObject
{
	public enum ColorTag
	{
		none,
		green,
		red,
		white,
		pink,
		yellow,
		black,
		blue,
		teal
	}

	public bool unusedAsset;

	public Mesh mesh;

	public Texture2D replacementTexture;

	public Texture2D forSale_replacementTexture;

	public Material replacementMaterial;

	public Sprite sprite;

	public ColorTag colorTag;

	public Vector3 positionForIcon;

	public Vector3 rotationForIcon;

	[TextArea(2, 5)]
	public string description;

	[TextArea(1, 5)]
	public string todoNotes;

	public string dispName;

	public string dispName_p;

	public string overrideLocGroup = "";

	public string description_obj => LocThis("description_", description);

	public string LocThis(string entryName, string entry, ColorTag colorTagIfApplicable = ColorTag.none)
	{
		// The key joins the pieces directly. For example, entry "displayName_", asset "Carrot" and
		// UUID "ab12" give "oobletsItem/displayName_Carrot_ab12". The raw entry text is passed
		// with the key.
		TextObject textObject = TextObject.Create("oobletsItem/" + entryName + name + "_" + referenceUUID, entry);
		string text = (string)textObject;
		// A [colorTag] placeholder is replaced with the localized color name. ColorTag.none leaves
		// the text unchanged.
		if (colorTagIfApplicable != ColorTag.none)
		{
			text = text.Replace("[colorTag]", (string)TextObject.Create("colorTag/" + colorTagIfApplicable, ColorTagName(colorTagIfApplicable)));
		}
		return text;
	}

	private string ColorTagName(ColorTag ct)
	{
		return ct switch
		{
			ColorTag.green => "Green", 
			ColorTag.red => "Red", 
			ColorTag.white => "White", 
			ColorTag.pink => "Pink", 
			ColorTag.yellow => "Yellow", 
			ColorTag.black => "Black", 
			ColorTag.blue => "Blue", 
			ColorTag.teal => "Teal", 
			_ => "", 
		};
	}

	public string displayName_obj => LocThis("displayName_", dispName, colorTag);

	public string displayName_plural_obj
	{
		get
		{
			// This entry name has no trailing underscore, so the key reads "displayName_plural"
			// followed directly by the asset name. "[lang missing]" falls back to the singular
			// name.
			string text = LocThis("displayName_plural", dispName_p);
			if (text == "[lang missing]")
			{
				return displayName_obj;
			}
			return text;
		}
	}

	public virtual Sprite Sprite => sprite;

	public virtual bool useReplacementTexture => replacementTexture != null;

	public virtual bool useReplacementTextureInShop => TextureInShop() != null;

	public virtual bool useReplacementMaterial => replacementMaterial != null;

	/// <summary>
	/// The shop uses forSale_replacementTexture first, then replacementTexture, and otherwise null.
	/// useReplacementTextureInShop follows the same order.
	/// </summary>
	public Texture2D TextureInShop()
	{
		if (forSale_replacementTexture != null)
		{
			return forSale_replacementTexture;
		}
		if (replacementTexture != null)
		{
			return replacementTexture;
		}
		return null;
	}

	public virtual string GetDescription(bool appendDetails = true)
	{
		return "";
	}

	public virtual Mesh GetMesh(int itemVariation = 0)
	{
		return mesh;
	}

	public string QuantifiedName(int amt)
	{
		// Only an amount of exactly 1 is singular, so 0 and 2 both use the plural name.
		return DisplayName(amt != 1);
	}

	public virtual Texture2D GetTexture()
	{
		return replacementTexture;
	}

	public virtual float GetJunkGetSizeMultiplier()
	{
		return 1.5f;
	}

	public virtual float GetSparkleSpendMultiplier()
	{
		return 1f;
	}

	public virtual Mesh GetUIMesh(bool center = false)
	{
		return mesh;
	}

	public virtual string DisplayName(bool plural = false)
	{
		if (!plural)
		{
			return displayName_obj;
		}
		// An empty plural text also falls back to the singular name.
		if (!(displayName_plural_obj == ""))
		{
			return displayName_plural_obj;
		}
		return displayName_obj;
	}

	public bool JunkGet_FaceForward()
	{
		// Only CollectableItem instances carry tags, so other items never face forward.
		CollectableItem collectableItem = this as CollectableItem;
		if (collectableItem == null)
		{
			return false;
		}
		return collectableItem.IsTaggedAs(ItemTag.junkGetFaceForward);
	}

	public virtual void RenderUIMesh(RenderUIMesh msh)
	{
		// A replacement texture takes precedence. Without one, the centered UI mesh uses
		// replacementMaterial if it is set, or biggerSwatch otherwise.
		if (useReplacementTexture)
		{
			msh.Render(GetUIMesh(center: true), null, GetTexture());
		}
		else
		{
			msh.Render(GetUIMesh(center: true), useReplacementMaterial ? replacementMaterial : GraphicsLibrary.Get().biggerSwatch);
		}
		if (JunkGet_FaceForward())
		{
			msh.FaceForward();
		}
	}

	public virtual void DrawSprite(Image img)
	{
		img.sprite = Sprite;
		img.transform.localScale = Vector3.one;
	}

	public virtual bool PreciousOrRare()
	{
		return false;
	}

	public virtual GameObject RenderInWorld()
	{
		if (useReplacementTexture)
		{
			return HelperMonkey.MakeMesh(GetMesh(), replacementTexture);
		}
		return HelperMonkey.MakeMesh(GetMesh());
	}
}
