using System.Collections.Generic;
using Lidgren.Network;

/// <summary>
/// Something that the player did, kept for a while in CPlayableCharacter.RecentEvents so that
/// tutorial conditions can ask about it: a skill used (parameter 0 the skill's id), the camera
/// moved (parameters 0 and 1 the X and Y drag added up) or a named generic event that a tutorial
/// action registered.
/// </summary>
internal class CharacterEvent
{
	/// <summary>
	/// Tutorial data names these by number (the ClearEventsOfType action's parameter 0), so the
	/// values are fixed.
	/// </summary>
	internal enum EventType
	{
		Generic = 0,
		SkillUsed = 1,
		CameraMovement = 2,
	}

	private readonly EventType m_type;
	private readonly List<float> m_parameters;
	private readonly double m_actionedNetTime;
	private string m_name;

	/// <summary>
	/// The event is stamped with the time now on the network clock (NetTime.Now), against which
	/// its age is measured.
	/// </summary>
	internal CharacterEvent(EventType type, List<float> parameters)
	{
		m_type = type;
		m_parameters = (parameters != null) ? parameters : new List<float>();
		m_actionedNetTime = NetTime.Now;
		m_name = string.Empty;
	}

	internal List<float> Parameters
	{
		get { return m_parameters; }
	}

	internal double ActionedNetTime
	{
		get { return m_actionedNetTime; }
	}

	/// <summary>
	/// The name of a generic event, by which tutorial conditions find it.
	/// </summary>
	internal string Name
	{
		get { return m_name; }
		set { m_name = (value != null) ? value : string.Empty; }
	}

	/// <summary>
	/// The oldest event of the type in the list, or null.
	/// </summary>
	internal static CharacterEvent GetFirstEventOfType(List<CharacterEvent> events, EventType type)
	{
		if (events == null)
		{
			return null;
		}

		for (int i = 0; i < events.Count; i++)
		{
			if (events[i].m_type == type)
			{
				return events[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The oldest use of the skill in the list, or null.
	/// </summary>
	internal static CharacterEvent GetSkillUsed(List<CharacterEvent> events, int skillID)
	{
		if (events == null)
		{
			return null;
		}

		for (int i = 0; i < events.Count; i++)
		{
			CharacterEvent evt = events[i];
			if (evt.m_type == EventType.SkillUsed && evt.m_parameters.Count > 0 && (int)evt.m_parameters[0] == skillID)
			{
				return evt;
			}
		}
		return null;
	}

	/// <summary>
	/// The latest generic event of the name in the list (the time since it is what a tutorial
	/// waits on), or null.
	/// </summary>
	internal static CharacterEvent GetGenericEvent(List<CharacterEvent> events, string name)
	{
		if (events == null)
		{
			return null;
		}

		for (int i = events.Count - 1; i >= 0; i--)
		{
			CharacterEvent evt = events[i];
			if (evt.m_type == EventType.Generic && evt.m_name == name)
			{
				return evt;
			}
		}
		return null;
	}

	/// <summary>
	/// Removes the events of the type from the list; a name, if given, narrows it to the events of
	/// that name.
	/// </summary>
	internal static void ClearEventsOfType(List<CharacterEvent> events, EventType type, string name)
	{
		if (events == null)
		{
			return;
		}

		bool byName = !string.IsNullOrEmpty(name);
		events.RemoveAll(delegate(CharacterEvent evt)
		{
			return evt.m_type == type && (!byName || evt.m_name == name);
		});
	}
}
