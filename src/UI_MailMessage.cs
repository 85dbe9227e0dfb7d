/*
 * Shows a received letter in one of two layouts picked from the mail's template, types its text
 * out through a scrolling-text component, and lets the player close it once typing ends. Init
 * picks the layout and calls Init_Normal or Init_Hanker, which fill the address lines, start the
 * typing and start the EndLetter coroutine. EndLetter waits for the typing to finish, signs the
 * letter and sets canClose. Done is bound to the close button: its first press skips the typing,
 * and a later press closes the panel and passes any gift to the reward panel.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using LaundryBear;

public class UI_MailMessage : UI_Panel, IRecordInstance
{
    public static UI_MailMessage instance;
    public void RecordInstance() { instance = this; }
    public TMP_Text btnText;
    public bool canClose = false;

    public override float fontSizeScale => 1.15f;
    public override int panelSizeScale => 105;    
    /// <summary>
    /// The letter being shown; set by Init before either layout is filled.
    /// </summary>
    SentMail mail = null;
    /// <summary>
    /// The scrolling text being typed. Done and EndLetter poll it, so a layout Init must assign it.
    /// </summary>
    NewScrollingText message = null;

    public RectTransform defaultMail;
    public RectTransform hankerMail;
    public RectTransform badgeMail;
    public ListBehaviourHandler hanker_list;
    
    public static TextObject thanksBtn;
    public static TextObject hankerbotName;
    public static TextObject fromPrefix;
    public static TextObject toPrefix;
    public static TextObject xHasAHankerFor;    

    public NewScrollingText main;
    Reward[] customs;

    /// <summary>
    /// Must run before Init, because both layouts call ToString on these static fields.
    /// </summary>
    public static void LocalizeStrings()
    {
        thanksBtn = TextObject.Create("SendableMail/thanksBtn", "thanks {0}!");
        hankerbotName = TextObject.Create("SendableMail/hankerbotName", "Hanker Bot");
        fromPrefix = TextObject.Create("SendableMail/fromPrefix", "From: {0}");
        toPrefix = TextObject.Create("SendableMail/toPrefix", "To: {0}");
        xHasAHankerFor = TextObject.Create("SendableMail/hankerString", "{0} has a hanker for:");
    }

    public void Init(SentMail sentMail)
    {
        TextLibrary.FontCaseHelper(transform);

        this.mail = sentMail;

        // Any other template turns on no layout and fills nothing.
        switch (sentMail.template)
        {
            case SentMail.MailMessageTemplate.normal:
                defaultMail.gameObject.SetActive(true);
                Init_Normal();
                break;
            case SentMail.MailMessageTemplate.hanker:
                hankerMail.gameObject.SetActive(true);
                Init_Hanker();
                break;
            default:
                break;
        }

        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().mailLetterOpenSound);
    }

    /// <summary>
    /// The sender defaults to "n/a" for a mail from nobody, becomes the NPC's short and full names
    /// otherwise, and is replaced by the mail's own custom sender when that is set.
    /// </summary>
    public void Init_Normal()
    {
        string name = "n/a";
        string fname = "n/a";
        if (mail.fromWhom != NPCName.nobody)
        {
            name = StaticNPCData.Get(mail.fromWhom).npcNameShort_obj;
            fname = StaticNPCData.Get(mail.fromWhom).npcName_obj;
        }

		if (mail.customSender_obj != null)
		{
			name = (string)mail.customSender_obj;
			fname = (string)mail.customSender_obj;
		}

        defaultMail.Find("addressPlayer").GetComponent<TMP_Text>().text = toPrefix.ToString(ManagerSingleton<InventoryManager>.I().PlayerName);
        defaultMail.Find("fromwhom").GetComponent<TMP_Text>().text = fromPrefix.ToString(fname);

        var endOfLetter = main.transform.Find("end").GetComponent<TMP_Text>();
        message = main;
        var messageText = StandardReplacer(mail.mailTemplate.Message);
        // Sized from the whole text before typing starts, so the box does not grow while letters
        // appear.
        message.GetComponent<RectTransform>().sizeDelta = message.CalculateHeight(messageText);
        message.BeginWrite(messageText);
        // Cleared here and filled only by EndLetter when typing has finished.
        endOfLetter.text = "";
        btnText.text = thanksBtn.ToString(name);

        // The template's custom sender is applied after the button text, so it changes only the
        // signature passed to EndLetter.
        if (!string.IsNullOrEmpty(mail.mailTemplate.customSender_obj))
        {
            name = mail.mailTemplate.customSender_obj;
            fname = mail.mailTemplate.customSender_obj;
        }

        StartCoroutine(EndLetter(name, endOfLetter));
    }

    public void Init_Hanker()
    {
        hankerMail.Find("addressPlayer").GetComponent<TMP_Text>().text = toPrefix.ToString(ManagerSingleton<InventoryManager>.I().PlayerName);
        hankerMail.Find("fromwhom").GetComponent<TMP_Text>().text = fromPrefix.ToString(hankerbotName.ToString());

        var endOfLetter = hankerMail.Find("end").GetComponent<TMP_Text>();
        message = hankerMail.Find("msg").GetComponent<NewScrollingText>();
        message.BeginWrite(StandardReplacer(mail.customMessage));
        btnText.text = thanksBtn.ToString(hankerbotName.ToString());

        StartCoroutine(EndLetter(hankerbotName.ToString(), endOfLetter));

        // Each hanker list row is drawn by DrawHanker, one row per NPC in the world's hanker list.
        hanker_list.renderDelegate += DrawHanker;
        hanker_list.FillList(ManagerSingleton<WorldManager>.I().hankerNPCs.Count);
    }

    void DrawHanker(int index, Transform root)
    {
        var npc = ManagerSingleton<WorldManager>.I().hankerNPCs[index];
        var item = NPCStatus.Get(npc).hanker;

        root.Find("bgA/txtA").GetComponent<TMP_Text>().text = xHasAHankerFor.ToString(StaticNPCData.Get(npc).npcName_obj);
        root.Find("bgB/txtB").GetComponent<TMP_Text>().text = item.DisplayName().ToUpper();
        // Both images get the same item sprite.
        root.Find("bgC/itmSpriteA").GetComponent<UnityEngine.UI.Image>().sprite = item.Sprite;
        root.Find("bgC/itmSpriteA/itmSpriteB").GetComponent<UnityEngine.UI.Image>().sprite = item.Sprite;
        var im = root.Find("portrait_bg/portrait").GetComponent<UnityEngine.UI.Image>();
        im.sprite = StaticNPCData.Get(npc).portrait;
        // Resizes the portrait to the sprite's own pixel size, since portraits differ in size.
        im.SetNativeSize();
    }

    /// <summary>
    /// Polls once a frame rather than waiting on an event. The real-time wait ignores time scale,
    /// so the 0.1 s pause still passes if the game is paused.
    /// </summary>
    IEnumerator EndLetter (string sender, TMP_Text xxText)
    {
        while (!message.IsComplete())
        {
            yield return null;
        }

        yield return new WaitForSecondsRealtime(0.1f);

        if (xxText != null)
        {
            xxText.text = $"- {sender} xx";
        }

        // Done refuses to close until this is set, so a press during the 0.1 s pause does nothing.
        canClose = true;
        yield break;
    }

    public void Done ()
    {
        // A press while text is still typing shows the full text and does nothing more.
        if (!message.IsComplete())
        {
            message.End();
            return;
        }

        if (!canClose)
        {
            return;
        }

        BeginClose();

        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().mailLetterCloseSound);

        if (mail.HasGift())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(mail.Gift().AsRewards());
        }
    }

    string StandardReplacer(string t)
    {
        // Both spellings of the player-name tag are replaced. For example, "Hi [PLAYER NAME]!"
        // with player name Ana becomes "Hi Ana!".
        return t.Replace("[PLAYERNAME]", ManagerSingleton<InventoryManager>.I().PlayerName).Replace("[PLAYER NAME]", ManagerSingleton<InventoryManager>.I().PlayerName);
    }
}
