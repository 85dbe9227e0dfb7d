/*
 * A collectable item that carries an integer colour value.
 */
using UnityEngine;

public class ColourItem : CollectableItem
{
	public int colour;
}
