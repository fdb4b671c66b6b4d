// Stand-in for the Unity engine's UI controls (Selectable, Button, Toggle, InputField): they hold their state and raise their events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		// Unset target graphic: the graphic on the same object, as the editor links it when the control is added.
		public Image image { get { return (m_TargetGraphic ? m_TargetGraphic : GetComponent<Graphic>()) as Image; } set { m_TargetGraphic = value; } }

		// Interactable itself and not blocked by a CanvasGroup above it.
		public bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (var t = transform; t; t = t.parent)
			{
				var g = t.GetComponent<CanvasGroup>();
				if (g && g.enabled && !g.interactable) return false;
			}
			return true;
		}
	}

	public class Button : Selectable, ISubmitHandler
	{
		public class ButtonClickedEvent : UnityEvent { }
		[NonSerialized] ButtonClickedEvent m_OnClick;
		public ButtonClickedEvent onClick { get { return m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); } }

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (IsActive() && IsInteractable()) onClick.Invoke();
		}
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		[SerializeField] bool m_IsOn;
		[NonSerialized] ToggleEvent m_OnValueChanged;
		public ToggleEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new ToggleEvent()); } }
		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		[SerializeField] string m_Text = "";
		[NonSerialized] OnChangeEvent m_OnValueChanged;
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new OnChangeEvent()); } }
		public string text { get { return m_Text; } set { if (m_Text == (value ?? "")) return; m_Text = value ?? ""; onValueChanged.Invoke(m_Text); } }
	}
}
