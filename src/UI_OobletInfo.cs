/*
 * Info panel for a figurine item. Go looks up the species and shows the figurines of the two other
 * rarities and all three seeds, each darkened if the player has never owned it. It also renders
 * the item's mesh, and after wait1 real seconds it writes the species name and description. Update
 * closes the panel when cancel is pressed. Awake brings up the generic modal and sets its canvas
 * sorting order to 199.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using Prime31.ZestKit;

using UnityEngine.UI;

public class UI_OobletInfo : UI_Panel, IRecordInstance
{
    public static UI_OobletInfo instance;

	public EaseType ease1;
	public EaseType ease2;
	public EaseType ease3;
	public EaseType ease4;

	public float duration1;
	public float duration2;
    public float duration3;
    public float duration4;

	public float wait1;
	public float wait2;
    public float wait3;
    public float wait4;

	public Image [] figurines;
	public Image [] seeds;

	public RenderUIMesh figurine;

    public ContainedText oobletDescription;

	public Material darkened;

	OobletSpeciesData oob;

	public Transform oobletHook;
	public Color dark;

	public ContainedText itemName;
    public const string
        itsOobletName = "it's [oobletName]!";

    public void RecordInstance() { instance = this; }

	public void Awake()
	{
		ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, 5);
        // Relies on the GetPanel call just above having left UI_GenericModal.instance set.
        UI_GenericModal.instance.GetComponent<Canvas>().sortingOrder = 199;
    }

	public void Go(FigurineItem itm)
    {
		oob = OobletSpeciesData.Get(itm.species);

		List<OobletSpeciesData.SpeciesVariation.Rarity> rarities = new List<OobletSpeciesData.SpeciesVariation.Rarity>();

		rarities.Add(OobletSpeciesData.SpeciesVariation.Rarity.common);
		rarities.Add(OobletSpeciesData.SpeciesVariation.Rarity.unusual);
		rarities.Add(OobletSpeciesData.SpeciesVariation.Rarity.gleamy);
        // Takes the item's own rarity out of the list, leaving the other two in order. For
        // example, an unusual item leaves [common, gleamy], so figurines[0] shows common and
        // figurines[1] shows gleamy. If the rarity is not in the list, Remove does nothing and
        // common and unusual are shown.
        rarities.Remove(itm.rar);

		RenderOwned(figurines[0], FigurineLibrary.Get().GetFig(itm.species, rarities[0]));
        RenderOwned(figurines[1], FigurineLibrary.Get().GetFig(itm.species, rarities[1]));

		RenderOwned(seeds[0], oob.seed);
        RenderOwned(seeds[1], oob.unusualSeed);
        RenderOwned(seeds[2], oob.gleamySeed);

        figurine.Render(itm.mesh, GraphicsLibrary.Get().biggerSwatch);

		seeds[0].sprite = oob.seed.sprite;

        StartCoroutine(GoRoutine());
	}

	void Update()
	{
		if(closing){

			return;
        }


		InputController ic;
		Rewired.Player p;
		// ic is filled here but not used. The cancel check below goes through the InputController
		// singleton with the player object p.
		InputController.GetInputObjects(out ic, out p);

		if(ManagerSingleton<InputController>.I().CancelBtn(p))
		{
            BeginClose();
		}
	}

	/// <summary>
	/// Owned items get no material and a white tint, so they draw normally. Unowned items get the
	/// darkened material and the dark colour.
	/// </summary>
	void RenderOwned(Image image, CollectableItem itm)
    {
		bool ownah = ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(itm);

		image.sprite = itm.sprite;
		image.material = ownah ? null : darkened;
		image.color = ownah ? Color.white : dark;
    }

	IEnumerator GoRoutine()
	{
        yield return new WaitForSecondsRealtime(wait1);
        ShowReward();

    }

    public void ShowReward()
	{

		ShowOoblet(oob);
    }

    /// <summary>
    /// Ends each mesh render under the panel, including the figurine, before the generic modal is
    /// closed.
    /// </summary>
    public override void OnPanelIsClosing()
    {

        foreach(RenderUIMesh i in GetComponentsInChildren<RenderUIMesh>())
        {
			i.End(0.05f);

        }

		UI_GenericModal.CloseIfInstanced();
    }


    void ShowOoblet(OobletSpeciesData ooblet)
    {
		// Swaps the [oobletName] placeholder for the species' visual name with a plain string
		// replace.
		string name = itsOobletName.Replace("[oobletName]", ooblet.visualName_obj);

        itemName.SetText(name);

		oobletDescription.SetText(ooblet.infoAboutOoblet_obj);
    }

    /// <summary>
    /// True when no instance has been recorded or the recorded one is already closing.
    /// </summary>
    public static bool ClosedOrClosing()
    {
        if (instance == null)
            return true;
        if (instance.closing)
            return true;
        return false;
    }

}
