/*
 * Asset holding one randomization helper that lists possible items.
 */
using UnityEngine;

public class GotsaponData : ScriptableObject
{
    public ItemLibrary.RandomizationHelper possibleItems;
}
