/*
 * Asset grouping panel holders; UILibrary loads it by index through Addressables.
 */
using UnityEngine;

public class UICollection : ScriptableObject {
	public string collectionNotes;
	public UILibrary.UIPanelHolder[] panels;
}
