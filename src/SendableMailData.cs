/*
 * Serializable mail template holding the message text, an optional custom sender and gift items,
 * with localized text looked up per template through its referenceUUID. Send queues a SentMail
 * through SentMail.SendMailMessage and records the template in WorldItemManager's everSentMail
 * list, which EverSent then checks.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SendableMailData : ReferenceableObject
{
    [TextArea(15, 20)] public string message;

    /// <summary>
    /// Creates a TextObject keyed "SendableMail/message_" plus this template's referenceUUID, with
    /// message as its text, and returns it as a string.
    /// </summary>
    public string message_obj
    {
        get
        {
            TextObject obj = TextObject.Create("SendableMail/message_" + referenceUUID, message, "");
            return obj.ToString();
        }
    }

    public string customSender;
    public string customSender_obj
    {
        get
        {
            TextObject obj = TextObject.Create("SendableMail/customSender_" + referenceUUID, customSender, "");
            return obj.ToString();
        }
    }

    public ItemLibrary.ItemAndAmountGroup giftItems;

    public bool clearOutDuplicatesOfThisMail;

    public string Message
    {
        get
        {
            return GraphicsLibrary.Highlight_Col(message_obj, "#FF6141", "hl");
        }
    }

    /// <summary>
    /// Returns false while the everSentMail list has never been created.
    /// </summary>
    public bool EverSent()
    {
        if (WorldItemManager.I().everSentMail == null)
            return false;
        return WorldItemManager.I().everSentMail.Contains(this);
    }

    /// <summary>
    /// The list is created on first use, and each send appends the template again, so the list can
    /// hold duplicates.
    /// </summary>
    public SentMail Send(NPCName npc, int inDays = 1)
    {
        var m = SentMail.SendMailMessage(this, npc, inDays);

        if (WorldItemManager.I().everSentMail == null)
            WorldItemManager.I().everSentMail = new List<SendableMailData>();
        WorldItemManager.I().everSentMail.Add(this);

        return m;
    }

    public SentMail Send(string senderName, int inDays = 1)
    {
        var m = SentMail.SendMailMessage(this, senderName, inDays);

        if (WorldItemManager.I().everSentMail == null)
            WorldItemManager.I().everSentMail = new List<SendableMailData>();
        WorldItemManager.I().everSentMail.Add(this);

        return m;
    }
}
