/*
 * Records a HarvestedItem.PlayerEffect's value, duration and isNotNull flag in serializable form
 * and copies them back onto the given effect or a new one. Save skips sources already saved and
 * stores the index that SaveThis returns for listOfHarvestedItemPlayerEffect as savedIndex.
 */
using UnityEngine;

namespace OobSave
{
    [System.Serializable]
    public class HarvestedItemPlayerEffect_Save : SaveyDavey
    {
        public float value;
        public int duration;
        public bool isNotNull;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }

            HarvestedItem.PlayerEffect se = source as HarvestedItem.PlayerEffect;

            //vars 
            #region Vars
            value = se.value;
            duration = se.duration;
            isNotNull = se.isNotNull;
            //o
            #endregion

            se.savedIndex = sm.SaveThis(SaveyDavey.SD().listOfHarvestedItemPlayerEffect, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }

            HarvestedItem.PlayerEffect item = d as HarvestedItem.PlayerEffect;

            // A missing or non-matching target leads to a plain new PlayerEffect.
            if (item == null) { item = new HarvestedItem.PlayerEffect(); }

            //Vars
            #region Vars
            item.value = value;
            item.duration = duration;
            item.isNotNull = isNotNull;

            //o
            #endregion

            //MUST BE AT END
            loaded = item;
            isLoaded = true;
        }
    }
}
