/*
 * One queued or delivered mail: the template it came from, a sender (either an NPC or a custom
 * name), a delivery day and an optional custom gift. The static SendMailMessage overloads build
 * one and hand it to InventoryManager.SendMail, and it saves itself through SentMail_Save.
 */
using UnityEngine;
using OobSave;

[System.Serializable]
public class SentMail : SaveableClass
{
    public SendableMailData mailTemplate;
    public NPCName fromWhom;
    public int deliverOnDay;
    public MailMessageTemplate template;
    public string customSender;
    public int helperInt;

    /// <summary>
    /// Null when customSender is empty; otherwise a TextObject built from the name under
    /// "SendableMail" with the prefix "customSender_".
    /// </summary>
    public TextObject customSender_obj
    {
        get
        {
            if (string.IsNullOrEmpty(customSender))
                return null;
            return TextObject.QuickObj(customSender, "SendableMail", 20, "customSender_", "");
        }
    }

    public bool hasCustomGift;
    public ItemLibrary.ItemAndAmountGroup customGift;

    public string customMessage = "";

    // For SaveablesLoader
    public SentMail() { }

    // Main constructor
    public SentMail(SendableMailData mm, NPCName sender, int relativeDay = 1)
    {
        // The delivery day is relative to today: on day 10, the default of 1 gives day 11.
        mailTemplate = mm;
        fromWhom = sender;
        deliverOnDay = GameManager.I().day + relativeDay;
    }

    public SentMail(SendableMailData mm, string senderString, int relativeDay = 1)
    {
        mailTemplate = mm;
        // String senders leave fromWhom as NPCName.nobody and keep the name in customSender
        // instead.
        fromWhom = NPCName.nobody;
        customSender = senderString;
        deliverOnDay = GameManager.I().day + relativeDay;
    }

    public static SentMail SendMailMessage(SendableMailData dat, NPCName fromWhom, int relativeDay = 1)
    {
        var mess = new SentMail(dat, fromWhom, relativeDay);
        InventoryManager.I().SendMail(mess);
        return mess;
    }

    public static SentMail SendMailMessage(SendableMailData dat, string fromWhom, int relativeDay = 1)
    {
        var mess = new SentMail(dat, fromWhom, relativeDay);
        InventoryManager.I().SendMail(mess);
        return mess;
    }

    /// <summary>
    /// A custom gift takes precedence over the template's gift; the result is null when HasGift is
    /// false.
    /// </summary>
    public ItemLibrary.ItemAndAmountGroup Gift()
    {
        if (!HasGift())
            return null;
        if (!hasCustomGift)
        {
            return mailTemplate.giftItems;
        }
        else
        {
            return customGift;
        }
    }

    /// <summary>
    /// hasCustomGift alone counts as a gift even if customGift is unset; otherwise the template
    /// must carry at least one item.
    /// </summary>
    public bool HasGift()
    {
        if (hasCustomGift)
            return true;
        return mailTemplate != null && mailTemplate.giftItems != null && mailTemplate.giftItems.items != null && mailTemplate.giftItems.items.Length > 0;
    }

    public enum MailMessageTemplate
    {
        normal,
        hanker,
        customBadge
    }

    #region ISAVEABLE
    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    public bool isImportantInstance
    {
        get
        {
            return true;
        }
    }
    /// <summary>
    /// Each call creates a new SentMail_Save to do the serialization.
    /// </summary>
    public void Save(NewSaveManager saveManager)
    {
        var s = new SentMail_Save();
        s.Save(saveManager, this);
    }
    #endregion
}
