// Stand-in for Unity's UnityEngine.UI.CanvasScaler (settings held as state), written from how src/ calls it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Settings are only stored here, whereas Unity's scaler also drives the canvas scale factor.
	/// </summary>
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		[SerializeField]
		protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

		[SerializeField]
		protected float m_MatchWidthOrHeight;

		[SerializeField]
		protected float m_ReferencePixelsPerUnit = 100f;

		public Vector2 referenceResolution
		{
			get { return m_ReferenceResolution; }
			set { m_ReferenceResolution = value; }
		}

		public float matchWidthOrHeight
		{
			get { return m_MatchWidthOrHeight; }
			set { m_MatchWidthOrHeight = value; }
		}

		public float referencePixelsPerUnit
		{
			get { return m_ReferencePixelsPerUnit; }
			set { m_ReferencePixelsPerUnit = value; }
		}
	}
}
