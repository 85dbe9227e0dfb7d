using UnityEngine;

/// <summary>
/// The oven panel's slot for the inventory shown beside a recipe for comparison. UI_Oven only
/// holds the reference; nothing in the game reads or drives it.
/// </summary>
public class ComparisonInventory : MonoBehaviour
{
}
