using System.Collections.Generic;

/// <summary>
/// Picks one of the added indices at random, each in proportion to its weight. Weights are
/// relative and need not add up to 1; zero or negative weights are never picked.
/// </summary>
public class IndexSampler
{
    readonly List<int> indices = new List<int>();
    readonly List<float> weights = new List<float>();

    public void ClearAll()
    {
        indices.Clear();
        weights.Clear();
    }

    public void AddWeightedIndex(int index, float weight)
    {
        indices.Add(index);
        weights.Add(weight);
    }

    /// <summary>
    /// A new draw on every read (UnityEngine.Random); -1 when nothing can be picked.
    /// </summary>
    public int Result
    {
        get
        {
            float total = 0f;
            for (int i = 0; i < weights.Count; i++)
            {
                if (weights[i] > 0f)
                    total += weights[i];
            }
            if (total <= 0f)
                return -1;

            float roll = UnityEngine.Random.Range(0f, total);
            int last = -1;
            for (int i = 0; i < weights.Count; i++)
            {
                if (weights[i] <= 0f)
                    continue;
                last = indices[i];
                if (roll < weights[i])
                    return indices[i];
                roll -= weights[i];
            }
            // Random.Range with floats includes the maximum, which lands here.
            return last;
        }
    }
}
