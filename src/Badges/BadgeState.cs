/*
 * Persists two per-badge flags, achieved and badgeGotten, through BadgesBadgeState_Save, and
 * always reports itself as an important instance.
 */
using UnityEngine;
using System;
using OobSave;

namespace Badges {
    [System.Serializable]
    public class BadgeState  : SaveableClass
    {
        public bool achieved;
        public bool badgeGotten;

        public int savedIndex{get;set;}
        public bool isSaved{get;set;}
        public bool isImportantInstance {get{return true;}}
        public void Save(NewSaveManager saveManager)
        {
            new OobSave.BadgesBadgeState_Save().Save(saveManager,this);
        }
    }
}
