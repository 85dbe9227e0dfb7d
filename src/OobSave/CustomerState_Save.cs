/*
 * Copies a CustomerState into a serializable record and back. Save returns early for a source
 * already marked saved. It turns enums into ints, the furniture link into an index from the save
 * manager and the held item into a string reference, then registers the record in
 * listOfCustomerState and stores the returned index on the source. Load reverses each step into
 * the given CustomerState or a fresh ScriptableObject instance, and records the result in loaded.
 */
using UnityEngine;

namespace OobSave
{
    [System.Serializable]
    public class CustomerState_Save : SaveyDavey
    {
        /// <summary>
        /// Enum fields such as customerNpc and purchaseState are kept as their numeric values and
        /// cast straight back, so a stored 3 becomes whichever NPCName or PurchaseState member
        /// holds 3; renumbering those enums changes what older records decode to.
        /// </summary>
        public int customerNpc;
        public int purchaseState;
        public string[] preferredItems;
        public Vector3 currentPos;
        public Quaternion currentRotation;
        public Vector3 targetMovePos;
        public Quaternion targetRotation;
        public int targetDisplayIndex;
        public int itemFromDisplay;
        public int targetDisplayItemIndex;
        public string heldItem;
        public int itemCount;
        public bool isDecisive;
        public float maxBrowseTime;
        public float currentBrowseTime;
        public float maxWaitTime;
        public float currentWaitTime;
        public float timeLastLookedAtItem;
        public bool talkedTo;
        public string name;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }

            CustomerState se = source as CustomerState;

            customerNpc = (int)se.customerNpc;
            purchaseState = (int)se.purchaseState;
            currentPos = se.currentPos;
            currentRotation = se.currentRotation;
            targetMovePos = se.targetMovePos;
            targetRotation = se.targetRotation;
            targetDisplayIndex = se.targetDisplayIndex;
            // Stored as the int that GetSaved returns; Load turns it back into the furniture
            // object by looking it up in listOfTileStuffTileObject_Furniture.
            itemFromDisplay = sm.GetSaved(se.itemFromDisplay); //must save before this
            targetDisplayItemIndex = se.targetDisplayItemIndex;
            // Written as the string GetRef gives and restored in Load through LoadRef plus a cast
            // to CollectableItem.
            heldItem = GetRef(se.heldItem);
            itemCount = se.itemCount;
            isDecisive = se.isDecisive;
            maxBrowseTime = se.maxBrowseTime;
            currentBrowseTime = se.currentBrowseTime;
            maxWaitTime = se.maxWaitTime;
            currentWaitTime = se.currentWaitTime;
            timeLastLookedAtItem = se.timeLastLookedAtItem;
            talkedTo = se.talkedTo;
            // The cast reads the Unity object name, which Load gives to a newly created instance
            // and writes again onto any supplied one.
            name = ((ScriptableObject)se).name;

            se.savedIndex = sm.SaveThis(SaveyDavey.SD().listOfCustomerState, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = null)
        {
            // A record already loaded returns at once, leaving loaded as the first call set it.
            if (isLoaded) { return; }

            CustomerState item = d as CustomerState;

            // With no CustomerState passed in, one is made with CreateInstance and named from the
            // saved name.
            if (item == null) { item = ScriptableObject.CreateInstance<CustomerState>(); item.name = name; }

            item.customerNpc = (NPCName)customerNpc;
            item.purchaseState = (CustomerState.PurchaseState)purchaseState;
            item.currentPos = currentPos;
            item.currentRotation = currentRotation;
            item.targetMovePos = targetMovePos;
            item.targetRotation = targetRotation;
            item.targetDisplayIndex = targetDisplayIndex;
            item.itemFromDisplay = SM().GetLoadedObject<TileStuff.TileObject_Furniture, TileStuffTileObject_Furniture_Save>(itemFromDisplay, SD().listOfTileStuffTileObject_Furniture);
            item.targetDisplayItemIndex = targetDisplayItemIndex;
            item.heldItem = (CollectableItem)LoadRef(heldItem);
            item.itemCount = itemCount;
            item.isDecisive = isDecisive;
            item.maxBrowseTime = maxBrowseTime;
            item.currentBrowseTime = currentBrowseTime;
            item.maxWaitTime = maxWaitTime;
            item.currentWaitTime = currentWaitTime;
            item.timeLastLookedAtItem = timeLastLookedAtItem;
            item.talkedTo = talkedTo;
            item.name = name;

            //MUST BE AT END
            loaded = item;
            isLoaded = true;
        }
    }
}
