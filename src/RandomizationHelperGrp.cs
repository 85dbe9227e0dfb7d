/*
 * Wraps one ItemLibrary.RandomizationHelper as a standalone ScriptableObject asset.
 */
using UnityEngine;
public class RandomizationHelperGrp : ScriptableObject
{
    public ItemLibrary.RandomizationHelper helper;
}
