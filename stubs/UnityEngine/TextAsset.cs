// Stand-in for Unity's UnityEngine.TextAsset (text held in memory), written from how src/ calls it.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset() : this("") { }

		public TextAsset(string text) { this.text = text ?? ""; }

		public string text { get; }
		public override string ToString() => text;
	}
}
