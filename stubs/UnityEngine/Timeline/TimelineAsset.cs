// Stand-in for Unity's UnityEngine.Timeline TimelineAsset and TrackAsset (a timeline holds its tracks), written from how src/ calls them.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	public abstract class TrackAsset : PlayableAsset
	{
	}

	public class TimelineAsset : PlayableAsset
	{
		[SerializeField]
		private List<TrackAsset> m_Tracks = new List<TrackAsset>();

		public IEnumerable<TrackAsset> GetOutputTracks()
		{
			return m_Tracks.ToArray();
		}
	}
}
