/*
 * Names a set of track indices as serialized data.
 */
using System;

[Serializable]
public class TrackSet
{
	public int[] tracks;

	public string setName;
}
