/*
 * Saves a Stats.LoggedAction as its action type int, its details and its number, with its item as
 * a string reference. Load restores these onto the given action, or onto a new one.
 */
using System;

namespace OobSave
{
    [Serializable]
    public class StatsLoggedAction_Save : SaveyDavey
    {
        public int actionType;
        public int details;
        public string item;
        public int number;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved)
                return;

            var thisdata = source as Stats.LoggedAction;

            this.actionType = (int)thisdata.actionType;
            this.details = thisdata.details;
            this.item = GetRef(thisdata.item);
            this.number = thisdata.number;
            thisdata.savedIndex = sm.SaveThis(SD().listOfStatsLoggedAction, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = default)
        {
            if (isLoaded)
                return;

            var data = d as Stats.LoggedAction;
            if (data == null)
                data = new Stats.LoggedAction();

            // The action type int is cast back to Stats.ActionType, and the item reference is
            // resolved with LoadRef and cast to CollectableItem.
            data.actionType = (Stats.ActionType)this.actionType;
            data.details = this.details;
            data.item = (CollectableItem)LoadRef(this.item);
            data.number = this.number;

            this.loaded = data;
            isLoaded = true;

        }
    }
}
