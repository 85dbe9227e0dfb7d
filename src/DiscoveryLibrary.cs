/*
 * Merges the discovery and mesh-substitution arrays of every library in DataLibrary into one
 * in-memory instance, built on the first Get and reused after that. The debug GUI lists the merged
 * discoveries as buttons that open the lore panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiscoveryLibrary : ScriptableObject
{
    static DiscoveryLibrary compiled;
    public static DiscoveryLibrary Get() {
        if(compiled==null)Compile();
        return compiled;
    }

    /// <summary>
    /// Concatenates in DataLibrary order. Pairs in subsForModals depend on each source array
    /// keeping its own pairs adjacent, since GetSub reads the entry after a match.
    /// </summary>
    static void Compile() {
        compiled = CreateInstance<DiscoveryLibrary>();

        List<RegionData.DiscoveryObject> discoveries = new List<RegionData.DiscoveryObject>();
        List<Mesh> subsForModals = new List<Mesh>();

        foreach(DiscoveryLibrary i in DataLibrary.Get().discoveryLibraries) {
            foreach(var j in i.discoveries) {
                discoveries.Add(j);
            }
            foreach(var k in i.subsForModals) {
                subsForModals.Add(k);
            }
        }

        compiled.discoveries = discoveries.ToArray();
        compiled.subsForModals = subsForModals.ToArray();
    }


    public float scale;
    public int scroll;

    public enum EditorRenderMode { none, justThis, all }
    public EditorRenderMode editorRenderMode;

    public RegionData.DiscoveryObject[] discoveries;

    public Mesh[] subsForModals;
    /// <summary>
    /// Reads the array as source/substitute pairs: with [A, B], A maps to B. A mesh with no match
    /// is returned unchanged.
    /// </summary>
    public Mesh GetSub(Mesh msh) {
        for(int i = 0; i < subsForModals.Length; i++) {
            if(subsForModals[i] == msh) return subsForModals[i + 1];
        }
        return msh;
    }


    /// <summary>
    /// Uses GUILayout, so it only works from inside an OnGUI pass. Containers and resources get no
    /// button.
    /// </summary>
    internal void DebugGUI() {
        for (int d = 0; d < discoveries.Length; d++){
            if(discoveries[d].discoveryType == RegionData.DiscoveryObject.DiscoveryType.container || discoveries[d].discoveryType == RegionData.DiscoveryObject.DiscoveryType.resource) continue;

            if(UnityEngine.GUILayout.Button(discoveries[d].id)) {
                ManagerSingleton<UIManager>.I().GetPanel<UI_LoreItem>().Init(discoveries[d], null);
                
            }
        }
    }
}
