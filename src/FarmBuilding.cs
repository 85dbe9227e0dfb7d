/*
 * Stores a farm building's base prefab and its list of upgrades, each with a name, description,
 * replacement prefab and integer cost.
 */
using UnityEngine;

public class FarmBuilding : ScriptableObject
{
    public GameObject basePrefab;
    public FarmBuildingUpgrade[] upgrades;
    [System.Serializable]
    public class FarmBuildingUpgrade
    {
        public string upgradeName;
        public string upgradeDescription;
        public GameObject replacementPrefab;
        public int cost;
    }
}
