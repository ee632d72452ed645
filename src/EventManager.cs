using System.Collections.Generic;

/// <summary>
/// Holds the events queued during a frame and hands them, on the controller's next Update, to the
/// listeners added for their type. A listener that handles the event (HandleEvent returns true)
/// ends its delivery; listeners get it in the order in which they were added.
/// </summary>
public class EventManager
{
	private static EventManager m_instance;

	private readonly Dictionary<CelticHeroesEvent, List<IEventListener>> m_listeners = new Dictionary<CelticHeroesEvent, List<IEventListener>>();
	private List<IEvent> m_queue = new List<IEvent>();
	private List<IEvent> m_delivering = new List<IEvent>();

	internal static EventManager instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new EventManager();
			}
			return m_instance;
		}
	}

	/// <summary>
	/// The listener gets the events of the type from now on; adding it twice changes nothing.
	/// </summary>
	internal void AddListener(IEventListener listener, CelticHeroesEvent eventType)
	{
		if (listener == null)
		{
			return;
		}

		List<IEventListener> listeners;
		if (!m_listeners.TryGetValue(eventType, out listeners))
		{
			listeners = new List<IEventListener>();
			m_listeners[eventType] = listeners;
		}
		if (!listeners.Contains(listener))
		{
			listeners.Add(listener);
		}
	}

	/// <summary>
	/// The event waits for the next Update.
	/// </summary>
	internal void QueueEvent(IEvent evt)
	{
		if (evt == null)
		{
			return;
		}
		m_queue.Add(evt);
	}

	/// <summary>
	/// Delivers every event queued before this call, in the order queued; events that listeners
	/// queue meanwhile wait for the next Update. An event of a type that nobody listens to is
	/// dropped.
	/// </summary>
	internal void Update()
	{
		if (m_queue.Count == 0)
		{
			return;
		}

		List<IEvent> toDeliver = m_queue;
		m_queue = m_delivering;
		m_delivering = toDeliver;

		try
		{
			for (int i = 0; i < toDeliver.Count; i++)
			{
				IEvent evt = toDeliver[i];
				List<IEventListener> listeners;
				if (!m_listeners.TryGetValue(evt.EventType, out listeners))
				{
					CUtilities.logDebug("EventManager: nobody listens to " + evt.EventType);
					continue;
				}

				// A copy, so that a listener may add listeners while it handles the event.
				IEventListener[] current = listeners.ToArray();
				for (int j = 0; j < current.Length; j++)
				{
					if (current[j].HandleEvent(evt))
					{
						break;
					}
				}
			}
		}
		finally
		{
			toDeliver.Clear();
		}
	}

	/// <summary>
	/// Forgets every listener and queued event, for a restart of the game (CUtilities.RestartGame).
	/// </summary>
	internal void Clear()
	{
		m_listeners.Clear();
		m_queue.Clear();
		m_delivering.Clear();
	}
}
