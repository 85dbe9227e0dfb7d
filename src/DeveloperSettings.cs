/*
 * Holds developer and build settings in one asset, reached through the static Get via DataLibrary,
 * and answers build, version and dev-tool questions from them. The static helpers read that shared
 * instance, so they need DataLibrary to be loaded first. Version text and arrays combine
 * BuildProperties.version with the fixed build type and branch. The camera toggle reads user
 * preferences through MetaManager. BulkDevTools flips several non-serialized runtime flags
 * together, so they reset when the asset reloads.
 */
using System;
using UnityEngine;

public class DeveloperSettings : ScriptableObject
{
    [System.Serializable]
    public class SerializableDate {
        public int year, month, day;
        public int hour, minute, second;
        public int offsetMinutes;
        public bool asOffsetFromRealTime;
        /// <summary>
        /// In offset mode, offsetMinutes of -60 gives one hour before now, local or UTC as asked.
        /// In fixed mode the local DateTime is built first, and for UTC it is converted, since an
        /// unspecified-kind DateTime is treated as local. Out-of-range fields such as month 0 make
        /// the DateTime constructor throw.
        /// </summary>
        public DateTime AsDate(bool utc) {
            if(asOffsetFromRealTime) {
                if(!utc)return DateTime.Now.AddMinutes(offsetMinutes);
                else return DateTime.UtcNow.AddMinutes(offsetMinutes);
            }else {
                if(utc)return this.AsDate(false).ToUniversalTime();
                else return new DateTime(year,month,day,hour,minute,second).AddMinutes(offsetMinutes);
            }
        }
    }
    
    public bool overrideDate;
    public DeveloperSettings.SerializableDate date;

    public enum BuildType {
        steam,
        xboxLegacy_unused,
        none,
        egs,
        Switch,
        xboxOne,
        xboxSeries

    }

    public enum AuthType {
        none
    }

    public enum ControlScheme {
        controller,
        keyboardAndMouse,
        justKeyboard
    }
    /// <summary>
    /// The zoomMode preference is treated as -1, 1 or anything else, defaulting to 0 before prefs
    /// load. On PC only 1 turns toggling on, so the default is off. Elsewhere only -1 turns it off,
    /// so the default is on.
    /// </summary>
    public static bool toggleCameraOffset {
        get {
            int res = 0;
            if(MetaManager.UserPrefsAreLoaded())res = MetaManager.I().UserPrefs().zoomMode;

            if(BuildProperties.pc) {
                //toggle mode always off
                if(res==-1)return false;
                //toggle mode always on
                if(res==1)return true;
                return false;
            }else {
                if(res==-1)return false;
                return true;
            }

        }
    }
    /// <summary>
    /// Linear remap: a src of 10 gives 10 * 0.8125 - 0.615 = 7.51.
    /// </summary>
    internal static float TranslateZoom(float src) {
        return src * zoomMultiplier + zoomOffset ;
    }
    /// <summary>
    /// Linear remap: a src of 60 gives 60 * 0.64 + 6.825 = 45.225.
    /// </summary>
    internal static float TranslateFOV(float src) {
        return src * fovMultiplier + fovOffset;
    }



    public int[] version { get { return BuildProperties.version; }}
    public const int versionVariant = 0;
    /// <summary>
    /// Returns seven ints: major, minor, patch, versionVariant, the buildBranch enum index (4 for
    /// release) and two zeros.
    /// </summary>
    public static int[] VersionArr() {
        int[] version = BuildProperties.version;
        return new int[] { version[0], version[1], version[2], versionVariant, (int)Get().buildBranch, 0, 0 };

    }
	/// <summary>
	/// Each enum is encoded as a letter by its index, so every enum used here must stay under 26
	/// values. For version 1.2.3, steam (a), release (e) and toolsOnly_noUgly (a), this gives
	/// "v1.2.3_a_ea", or "1_2_3_a_ea" when fileSafe drops the v and turns dots into underscores.
	/// </summary>
	public static string VersionString(bool includeVersionVariant, bool fileSafe = false, bool buildType = true) {

        int[] versionArr = new int[] { BuildProperties.version[0], BuildProperties.version[1], BuildProperties.version[2] };
        string res = "";

        if (buildType) {
            res += "_";
            res += "abcdefghijklmnopqrstuvwxyz"[(int)Get().buildType].ToString();
            res += "_";
            res += "abcdefghijklmnopqrstuvwxyz"[(int)Get().buildBranch].ToString();
            res += "abcdefghijklmnopqrstuvwxyz"[(int)Get().devToolsType].ToString();
        }

        string postFix = "";
        if (!Application.isEditor) {
            postFix = "";
        }

        string resString = "";
        resString += (fileSafe ? "" : "v") + versionArr[0] + "." + versionArr[1] + "." + versionArr[2]
            + (includeVersionVariant ? postFix : "")
            + (res);

        if (fileSafe)
            resString = resString.Replace(".", "_");

        return resString;
	}

    /// <summary>
    /// True in the editor, in a Unity development build, or when the branch is developerDebug.
    /// </summary>
    internal static bool DebugBuild() {
        return ((Get().buildBranch == BuildBranch.developerDebug) || Application.isEditor || Debug.isDebugBuild);
    }

    public string ShortVersionString() {
        return string.Format("{0}.{1}.{2}", version[0], version[1], version[2]);
    }

    public const float zoomMultiplier = .8125f;
    public const float zoomOffset = -.615f;

    public const float fovMultiplier = .64f;
    public const float fovOffset = 6.825f;

    /// <summary>
    /// Fixed values rather than serialized fields, so every build reports steam and release
    /// whatever the asset holds.
    /// </summary>
    public BuildType buildType { get {
            return BuildType.steam;
    } }
    public BuildBranch buildBranch { get {
            return BuildBranch.release;
    } }
    public enum BuildBranch {
        legacy,
        stable_legacy,
        experimentalDebug,
        external_preview,
        release,
        releaseExperimental,
        developerDebug,
        internalTesting

    }

    public enum DevTools {
        off,
        editorOnly,
        on
    }

    
    public enum DevToolsType {
        toolsOnly_noUgly,
        all
    }

    public DevTools devTools;
    public DevToolsType devToolsType;
    public float altFreeCamSpeed;

    public float altFreeCamMoveSpeed = 1f;
    public float altFreeCamLerpFactor = 1f;

    public bool muteMusicByDefault = true;

    [NonSerialized]
    public bool disableInteractableHighlighting = false;

    [NonSerialized]
    public bool clearsightEnabled = true;

    public bool whenChoosingRandomOobletForceSpecies;
    public OobletSpecies species;

    //MOD FEATURES IF DEBUGGING
    public string renameMeshTo;
    
    //DEV TOOLS STATES 
    public bool massDevToolsEnabled = false;

    //DEBUG FEATURES
    public long dateOfBuild;
    public bool allowOnGUIDebug;
    public uint steam_appID;
    public const AuthType authType = AuthType.none;

    public WorldItemManager.CropTag[] autoFillCrops;
    public OobletSpecies[] autoFillCrops_ooblets;

    public const bool disableAch = true;
    public bool tickA;
    public const bool autoSave = true;
    public bool debugMode_dialogue;
    
    /// <summary>
    /// Does nothing unless PrettyDevTools allows it. The UI, highlighting and clearsight steps read
    /// the flag before it flips, and the look-at step reads it after, so reordering these lines
    /// changes the state each flag ends in.
    /// </summary>
    public void BulkDevTools() {

        if(!PrettyDevTools()) return;
        ManagerSingleton<UIManager>.I().ToggleUI(!massDevToolsEnabled);
        disableInteractableHighlighting = massDevToolsEnabled;
        clearsightEnabled = !massDevToolsEnabled;
        massDevToolsEnabled = !massDevToolsEnabled;
        disableLookAtInteractables = !massDevToolsEnabled;
        
    }

    public bool debugMode_cutscenes;

    public bool forceError;


    [NonSerialized]
    public bool disableLookAtInteractables;

    /// <summary>
    /// Same check as PrettyDevTools, except that devToolsType must also be all.
    /// </summary>
    public bool UglyDevTools() {
        if(devToolsType == DevToolsType.toolsOnly_noUgly)
            return false;
        
        if(devTools == DevTools.on)return true;
        if(devTools == DevTools.editorOnly && Application.isEditor)return true;
        return false;
    }

    
    public bool PrettyDevTools() {
        if(devTools == DevTools.on)return true;
        if(devTools == DevTools.editorOnly && Application.isEditor)return true;
        return false;
    }

    public static DeveloperSettings Get() {
        return DataLibrary.Get().devSettings;
    }
}
