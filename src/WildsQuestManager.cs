using UnityEngine;

/// <summary>
/// Runs the wilds "water the plants" challenge in its scene. While that challenge is open, every
/// plant not yet watered starts wilted; watering one records its index in the challenge's
/// completedIndexes, whose length is the challenge's progress.
/// </summary>
public class WildsQuestManager : MonoBehaviour
{
    public WildlandsPlant_Interactor[] plants;

    void Start()
    {
        WildlandsChallenge c = WildlandsChallenge.Get(false);
        if (c == null || c.done || c.wildlandsChallengeType != WildlandsChallenge.WildlandsChallengeType.waterPlants)
            return;

        for (int i = 0; i < (plants == null ? 0 : plants.Length); i++)
        {
            if (plants[i] != null && !HelperMonkey.ArrayContains(c.completedIndexes ?? new int[0], i))
                plants[i].SetWilted(this);
        }
    }

    public void PlantWatered(WildlandsPlant_Interactor plant)
    {
        int index = plants == null ? -1 : System.Array.IndexOf(plants, plant);
        WildlandsChallenge c = WildlandsChallenge.Get(false);
        if (index == -1 || c == null || c.wildlandsChallengeType != WildlandsChallenge.WildlandsChallengeType.waterPlants)
            return;

        if (c.completedIndexes == null)
            c.completedIndexes = new int[0];
        if (!HelperMonkey.ArrayContains(c.completedIndexes, index))
            c.completedIndexes = HelperMonkey.NewPushToArray(c.completedIndexes, index);
    }
}
