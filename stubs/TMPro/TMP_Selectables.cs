// Stand-in for TextMesh Pro's TMP_InputField and TMP_Dropdown (text, options and value held as state), written from how src/ calls them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		[SerializeField]
		protected string m_Text = string.Empty;

		private bool m_AllowInput;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		// Typing is not simulated here; the field only notes that it takes input.
		public void ActivateInputField()
		{
			m_AllowInput = true;
		}
	}

	public class TMP_Dropdown : Selectable
	{
		[System.Serializable]
		public class OptionData
		{
			[SerializeField]
			private string m_Text;

			public string text
			{
				get { return m_Text; }
				set { m_Text = value; }
			}
		}

		[SerializeField]
		private List<OptionData> m_Options = new List<OptionData>();

		[SerializeField]
		private int m_Value;

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; }
		}

		// Kept within the options, as in TMP.
		public int value
		{
			get { return m_Value; }
			set { m_Value = Mathf.Clamp(value, 0, Mathf.Max(0, m_Options.Count - 1)); }
		}

		// The caption is not drawn here.
		public void RefreshShownValue()
		{
		}
	}
}
