/// <summary>
/// An event queued on the EventManager and handed to the listeners of its type.
/// </summary>
public interface IEvent
{
	/// <summary>
	/// The type of the event; the EventManager hands it to the listeners added for this type.
	/// </summary>
	CelticHeroesEvent EventType { get; set; }

	/// <summary>
	/// What the event carries (a SoundInfo for PlaySound); the listener casts it.
	/// </summary>
	object GetData();
}
