/*
 * Saves a Reward as its type, its quantity and a string reference to its item. Load restores it by
 * casting the type back to Reward.RewardType and resolving the item through LoadRef.
 */
using System;

namespace OobSave
{
    [Serializable]
    public class Reward_Save : SaveyDavey
    {
        public int rewardType;
        public int quantity;
        public string item;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved)
                return;

            var thisdata = source as Reward;

            this.rewardType = (int)thisdata.rewardType;
            this.quantity = thisdata.quantity;
            // The item is kept as the string reference GetRef returns, not by value; on load
            // LoadRef resolves it and the result is cast to OobletsItem.
            this.item = GetRef(thisdata.item);

            thisdata.savedIndex = sm.SaveThis(SD().listOfReward, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = default)
        {
            if (isLoaded)
                return;

            var data = d as Reward;
            if (data == null)
                data = new Reward();

            data.rewardType = (Reward.RewardType)this.rewardType;
            data.quantity = this.quantity;
            data.item = (OobletsItem)LoadRef(this.item);

            this.loaded = data;
            isLoaded = true;

        }
    }
}
