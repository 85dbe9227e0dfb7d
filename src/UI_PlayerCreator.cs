/*
 * Runs a three-step character creator for skin colour, hair shape and hair colour, each a
 * ListBehaviourHandler list filled from ItemLibrary arrays. Start wires each list's render
 * delegate to draw its entries. It hooks the change handlers to submit when the mouse is in use,
 * and to select otherwise, so a controller applies a choice just by moving onto it. The section
 * field steps from 0 to 2 through Confirm and BackStep, and ActiveSection restyles the section
 * panels only for non-mouse input. The lastIndex fields hold each chosen list position, with -1
 * meaning not chosen. Update enables the done button once all three are set, and Done hands over
 * to UI_OutfitChooser.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31.ZestKit;
using TMPro;
using System.Collections.Generic;


public class UI_PlayerCreator : UI_Panel, IRecordInstance
{
    /// <summary>
    /// Set by RecordInstance.
    /// </summary>
    public static UI_PlayerCreator instance;

    public ListBehaviourHandler hairColourLbh;
    public ListBehaviourHandler skinColourLbh;
    public ListBehaviourHandler hairShapeLbh;

    /// <summary>
    /// Panels indexed 0 for skin colour, 1 for hair shape and 2 for hair colour, matching the
    /// indexes used by ToggleDots and the Change handlers.
    /// </summary>
    public CanvasGroup[] sections;

    public EaseType easeType;

    public Color activeColor_text;
    public Color activeColor_bg;
    public Color inactiveColor_text;
    public Color inactiveColor_bg;

    public CameraSetting cs;

    public TMP_Text[] playerName;

    public AltButtonJuice2 doneBtn;

    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// A position in the matching playerCreator_possible array, not the library's own hair or
    /// colour index; -1 means nothing picked yet.
    /// </summary>
    int lastIndex_hair = -1;
    int lastIndex_skin = -1;
    int lastIndex_hairColour = -1;

    /// <summary>
    /// True for the first 0.25 seconds (see JustOpened); Update ignores input and ChangeSkinColour
    /// ignores selections during it, so a select event raised while the panel opens, such as from
    /// Start's SelectAButton, is not taken as a choice.
    /// </summary>
    bool justOpened = true;

    /// <summary>
    /// Current step, kept between 0 and 2 by Confirm and BackStep.
    /// </summary>
    int section;

    void Start()
    {

        InputController input;
        Rewired.Player controller;
        InputController.GetInputObjects(out input, out controller);


        // With a controller every choice starts at entry 0, since browsing applies it anyway; with
        // a mouse nothing counts as chosen until clicked, which keeps the done button disabled.
        lastIndex_hair = input.UsingMouse() ? -1 : 0;
        lastIndex_hairColour = input.UsingMouse() ? -1 : 0;
        lastIndex_skin = input.UsingMouse() ? -1 : 0;

        // Update re-evaluates this every frame once the opening delay ends.
        doneBtn.Disable(true);

        StartCoroutine(JustOpened());

        string CharacterName = UI_SaveFileCreator2.heyThereHeader.ToString(ManagerSingleton<InventoryManager>.I().PlayerName);
        foreach (TMP_Text t in playerName)
        {
            t.text = CharacterName;
        }
        // Only playerName[2] gets the rainbow treatment, so the array needs at least three
        // entries.
        RainbowText.RenderRainbowText(GraphicsLibrary.Get().rainbowText, playerName[2]);

        CameraLerp.instance.ChangeTargetToPlayer();
        CameraLerp.instance.SwitchState(cs);

        // Resets the skin to library index 0 and refreshes the model before the lists are built.
        ManagerSingleton<InventoryManager>.I().playerSkinIndex = 0;
        PlayerCreator.SkinColorChanged();

        hairColourLbh.renderDelegate += DrawHairColour;
        if (input.UsingMouse())
        {
            hairColourLbh.submitDelegate += ChangeHairColour;
        }
        else
        {
            hairColourLbh.selectDelegate += ChangeHairColour;
        }
        // The list index handed to the draw and change delegates is a position in this array.
        hairColourLbh.FillList(ItemLibrary.Get().playerCreator_possibleHairColours.Length);

        skinColourLbh.renderDelegate += DrawSkinColour;
        if (input.UsingMouse())
        {
            skinColourLbh.submitDelegate += ChangeSkinColour;
        }
        else
        {
            skinColourLbh.selectDelegate += ChangeSkinColour;
        }
        skinColourLbh.FillList(ItemLibrary.Get().playerCreator_possibleSkinColours.Length);


        hairShapeLbh.renderDelegate += DrawHair;
        if (input.UsingMouse())
        {
            hairShapeLbh.submitDelegate += ChangeHair;
        }
        else
        {
            hairShapeLbh.selectDelegate += ChangeHair;
        }
        hairShapeLbh.FillList(ItemLibrary.Get().playerCreator_possibleHairs.Length);

        // Returns at once for mouse input, leaving all sections as laid out.
        ActiveSection(0);


        // Focuses the remembered skin entry, or the first one when the choice is unset (-1).
        ManagerSingleton<UIManager>.I().SelectAButton(skinColourLbh.uiList.items[lastIndex_skin == -1 ? 0: lastIndex_skin].transform);
    }

    IEnumerator<WaitForSeconds> JustOpened()
    {
        justOpened = true;

        yield return new WaitForSeconds(0.25f);

        justOpened = false;
    }

    /// <summary>
    /// Sets both the group flag and each child Button, so buttons follow the section state.
    /// </summary>
    void MakeInteractable(CanvasGroup cg, bool toggle)
    {
        cg.interactable = toggle;
        foreach (Button b in cg.GetComponentsInChildren<Button>())
        {
            b.interactable = toggle;
        }
    }


    /// <summary>
    /// Non-active sections tween to 70% scale and the inactive background over 0.3 s, independent
    /// of time scale. They also become non-interactable and show a dot on their chosen entry. The
    /// active section returns to full scale, takes the active colours, becomes interactable and
    /// hides its dots.
    /// </summary>
    void ActiveSection(int index)
    {
        InputController input;
        Rewired.Player controller;
        InputController.GetInputObjects(out input, out controller);

        if (input.UsingMouse())
        {
            return;
        }

        for (int i = 0; i < sections.Length; i++)
        {
            if (i != index)
            {
                sections[i].transform.ZKlocalScaleTo(Vector3.one * 0.7f, 0.3f).setEaseType(easeType).setIsTimeScaleIndependent().start();
                MakeInteractable(sections[i], false);
                sections[i].GetComponent<Image>().ZKcolorTo(inactiveColor_bg, 0.3f).setEaseType(EaseType.Linear).setIsTimeScaleIndependent().start();
                // Relies on each section having a child named "header" with a TMP_Text.
                sections[i].transform.Find("header").GetComponent<TMP_Text>().color = inactiveColor_text;
                ToggleDots(i, true);
            }
        }

        sections[index].transform.ZKlocalScaleTo(Vector3.one * 1f, 0.3f).setEaseType(easeType).setIsTimeScaleIndependent().start();
        sections[index].GetComponent<Image>().ZKcolorTo(activeColor_bg, 0.3f).setEaseType(EaseType.Linear).setIsTimeScaleIndependent().start();
        sections[index].transform.Find("header").GetComponent<TMP_Text>().color = activeColor_text;
        MakeInteractable(sections[index], true);
        ToggleDots(index, false);

        ListBehaviourHandler lbh = sections[index].GetComponentInChildren<ListBehaviourHandler>();
        // Callers set section to index before calling, so this picks the remembered choice of the
        // section being activated.
        int colorIndex = (section == 0) ? lastIndex_skin : ((section == 1) ? lastIndex_hair : lastIndex_hairColour);
        lbh.TryToSelectIndex_FallBacktoClosest(colorIndex);
    }

    /// <summary>
    /// When toggle is true, shows the "dot" child only on the chosen entry, and hides all dots when
    /// it is false; an unset choice (-1) marks entry 0. Example: lastIndex_hair 3 with toggle true
    /// shows the dot on item 3 of section 1 only.
    /// </summary>
    void ToggleDots(int section, bool toggle)
    {
        int i = (section == 0) ? lastIndex_skin : ((section == 1) ? lastIndex_hair : lastIndex_hairColour);
        if (i == -1)
        {
            i = 0;
        }
        ListBehaviourHandler lbh = sections[section].GetComponentInChildren<ListBehaviourHandler>();
        for (int j = 0; j < lbh.uiList.items.Length; j++)
        {
            bool doToggle = false;
            if (j == i && toggle)
            {
                doToggle = true;
            }
            lbh.uiList.items[j].transform.Find("dot").gameObject.SetActive(doToggle);
        }
    }

    /// <summary>
    /// Advances one section; no effect on the last one.
    /// </summary>
    void Confirm()
    {
        if (section == 2)
        {
            return;
        }
        section++;
        ActiveSection(section);
    }

    /// <summary>
    /// Goes back one section; no effect on the first one.
    /// </summary>
    void BackStep()
    {
        if (section == 0)
        {
            return;
        }
        section--;
        ActiveSection(section);
    }

    void DrawHair(int index, Transform root)
    {
        HairMeshItem hairItem = ItemLibrary.Get().playerCreator_possibleHairs[index];

        root.Find("btn_root/icon").GetComponent<Image>().sprite = hairItem.Sprite;
    }

    /// <summary>
    /// Two-step lookup: the list index picks an entry in playerCreator_possibleHairColours, whose
    /// value indexes ItemLibrary.hairColours. Colour B fills the button background and A fills its
    /// "fg" child.
    /// </summary>
    void DrawHairColour(int index, Transform root)
    {
        int hairColorIndex = ItemLibrary.Get().playerCreator_possibleHairColours[index];

        NumberLibrary.ColourPairing c = ItemLibrary.Get().hairColours[hairColorIndex];

        root.Find("btn_root").GetComponent<Image>().color = c.B;
        root.Find("btn_root/fg").GetComponent<Image>().color = c.A;
    }

    /// <summary>
    /// Always false with a mouse, so mouse users advance only through buttons.
    /// </summary>
    bool ConfirmBtn(InputController input, Rewired.Player controller)
    {
        if (input.UsingMouse())
        {
            return false;
        }
        return (input.ClickOrConfirm(controller));
    }


    public void Done()
    {
        InputController input;
        Rewired.Player controller;
        InputController.GetInputObjects(out input, out controller);

        // The missing-choice check applies only to mouse input. A controller starts with every
        // index at 0, so all choices are already set.
        if (input.UsingMouse() && doneBtn.IsDisabled())
        {
            string error = "";
            if(lastIndex_hair == -1)
            {
                error = UI_SaveFileCreator2.pleaseChooseError1.ToString();
            }
            // Checks run hair, hair colour, then skin, and each overwrites error, so when several
            // are missing the skin message is shown.
            if (lastIndex_hairColour == -1)
            {
                error = UI_SaveFileCreator2.pleaseChooseError2.ToString();
            }
            if (lastIndex_skin == -1)
            {
                error = UI_SaveFileCreator2.pleaseChooseError3.ToString();
            }
            if (error != "")
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(error, -1, false, true, true);
            }
            return;
        }




        // Closes this panel and requests UI_OutfitChooser from UIManager.
        BeginClose();

        ManagerSingleton<UIManager>.I().GetPanel<UI_OutfitChooser>();
    }

    void Update()
    {
        if (justOpened)
        {
            return;
        }

        // opening and closing are inherited panel flags; input is ignored while the panel
        // animates.
        if (opening || closing)
        {
            return;
        }

        InputController input;
        Rewired.Player controller;
        InputController.GetInputObjects(out input, out controller);

        if (ConfirmBtn(input, controller))
        {
            // On the last section, confirm finishes instead of advancing.
            if (section == 2)
            {
                Done();
                return;
            }
            else
            {
                Confirm();
            }

        }

        if (input.CancelBtn(controller))
        {
            // Cancelling on the first section leaves the creator and goes back to
            // UI_SaveFileCreator2.
            if(section == 0)
            {
                BeginClose();

                ManagerSingleton<UIManager>.I().GetPanel<UI_SaveFileCreator2>();
                return;
            }
            else
            {
                BackStep();
            }
        }

        // Recomputed every frame so the button tracks the three choices.
        if (lastIndex_hair == -1 || lastIndex_hairColour == -1 || lastIndex_skin == -1)
        {
            doneBtn.Disable(true);
        }
        else
        {
            doneBtn.UnDisable(true);
        }
    }

    /// <summary>
    /// Stores the library hair colour index (not the list position) in InventoryManager and
    /// refreshes the model's hair. With a mouse it redraws section 2's dots, since ActiveSection
    /// does nothing for mouse input.
    /// </summary>
    void ChangeHairColour(int index, Transform root)
    {
        int hairColorIndex = ItemLibrary.Get().playerCreator_possibleHairColours[index];

        ManagerSingleton<InventoryManager>.I().hairColor = hairColorIndex;
        PlayerCreator.worldInstance.UpdateHair();

        lastIndex_hairColour = index;

        InputController input;
        Rewired.Player controller;
        InputController.GetInputObjects(out input, out controller);
        if (input.UsingMouse())
        {
            ToggleDots(2, true);
        }
    }

    /// <summary>
    /// Also sets the eyebrow colour from the chosen skin's matchingEyebrow, and refreshes both on
    /// the model.
    /// </summary>
    void ChangeSkinColour(int index, Transform root)
    {
        if (justOpened)
        {
            return;
        }

        int skinColorIndex = ItemLibrary.Get().playerCreator_possibleSkinColours[index];

        ManagerSingleton<InventoryManager>.I().playerSkinIndex = skinColorIndex;
        ManagerSingleton<InventoryManager>.I().eyebrowColour = ItemLibrary.Get().playerSkins[skinColorIndex].matchingEyebrow;
        PlayerCreator.SkinColorChanged();
        PlayerCreator.EyebrowColorChanged();

        lastIndex_skin = index;
        InputController input;
        Rewired.Player controller;
        InputController.GetInputObjects(out input, out controller);
        if (input.UsingMouse())
        {
            ToggleDots(0, true);
        }
    }

    /// <summary>
    /// Stores the HairMeshItem itself rather than an index, then refreshes the model's hair.
    /// </summary>
    void ChangeHair(int index, Transform root)
    {
        HairMeshItem hairItem = ItemLibrary.Get().playerCreator_possibleHairs[index];

        ManagerSingleton<InventoryManager>.I().hair = hairItem;
        PlayerCreator.worldInstance.UpdateHair();

        lastIndex_hair = index;
        InputController input;
        Rewired.Player controller;
        InputController.GetInputObjects(out input, out controller);
        if (input.UsingMouse())
        {
            ToggleDots(1, true);
        }
    }

    /// <summary>
    /// Same two-step lookup as DrawHairColour, going through playerSkins[].asColour.
    /// </summary>
    void DrawSkinColour(int index, Transform root)
    {
        int skinColorIndex = ItemLibrary.Get().playerCreator_possibleSkinColours[index];

        NumberLibrary.ColourPairing c = ItemLibrary.Get().playerSkins[skinColorIndex].asColour;

        root.Find("btn_root").GetComponent<Image>().color = c.B;
        root.Find("btn_root/fg").GetComponent<Image>().color = c.A;
    }
}
