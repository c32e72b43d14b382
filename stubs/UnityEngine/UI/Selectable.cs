// Stand-in for Unity's UnityEngine.UI selectables (no engine here): Button, Toggle, ToggleGroup and InputField keep their state and fire their events when code or a test changes them (an InputField's onValueChanged when its text changes).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
		}
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleEvent onValueChanged = new ToggleEvent();

		[SerializeField] ToggleGroup m_Group;
		[SerializeField] bool m_IsOn;

		bool Usable { get { return this != null && isActiveAndEnabled; } }

		/// <summary>
		/// Set-only in this stub, unlike Unity's Toggle.group, which can also be read.
		/// </summary>
		public ToggleGroup group
		{
			set
			{
				if (m_Group != null)
					m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group != null && Usable)
				{
					m_Group.RegisterToggle(this);
					if (m_IsOn)
						m_Group.NotifyToggleOn(this);
				}
			}
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				if (m_Group != null && m_Group.isActiveAndEnabled && Usable && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this);
				}
				onValueChanged.Invoke(m_IsOn);
			}
		}

		protected virtual void OnEnable()
		{
			if (m_Group != null)
				m_Group.RegisterToggle(this);
		}

		protected virtual void OnDisable()
		{
			if (m_Group != null)
				m_Group.UnregisterToggle(this);
		}
	}

	public class ToggleGroup : MonoBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;

		readonly List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff
		{
			get { return m_AllowSwitchOff; }
			set { m_AllowSwitchOff = value; }
		}

		public void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle))
				m_Toggles.Add(toggle);
		}

		public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

		/// <summary>
		/// There is no check that the toggle belongs to this group, where Unity throws an
		/// ArgumentException for one that does not.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle t in m_Toggles.ToArray())
				if (!ReferenceEquals(t, toggle) && t != null)
					t.isOn = false;
		}

		public bool AnyTogglesOn()
		{
			foreach (Toggle t in m_Toggles)
				if (t != null && t.isOn)
					return true;
			return false;
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField] string m_Text = "";
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
		}

		public string text
		{
			get { return m_Text; }
			set
			{
				string text = value ?? "";
				if (m_Text == text)
					return;
				m_Text = text;
				m_OnValueChanged.Invoke(text);
			}
		}
	}
}
