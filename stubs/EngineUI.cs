// Stands in for the Unity engine (headless): UnityEngine.Events, UnityEngine.EventSystems,
// UnityEngine.UI and UnityEngine.SceneManagement. Widgets keep what is set on them; the Toggle,
// Dropdown and InputField setters fire onValueChanged when the value changes, as Unity's do.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();

		public void RemoveAllListeners() { listeners.Clear(); }

		// Each listener's exception is logged (Host.Errors) and the others still run.
		internal void Fire(Action<Delegate> call)
		{
			foreach (Delegate d in listeners.ToArray())
			{
				try { call(d); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke() { Fire(d => ((UnityAction)d)()); }
	}

	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void Invoke(T0 arg0) { Fire(d => ((UnityAction<T0>)d)(arg0)); }
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Start() { }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		public Font font { get; set; }
	}

	public class Image : MaskableGraphic
	{
		float fill = 1;

		public Sprite sprite { get; set; }
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
	}

	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = Color.white,
					highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1),
					pressedColor = new Color(0.78f, 0.78f, 0.78f, 1),
					disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
				};
			}
		}
	}

	public class Selectable : UIBehaviour
	{
		Image img;

		public bool interactable { get; set; } = true;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		// The Image on the same object unless set otherwise.
		public Image image { get { return img ?? (img = GetComponent<Image>()); } set { img = value; } }

		/// <summary>
		/// Only the flag counts here; Unity's version also returns false while an enclosing
		/// CanvasGroup disallows interaction.
		/// </summary>
		public virtual bool IsInteractable() { return interactable; }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool on = true;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return on; }
			// Beyond raising the event, Unity's setter also updates the toggle group and the
			// checkmark graphic; this one does neither.
			set
			{
				if (on == value) return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Dropdown : Selectable
	{
		public class DropdownEvent : UnityEvent<int> { }

		public class OptionData
		{
			public OptionData(string text) { this.text = text; }
			public string text { get; set; }
		}

		int current;

		public List<OptionData> options { get; set; } = new List<OptionData>();
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		// Clamped to the options when there are any.
		public int value
		{
			get { return current; }
			set
			{
				if (options.Count > 0) value = Math.Clamp(value, 0, options.Count - 1);
				if (current == value) return;
				current = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }

		string current = "";

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		public string text
		{
			get { return current; }
			set
			{
				value = value ?? "";
				if (current == value) return;
				current = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : UIBehaviour
	{
		/// <summary>
		/// An empty body: there is no scroll velocity here, while Unity's version sets the velocity
		/// to zero.
		/// </summary>
		public void StopMovement() { }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal Scene(string name) { this.name = name; }

		public string name { get; }
	}

	public class SceneManager
	{
		// Unloads every root not kept by DontDestroyOnLoad and builds the scene at the end of the frame.
		public static void LoadScene(string sceneName) { Host.RequestScene(sceneName); }

		public static Scene GetActiveScene() { return new Scene(Host.activeScene); }
	}
}
