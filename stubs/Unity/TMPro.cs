// Stand-in for TextMesh Pro (TMPro): text labels and the input field, with the events typing fires.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : MaskableGraphic
	{
		public string text = "";
		public void SetText(string sourceText) { text = sourceText; }
	}

	public class TextMeshProUGUI : TMP_Text {}

	public class TMP_InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> {}
		public class SubmitEvent : UnityEvent<string> {}
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();
		private string m_Text = "";

		/// <summary>Setting a different text fires onValueChanged, as in the real field.</summary>
		public string text
		{
			get { return m_Text; }
			set { value = value ?? ""; if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); }
		}

		/// <summary>What typing does: sets the text (onValueChanged) and ends the edit (onEndEdit); nothing on a
		/// non-interactable or hidden field.</summary>
		public bool Type(string value)
		{
			if (!IsInteractable() || !gameObject.activeInHierarchy) return false;
			text = value;
			onEndEdit.Invoke(text);
			return true;
		}
	}
}
