/*
 * Copies MetaManager's save-file metadata (identity, timing, last location, scenario and version
 * details) into a serializable record and back. Save reads the live component and registers the
 * record in listOfMetaManager. Load fills a given MetaManager or a new one on a fresh GameObject,
 * restoring the scene enum and the scenario asset from their stored forms.
 */
using UnityEngine;

namespace OobSave
{
    [System.Serializable]
    public class MetaManager_Save : SaveyDavey
    {
        //prim
        public string gameName;
        public long saveFileDate;
        public int lastKnownScene;
        public Vector3 lastKnownPosition;
        public Quaternion lastKnownRotation;
        public int saveIndex;
        public string currentScenario;

        public string versionSavedOn;
        public int[] versionSavedOn_asArr;
        public bool everExperimental_ifKnown;
        public bool everEarlyAcess_ifKnown;
        public bool everFullRelease_ifKnown;
        public Color test;
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }
            var _source = source as MetaManager;
            gameName = _source.gameName;
            saveFileDate = _source.saveFileDate;
            // The scene is kept as its SceneTag int value and cast back in Load, so SceneTag
            // member numbers must stay the same for old saves to map to the same scene.
            lastKnownScene = (int)_source.lastKnownScene;
            lastKnownPosition = _source.lastKnownPosition;
            lastKnownRotation = _source.lastKnownRotation;
            saveIndex = _source.saveIndex;
            currentScenario = GetRef(_source.currentScenario);

            versionSavedOn = _source.versionSavedOn;
            // The array reference is shared, not copied, so edits to the live array before the
            // record is written out appear in it, and Load hands that same array to the rebuilt
            // object.
            versionSavedOn_asArr = _source.versionSavedOn_asArr;
            everExperimental_ifKnown = _source.everExperimental_ifKnown;
            everEarlyAcess_ifKnown = _source.everEarlyAccess_ifKnown;
            everFullRelease_ifKnown = _source.everFullRelease_ifKnown;
            test = _source.test;
            _source.savedIndex = sm.SaveThis<MetaManager_Save>(SD().listOfMetaManager, this);
            sm.LogSavedFile(source);
        }
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            var newObj = d as MetaManager;
            // With no target, a new GameObject is made to carry the MetaManager component; the
            // Vector3, Quaternion and Color fields below are structs and copy by value.
            if (newObj == null) { newObj = new GameObject().AddComponent<MetaManager>(); }
            newObj.gameName = gameName;
            newObj.saveFileDate = saveFileDate;
            newObj.lastKnownScene = (SceneTag)lastKnownScene;
            newObj.lastKnownPosition = lastKnownPosition;
            newObj.lastKnownRotation = lastKnownRotation;
            newObj.saveIndex = saveIndex;
            newObj.currentScenario = (StartingScenario)LoadRef(currentScenario);

            newObj.versionSavedOn = versionSavedOn;
            newObj.versionSavedOn_asArr = versionSavedOn_asArr;
            newObj.everExperimental_ifKnown = everExperimental_ifKnown;
            newObj.everEarlyAccess_ifKnown = everEarlyAcess_ifKnown;
            newObj.everFullRelease_ifKnown = everFullRelease_ifKnown;
            newObj.test = test;
            loaded = newObj;
            isLoaded = true;
        }
    }
}
