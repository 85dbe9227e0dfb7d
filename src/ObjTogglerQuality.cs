/*
 * Enables or disables groups of components and LOD groups by the current quality level and build
 * type, on enable and whenever UI_Settings.QualityLevelChanged fires. Contexts are checked in
 * order, and processing stops after the first context whose build type matches, so later contexts
 * are skipped for that build. Contexts whose build type does not match are still applied on the
 * way.
 */
using UnityEngine;

public class ObjTogglerQuality : MonoBehaviour
{
    [System.Serializable]
    public class ComponentContext
    {
        public DeveloperSettings.BuildType[] buildType;
        public Behaviour[] components;
        public LODGroup LODGroup;
        public int toogleIfQualityGEqual;
        public bool toogleEnable = true;
    }

    [SerializeField]
    private ComponentContext[] componentContexts;



    private void OnEnable()
    {
        UpdateQuality();

        // Subscribing here and removing the handler in OnDisable keeps a disabled component from
        // reacting to quality changes.
        UI_Settings.QualityLevelChanged += UpdateQuality;
    }

    private void OnDisable()
    {
        UI_Settings.QualityLevelChanged -= UpdateQuality;
    }

    private void UpdateQuality()
    {
        int curQuality = QualitySettings.GetQualityLevel();

        for (int j = 0; j < componentContexts.Length; j++)
        {
            ComponentContext con = componentContexts[j];

            bool buildTypeMatches = true;

            // A null list matches every build; a non-null list, even an empty one, matches only if
            // it contains the current build type.
            if(con.buildType != null)
            {
                buildTypeMatches = false;

                var devBuild = DeveloperSettings.Get().buildType;
                for (int i = 0; i < con.buildType.Length; i++)
                {
                    if(devBuild == con.buildType[i]) {
                        buildTypeMatches = true;
                        break;
                    }
                }
            }

            // With toogleIfQualityGEqual 2, levels 2 and up give true and 0 or 1 give false;
            // toogleEnable false inverts the result, including after a build-type mismatch.
            bool qualityMatches = buildTypeMatches && !(curQuality < con.toogleIfQualityGEqual);

            qualityMatches = con.toogleEnable ? qualityMatches : !qualityMatches;

            for (int i = 0; i < con.components.Length; i++)
            {

                // Null entries are skipped, so a missing reference in the list does not stop the
                // rest.
                if (con.components[i] == null) {
                    continue;
                }
                


                con.components[i].enabled = qualityMatches;
            }

            if (con.LODGroup != null) {
                con.LODGroup.enabled = qualityMatches;
            }
            if (buildTypeMatches) {
                break;
            }
            
        }
    }
}
