// Stand-in for the Unity engine: canvases, the UI components and UnityEvent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Canvas : Behaviour { }

	public class CanvasRenderer : Component
	{
		float alpha = 1;
		public float GetAlpha() => alpha;
		public void SetAlpha(float alpha) => this.alpha = alpha;
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1;
	}

	public class RectOffset
	{
		/// <summary>
		/// The offsets are dropped in this stub; Unity keeps them as left, right, top and bottom.
		/// </summary>
		public RectOffset(int left, int right, int top, int bottom) { }
	}

	public enum TextAnchor { UpperCenter, UpperRight }
}

namespace UnityEngine.UI
{
	public class CanvasScaler : Behaviour
	{
		public Vector2 referenceResolution;
	}

	public class GridLayoutGroup : Behaviour
	{
		public RectOffset padding;
		public Vector2 cellSize;
	}

	public class Graphic : Behaviour
	{
		public RectTransform rectTransform => (RectTransform)transform;
		public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

		/// <summary>
		/// The alpha is set at once here, ignoring the duration; Unity fades it over that time.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
	}

	public class Image : Graphic
	{
		public Sprite overrideSprite;
	}

	public class Text : Graphic
	{
		public string text = "";
		public TextAnchor alignment;
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public UnityEvent onClick = new UnityEvent();
	}

	public class Slider : Selectable
	{
		public float value;
	}

	public class ToggleGroup : Behaviour
	{
		internal List<Toggle> toggles = new List<Toggle>();
	}

	public class Toggle : Selectable
	{
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
		ToggleGroup toggleGroup;
		bool on;

		public ToggleGroup group
		{
			get => toggleGroup;
			set
			{
				toggleGroup = value;
				value.toggles.Add(this);
			}
		}

		// Turned on in a group, it first turns the group's other toggles off, then fires its own.
		public bool isOn
		{
			get => on;
			set
			{
				if (on == value)
					return;
				if (value && toggleGroup != null)
					foreach (Toggle other in toggleGroup.toggles.Where(t => t != this && t.on).ToList())
						other.isOn = false;
				on = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal List<Delegate> calls = new List<Delegate>();
		internal object clone() => MemberwiseClone();
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => calls.Add(call);

		public void Invoke()
		{
			foreach (UnityAction call in calls.ToList())
				call();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => calls.Add(call);

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in calls.ToList())
				call(arg0);
		}
	}
}
