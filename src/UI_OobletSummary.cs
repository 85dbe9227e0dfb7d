/*
 * Summary popup listing the ooblet kinds in the player's reachable regions. Init takes one entry
 * per non-timid herd, from the starting area and from each area that has been visited or unlocked,
 * removes entries equal by OobletDrawData.Equals and fills the list. Each row shows the model in
 * colour if its species was seen, or greyed out and named "?" if not, along with its region.
 * Update redraws every row's model each frame at its "hk" child.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UI_OobletSummary : UI_Panel, IRecordInstance
{
    public static UI_OobletSummary instance;
    public Color gleamyTextColor;
    public Color unusualTextColor;
    public ListBehaviourHandler lbh;
    public TMP_Text msg;

    public List<OobletDrawData> drawThese;

    public void RecordInstance()
    {
        instance = this;
    }

    public void Init()
    {
        drawThese = new List<OobletDrawData>();

        // which maps to check for oobs?
        List<SceneTag> biomes = new List<SceneTag>();
        biomes.Add(SceneTag.newBadgetown_whitebox);
        if (WildlandsChallenge.VisitedMamoonia()) biomes.Add(SceneTag.mamoonia);
        if (WildlandsChallenge.VisitedNullwhere()) biomes.Add(SceneTag.nullwhereTrail);
        if (WildlandsChallenge.VisitedPortforward()) biomes.Add(SceneTag.portForward);
        if (WildlandsChallenge.VisitedPantsabearHill()) biomes.Add(SceneTag.pantsabearHill);
        if (WildlandsChallenge.VisitedTippyTop()) biomes.Add(SceneTag.tippytop);
        if (WildlandsChallenge.UnlockedMine()) biomes.Add(SceneTag.bungleMine);

        for (int i = 0; i < biomes.Count; i++)
        {
            for (int j = 0; j < RegionLog.Get(biomes[i]).herdLogs.Length; j++)
            {
                HerdLog hl = RegionLog.Get(biomes[i]).herdLogs[j];
                if (hl.HerdIsTimid()) continue;
                // Only the first ooblet of each herd is used. Its species and the integer value of
                // its rarity pick a preview variation, and that variation's Clone() result is what
                // the row draws.
                OobletStats primaryOoblet = hl.ooblets[0];
                OobletStats animalToUseAsBase = OobletLibrary.Get().GetOobletType(primaryOoblet.oobletType.species).GetVariationPreviewHelpers()[(int)primaryOoblet.rarity];

                drawThese.Add(new OobletDrawData(animalToUseAsBase.Clone(), OobletLibrary.GetBiomeForScene(biomes[i])));
            }
        }

        // clear out animals that are pretty much identical.
        drawThese = HelperMonkey.ClearDuplicates(drawThese);

        // Rows are built after duplicates are removed, so each row index maps straight into
        // drawThese.
        lbh.renderDelegate += RenderOoblet;
        lbh.FillList(drawThese.Count);

    }

    void RenderOoblet(int index, Transform root)
    {
        OobletStats s = drawThese[index].oobletStats;

        bool have = Stats.LoggedOoblet.OobletWasSeen(s.oobletType.species);

        if (have)
        {
            s.UIOoblet(4, false, true, false).TryFreeze(false, null);
        }
        else
        {
            s.UIOoblet(4, false, true, false).TryFreeze(true, GraphicsLibrary.Get().greyedOutOobletMatC);
        }

        // The gleamy badge and the coloured names appear only for seen species. The unusual colour
        // replaces the plain text, and the gleamy colour applies only to gleamy rarity.
        bool gleamRender = have && s.rarity == OobletSpeciesData.SpeciesVariation.Rarity.gleamy;
        bool unusualRender = have && s.rarity == OobletSpeciesData.SpeciesVariation.Rarity.unusual;
        root.Find("gleamy").gameObject.SetActive(gleamRender);
        string textWithColor = (gleamRender)?"<color=#" + ColorUtility.ToHtmlStringRGB(gleamyTextColor) + ">[oob]</color>" : "[oob]";
        if (unusualRender)
        {
            textWithColor = "<color=#" + ColorUtility.ToHtmlStringRGB(unusualTextColor) + ">[oob]</color>";
        }
        // The "[oob]" placeholder is swapped for the species name only after any colour tags are
        // wrapped around it.
        textWithColor = textWithColor.Replace("[oob]", s.oobletType.visualName_obj);
        root.Find("oobletName").GetComponent<ContainedText>().SetText((have)? textWithColor : "?");

        string regionName = SceneInfo.BiomeName(drawThese[index].biomeType);
        

        root.Find("oobletRegion").GetComponent<ContainedText>().SetText(regionName);
    }

    public void Update()
    {
        for (int i = 0; i < lbh.uiList.items.Length; i++)
        {
            drawThese[i].oobletStats.UIOoblet(4, false, true, false).BeDrawn(lbh.uiList.items[i].transform.Find("hk"));
        }
    }

    public void DoneBtn ()
    {
        // Presses during the open or close animation are ignored, so End runs at most once per
        // closing.
        if (closing) return;
        if (opening) return;

        End();
    }

    void End ()
    {
        BeginClose();
        UI_GenericModal.CloseIfInstanced();
        // After this panel, any open generic modal closes too, and control passes on to the day
        // summary.
        UI_DaySummary.ActionIfApplicable();
    }

    public class OobletDrawData
    {
        public OobletStats oobletStats;
        public Biome biomeType;

        public OobletDrawData (OobletStats newStats, Biome newBiome)
        {
            oobletStats = newStats;
            biomeType = newBiome;
        }

        /// <summary>
        /// The object overload forwards to the typed one. Two entries match when type, rarity and
        /// biome all match, so the same kind found in two biomes gives two rows.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            OobletDrawData other = obj as OobletDrawData;
            if (other == null) return false;
            else return Equals(other);
        }

        public bool Equals (OobletDrawData other)
        {
            if (other == null) return false;
            return oobletStats.oobletType == other.oobletStats.oobletType && 
                oobletStats.rarity == other.oobletStats.rarity &&
                biomeType.Equals(other.biomeType);
        }
    }
}
