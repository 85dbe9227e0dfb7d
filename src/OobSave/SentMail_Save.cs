/*
 * Saves the fields of a SentMail in three forms. The mail template becomes a string reference, the
 * sender and template kind become enum ints, and the text and day values are stored as they are.
 * The custom gift is stored as an index that is resolved through
 * listOfItemLibraryItemAndAmountGroup. Load reverses each of these conversions onto the given
 * SentMail, or onto a new one.
 */
using System;

namespace OobSave
{
    [Serializable]
    public class SentMail_Save : SaveyDavey
    {
        public string mailTemplate;
        public int fromWhom;
        public int deliverOnDay;
        public int template;
        public string customMessage;
        public string customSender;
        public bool hasCustomGift;
        public int customGift;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved)
                return;

            var thisdata = source as SentMail;

            this.mailTemplate = GetRef(thisdata.mailTemplate);
            this.fromWhom = (int)thisdata.fromWhom;
            this.deliverOnDay = thisdata.deliverOnDay;
            this.template = (int)thisdata.template;
            this.customMessage = thisdata.customMessage;
            this.customSender = thisdata.customSender;
            this.hasCustomGift = thisdata.hasCustomGift;
            // The gift group is stored as the int that GetSaved returns, and Load turns it back
            // into an ItemLibrary.ItemAndAmountGroup with GetLoadedObject. hasCustomGift is stored
            // separately from it.
            this.customGift = sm.GetSaved(thisdata.customGift);
            thisdata.savedIndex = sm.SaveThis(SD().listOfSentMail, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = default)
        {
            if (isLoaded)
                return;

            var data = d as SentMail;
            if (data == null)
                data = new SentMail();

            data.mailTemplate = (SendableMailData)LoadRef(this.mailTemplate);
            // Casting back to NPCName accepts any stored int, including one with no named member.
            data.fromWhom = (NPCName)this.fromWhom;
            data.deliverOnDay = this.deliverOnDay;
            data.template = (SentMail.MailMessageTemplate)this.template;
            data.customMessage = this.customMessage;
            data.customSender = this.customSender;
            data.hasCustomGift = this.hasCustomGift;
            data.customGift = SM().GetLoadedObject<ItemLibrary.ItemAndAmountGroup, ItemLibraryItemAndAmountGroup_Save>(this.customGift, SD().listOfItemLibraryItemAndAmountGroup);

            this.loaded = data;
            isLoaded = true;

        }
    }
}
