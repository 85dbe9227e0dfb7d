using UnityEngine;
#if UNITY_STANDALONE_WIN && !UNITY_EDITOR_OSX
using Steamworks;
#endif

public class AchievementManager : ManagerSingleton<AchievementManager>
{
    public static void Static_DebugGUI()
    {
        GUILayout.Box("Steam not available on this platform...");
    }


    protected override void Init() {}
}
