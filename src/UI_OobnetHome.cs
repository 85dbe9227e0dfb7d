/*
 * Home page of the in-game browser. HomeInit sets the address bar, paints the logo in four
 * colours, shows or hides the petition tab according to the Oobnet event state, and fills the
 * localized button labels. The Clicked methods are button targets that ask the modal to open
 * another page, so every page change goes through the modal's loading transition.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_OobnetHome : UI_OobnetPage, IRecordInstance
{
    public static UI_OobnetHome instance;

    public GameObject petitionTab;
    public TMP_Text[] oobleLogo;
    public GameObject furnBtn;
    public GameObject clothingBtn;
    public GameObject groceryBtn;
    public GameObject petitionBtn;
    public GameObject plennysBtn;

    public void RecordInstance()
    {
        instance = this;
    }
    public void HomeInit(Texture2D screenshot = null)
    {
        UpdateAddressBar(UI_Oobnet_Purchase.homeAddress.ToString());
        base.Init();

        // render rainbow
        Color[] cols = new Color[4];
        // TryParseHtmlString writes each parsed colour into its array slot, and the four colours
        // are passed together to the rainbow renderer.
        ColorUtility.TryParseHtmlString("#43b5ff", out cols[0]);
        ColorUtility.TryParseHtmlString("#ff688d", out cols[1]);
        ColorUtility.TryParseHtmlString("#fff0a6", out cols[2]);
        ColorUtility.TryParseHtmlString("#6be4a0", out cols[3]);

        oobleLogo[0].text = UI_Oobnet_Purchase.oobleLogoString.ToString();
        // The second logo text gets the same string, but only oobleLogo[0] is given the rainbow
        // colouring.
        oobleLogo[1].text = oobleLogo[0].text;
        NewRainbowText.RenderRainbowText(cols, oobleLogo[0]);

        // are we ready for petitionbol
        if (EnablePetitionTab())
        {            
            // The tab's parent is toggled, so the whole container hides until the story reaches
            // seeOobnetFirstTime.
            petitionTab.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            petitionTab.transform.parent.gameObject.SetActive(false);
        }

        // loc
        BtnString(furnBtn, UI_Oobnet_Purchase.furnitureBtn.ToString());
        BtnString(clothingBtn, UI_Oobnet_Purchase.clothingBtn.ToString());
        BtnString(groceryBtn, UI_Oobnet_Purchase.groceryBtn.ToString());
        BtnString(petitionBtn, UI_Oobnet_Purchase.petitionBtn.ToString());
        BtnString(plennysBtn, UI_Oobnet_Purchase.plennysBtn.ToString());
    }

    private void BtnString(GameObject btnRoot, string str)
    {
        // The label written is the first TMP_Text found under the button root, so the label must
        // be the first text component in that hierarchy.
        btnRoot.GetComponentInChildren<TMP_Text>().text = str;
    }
    
    private bool EnablePetitionTab()
    {
        // This depends on the EventState enum order, since any state declared after seeOobnetFirstTime
        // enables the tab.
        return EventChain_Oobnet.GetES() >= EventChain_Oobnet.EventState.seeOobnetFirstTime;
    }

    public void ClickedFurniture()
    {
        // Routed through the modal so that it updates currentPage and plays the loading
        // transition.
        UI_OobnetModal.instance.OpenWebpage(UILibrary.OobnetWebpage.furniture);
    }
    public void ClickedClothes()
    {
        UI_OobnetModal.instance.OpenWebpage(UILibrary.OobnetWebpage.clothes);
    }
    public void ClickedGroceries()
    {
        UI_OobnetModal.instance.OpenWebpage(UILibrary.OobnetWebpage.groceries);
    }

    public void ClickedPlennys()
    {
        UI_OobnetModal.instance.OpenWebpage(UILibrary.OobnetWebpage.plennys);
    }

    public void ClickedPetition()
    {
        UI_OobnetModal.instance.OpenWebpage(UILibrary.OobnetWebpage.petition);
    }
}
