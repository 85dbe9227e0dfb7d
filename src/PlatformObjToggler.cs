/*
 * Deactivates its own GameObject in Awake unless the build type from DataLibrary's dev settings
 * appears in platforms; an empty platforms array always deactivates it.
 */
using UnityEngine;

public class PlatformObjToggler : MonoBehaviour
{
    public DeveloperSettings.BuildType[] platforms;

    private void Awake() 
    {
        var platform = DataLibrary.Get().devSettings.buildType;

        bool anyMatch = false; 

        for (int i = 0; i < platforms.Length; i++)
        {
            if (platforms[i] == platform)
            {
                anyMatch = true;
                break;
            }
        }

        gameObject.SetActive(anyMatch);
    }
}
