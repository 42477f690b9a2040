// A stand-in for Unity's UI, events and event system, not Unity: the host dispatches pointer events.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => listeners.Add(call);

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in listeners.ToArray())
				call(arg0);
		}
	}
}

namespace UnityEngine.UI
{
	public class ToggleGroup : MonoBehaviour
	{
		internal readonly List<Toggle> toggles = new List<Toggle>();
	}

	public class Toggle : MonoBehaviour
	{
		bool on;
		ToggleGroup toggleGroup;

		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

		public ToggleGroup group
		{
			get => toggleGroup;
			set
			{
				toggleGroup?.toggles.Remove(this);
				toggleGroup = value;
				value?.toggles.Add(this);
			}
		}

		// A new value raises onValueChanged; turning one on turns off the others of its group.
		public bool isOn
		{
			get => on;
			set
			{
				// Here, switching off always succeeds and the group rule holds even while
				// inactive. Unity keeps a group's last toggle on unless allowSwitchOff is set, and
				// skips the group while it is inactive.
				if (on == value)
					return;
				on = value;
				if (on && group != null)
					foreach (Toggle other in group.toggles.ToArray())
						if (other != this)
							other.isOn = false;
				onValueChanged.Invoke(on);
			}
		}
	}

	public class Slider : MonoBehaviour
	{
		public float value;
	}

	public class Text : MonoBehaviour
	{
		public string text = "";
	}
}

namespace UnityEngine.EventSystems
{
	// HOST: built by the host for each pointer event.
	public class PointerEventData
	{
		public Vector2 position { get; set; }
		public Camera pressEventCamera { get; set; }
	}

	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
