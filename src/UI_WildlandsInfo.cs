/*
 * Shows the info panel for a locked wildlands area: Init picks the area name and puts its unlock
 * level into the description, and Update closes the panel on cancel input once it is neither
 * opening nor closing. LocalizeStrings has to run first so the static text objects exist.
 */
using TMPro;
using UnityEngine;

//i could make this one the same as the submit one with energy restore (design constraints ;) )
public class UI_WildlandsInfo : UI_Panel
{
    static TextObject descText;

    static TextObject wildlandsAreaA;
    static TextObject wildlandsAreaB;
    static TextObject wildlandsAreaC;

    public ContainedText header;
    public ContainedText desc;

    public static void LocalizeStrings()
    {
        descText = TextObject.Create("UI_Wildlands/info_desc", "Help Outgrid with wildlands projects to unlock this area!\n(Unlocks at level {0})", "");

        wildlandsAreaA = TextObject.Create("UI_Wildlands/name_areaA", "Spicyspear Scrub", "");
        wildlandsAreaB = TextObject.Create("UI_Wildlands/name_areaB", "Droneydrip Pond", "");
        wildlandsAreaC = TextObject.Create("UI_Wildlands/name_areaC", "Nurnycrop Crag", "");
    }

    internal void Init(string unlock)
    {
        // Wraps the level in rich-text tags for offset, size and colour before it fills descText's
        // {0}; "fishing" inserts 6.
        string noz = "<voffset=-2.5><size=150%><color=#FF7676>{0}</color></size></voffset>";

        // An unknown key leaves the header and description as they were.
        switch (unlock)
        {
            case "spicy":

                header.SetText(wildlandsAreaA);
                desc.text = descText.ToString(string.Format(noz, "2"));

                break;
            case "fishing":
                header.SetText(wildlandsAreaB);
                desc.text = descText.ToString(string.Format(noz, "6"));
                break;
            case "mine":
                header.SetText(wildlandsAreaC);
                desc.text = descText.ToString(string.Format(noz, "10"));
                break;

            default:
                break;
        }
    }

    void Update()
    {
        if (opening || closing)
        {
            return;
        }

        InputController.GetInputObjects(out InputController inp, out Rewired.Player d_playerInput);
        if (inp.CancelBtn(d_playerInput))
        {
            BeginClose();
            return;
        }
    }
}
