/*
 * Holds every localized group in one library asset loaded from Resources and cached statically,
 * and finds groups by name. Dialogue nodes get their localized text through this library. A
 * Chinese fallback font is loaded through Addressables and added to TextMeshPro font fallback
 * tables. The fonts it was added to are tracked in a static list so UnloadCNFont can strip it from
 * them before the font handle is released.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class LocalizedLibrary : ScriptableObject
{
    public const int loremIpsumMode = -1;
    public const bool allowAutoTranslations = true;

    public LocalizedGroup[] groups;
    public DialogueGroup[] knownToBeUsedDialogues;
    public DialogueGroup[] unlocalizedDialogues;

    public static bool localizationTurnedOn
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Fonts that SetFallbackFonts gave the Chinese fallback to, so each font gets it only once
    /// across calls.
    /// </summary>
    static List<TMPro.TMP_FontAsset> fontsWithFallbacksSet;

    public UnityEngine.AddressableAssets.AssetReferenceT<TMPro.TMP_FontAsset> cnFontLoad;
    private static AsyncOperationHandle handle;

    /// <summary>
    /// The first call blocks until the asset finishes loading. Later calls reuse the stored handle
    /// while it is valid.
    /// </summary>
    public static TMPro.TMP_FontAsset CNFont()
    {
        if(!handle.IsValid())
        {
            handle = Addressables.LoadAssetAsync<TMPro.TMP_FontAsset>(Get().cnFontLoad);
            handle.WaitForCompletion();
        }

        return handle.Result as TMPro.TMP_FontAsset;
    }

    public static void ClearCNFontFromFonts(List<TMPro.TMP_FontAsset> fonts)
    {
        if(fonts == null)
        {
            return;
        }
        for (int i = 0; i < fonts.Count; i++)
        {
            ClearCNFontFrom(fonts[i]);
        }
    }
    /// <summary>
    /// Matches fallbacks by the name fragment, not by reference, so any fallback with that fragment
    /// is removed. Iterating backwards keeps RemoveAt from skipping the entry that moves into the
    /// removed slot.
    /// </summary>
    public static void ClearCNFontFrom(TMPro.TMP_FontAsset font)
    {
        if (font == null)
        {
            return;
        }
        if(font.fallbackFontAssetTable == null)
        {
            return;
        }
        for (int i = font.fallbackFontAssetTable.Count - 1 ; i >= 0 ; i--)
        {
            if(font.fallbackFontAssetTable[i].name.ToLower().Contains("notosans"))
            {
                font.fallbackFontAssetTable.RemoveAt(i);
            }
        }
    }

    public static void UnloadCNFont()
    {
        //clean all related fonts' fallback lists 
        try
        {
            // Strips the fallback from the tracked fonts before the release below, so no tracked
            // font keeps the released asset in its fallback table.
            if (fontsWithFallbacksSet != null)
            {
                ClearCNFontFromFonts(fontsWithFallbacksSet);
                fontsWithFallbacksSet = null;
            }
        }
        catch
        {
            Debug.LogError("err");
        }

        if (handle.IsValid())
        {
            Addressables.Release(handle);
        }
    }

    /// <summary>
    /// Collects the distinct fonts of every TMP_Text under the transform, inactive ones included.
    /// With toggle true, each font not yet tracked gets the Chinese font added and is tracked. With
    /// toggle false, the fallback is stripped from these fonts, but they stay in the tracked list.
    /// Outside the editor a false toggle returns at once.
    /// </summary>
    public static void SetFallbackFonts(Transform to, bool toggle)
    {
        if(toggle == false && Application.isEditor == false)
        {
            return;
        }
        if (fontsWithFallbacksSet == null)
        {
            fontsWithFallbacksSet = new List<TMPro.TMP_FontAsset>();
        }
        TMPro.TMP_Text[] src = to.GetComponentsInChildren<TMPro.TMP_Text>(true);
        List<TMPro.TMP_FontAsset> set = new List<TMPro.TMP_FontAsset>();
        for (int i = 0; i < src.Length; i++)
        {
            try
            {
                if(src[i].font != null)
                {
                    if(set.Contains(src[i].font))
                    {
                        continue;
                    }
                    set.Add(src[i].font);
                }
            }
            catch
            {
                Debug.LogError("err");
            }
        }
        if (toggle)
        {
            for (int i = 0; i < set.Count; i++)
            {
                if (!fontsWithFallbacksSet.Contains(set[i]))
                {
                    fontsWithFallbacksSet.Add(set[i]);
                    set[i].fallbackFontAssetTable.Add(CNFont());
                }
            }
        }
        else
        {
            ClearCNFontFromFonts(set);
        }
    }

    public static LocalizedLibrary loaded;

    public static LocalizedLibrary Get()
    {
        // Null outside play mode. In play mode the asset is loaded once and the static reference
        // is reused.
        if(Application.isPlaying)
        {
            if (loaded == null)
            {
                loaded = Resources.Load("LocalizedLibrary") as LocalizedLibrary;
            }
            return loaded;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Tries an exact match on grpName first, then a case-insensitive one. "LoadMap" finds
    /// "loadMap" in the second pass. The first match wins, and the result is null if nothing
    /// matches.
    /// </summary>
    public LocalizedGroup GetGroup(string path)
    {
        string lowerPath = path;
        for (int i = 0; i < groups.Length; i++)
        {
            if (groups[i].grpName == lowerPath)
            {
                return groups[i];
            }
        }
        lowerPath = lowerPath.ToLower();
        for (int i = 0; i < groups.Length; i++)
        {
            if (groups[i].grpName.ToLower() == lowerPath)
            {
                return groups[i];
            }
        }
        return null;
    }

    internal static string Dialogue(DialogueGroup.DialogueNode dialogueNode)
    {
        if (dialogueNode.dontLocalize)
        {
            return (dialogueNode.text);
        }
        if (localizationTurnedOn == false)
        {
            return (dialogueNode.text);
        }
        try
        {
            // Element ids for dialogue follow this form, so a node with id 3 in a dialogue whose
            // reference id is "abc" looks up "abc.node3".
            string uuid = dialogueNode.groupIBelongTo.referenceUUID + ".node" + dialogueNode.id;
            string chosenGrp = dialogueNode.groupIBelongTo.locGroupName;
            if(chosenGrp == null || chosenGrp == "")
            {
                //it happens
                LocalizedGroup foundItInWhichGroup = WhichLocalizedGroup(uuid);
                if(foundItInWhichGroup == null)
                {
                    Debug.LogError("not present: " + uuid);
                }
                chosenGrp = foundItInWhichGroup.grpName;
            }
            return ((TextObject.Create(chosenGrp + "/" + uuid, dialogueNode.text)).ToString());
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
            Debug.LogError(dialogueNode);
            Debug.LogError(dialogueNode.groupIBelongTo);
        }
        // Reached only after an exception, so the caller still gets the raw text with an "err:"
        // marker.
        return "err:" + (dialogueNode.text);
    }

    private static LocalizedGroup WhichLocalizedGroup(string id)
    {
        // Reading elements loads each group's JSON in turn until the id is found, so a miss loads
        // every group.
        for (int i = 0; i < LocalizedLibrary.Get().groups.Length; i++)
        {
            for (int j = 0; j < LocalizedLibrary.Get().groups[i].elements.Length; j++)
            {
                if(LocalizedLibrary.Get().groups[i].elements[j].id == id)
                {
                    return(LocalizedLibrary.Get().groups[i]);
                }
            }
        }
        return null;
    }
}
