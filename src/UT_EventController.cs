using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This is for controlling multiple events with a single script, it also has some conveniences like requiring events to run multiple times before triggering.
/// Useful for shrines.
/// </summary>
public class UT_EventController : MonoBehaviour
{
	public List<EventContainer> events = new List<EventContainer>();
	Dictionary<string, EventContainer> eventDictionary;

	private void Awake()
	{
		eventDictionary = new Dictionary<string, EventContainer>();
		foreach(EventContainer ec in events)
        {
			// Event names must be unique, or Awake throws on the duplicate.
			eventDictionary.Add(ec.name, ec);
        }
	}

	public void PlayEvent(string eventName)
    {
        // Unknown event names are ignored.
        if (eventDictionary.ContainsKey(eventName))
        {
			bool success = eventDictionary[eventName].Play();
			if (!success)
            {
				// On failure, the named fallback plays once and its own result is not followed
				// further. An empty name means no fallback; any other name must exist, or the
				// lookup throws.
				string falsePlay = eventDictionary[eventName].falseEventName;
				if(falsePlay != "")
                {
					eventDictionary[falsePlay].Play();
				}			
            }
		}
    }

	public void PlayAllEvents()
	{
		// Results are ignored here, so no fallback events run.
		foreach (EventContainer ec in events)
		{
			ec.Play();
		}
	}

	/// <summary>
	/// Resets the play counter for desired event.
	/// </summary>
	public void ResetEventCounter(string eventName)
	{
		if (eventDictionary.ContainsKey(eventName))
		{
			eventDictionary[eventName].ResetPlays();
		}
	}

	/// <summary>
	/// Resets the play counter for all events.
	/// </summary>
	public void ResetAllEventCounters()
	{
		foreach (EventContainer ec in events)
		{
			ec.ResetPlays();
		}
	}


	/// <summary>
	/// Controller of a single event in an events controller.
	/// [Serializable]
	/// </summary>
	[System.Serializable]
	public class EventContainer
    {
		public string name;
		public UnityEvent playEvents;
		public int maxPlays;
		int currentPlays;

		public bool useSpawnSettings;
		public SpawnTable.SpawnSettings spawnSettings;
		public string falseEventName;

		/// <summary>
		/// Invokes the event and returns success or failed.
		/// </summary>
		public bool Play()
        {
            if (useSpawnSettings)
            {
				// The random check runs before the play count, so a failed roll does not use up a
				// play.
				if (!spawnSettings.RandomCheck())
				{					
					return false;
				}
            }

			//Check for max plays
			if (maxPlays > 0)
			{
				if (currentPlays >= maxPlays) { return false; }
				currentPlays += 1;
			}

			//Invoke the main event.
			playEvents.Invoke();

			//Success, return true.
			return true;
		}

		/// <summary>
		/// Resets the current plays counter to 0.
		/// </summary>
		public void ResetPlays()
        {
			currentPlays = 0;
        }
    }
}
