// Engine stand-in: pointer events on a UI object; StandIn.Fire fires them as a touch would.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
	public enum EventTriggerType {
		PointerEnter,
		PointerExit,
		PointerDown,
		PointerUp,
		PointerClick
	}

	public class BaseEventData {
	}

	public class EventTrigger : MonoBehaviour {
		public List<Entry> triggers = new List<Entry>();

		public class TriggerEvent : UnityEvent<BaseEventData> {
		}

		public class Entry {
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}
	}
}
