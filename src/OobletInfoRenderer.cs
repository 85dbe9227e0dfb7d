/*
 * Fills the optional UI widgets with an ooblet's XP, name and level, skipping any widget that is
 * not assigned. The XP target is the threshold for the next level: XP 40 with a target of 100
 * shows "40/100" and sets the meter to 40 of 100.
 */
using UnityEngine;
using TMPro;

public class OobletInfoRenderer : MonoBehaviour
{
    public TMP_Text egoVal;
    public UI_LinearMeter egoMeter;


    public TMPro.TMP_Text xpVal;
    public UI_LinearMeter xpMeter;

    public TMP_Text oobletName, oobletLevel;


    public void Render(OobletStats ooblet) {
        int xpThreshHold = ooblet.oobletType.XPTargetForNextMobletLevel(ooblet.level);

        if (xpMeter) {
            xpMeter.HardSet(ooblet.XP, xpThreshHold);
        }

        if (xpVal) {
            xpVal.text = ooblet.XP.ToString() + "/" + xpThreshHold.ToString();
        }

        if (oobletName) {
            oobletName.text = ooblet.oobletType.visualName_obj;
        }

        if (oobletLevel) {
            // Looks up the localized "UI_misc/lvl" text, with "lvl {0}" as the default, and fills
            // in the level.
            oobletLevel.text = TextObject.Create("UI_misc/lvl", "lvl {0}").ToString(ooblet.level.ToString());
        }
    }
}
