/// <summary>
/// Implementers receive an IEvent in HandleEvent and return a bool.
/// </summary>
public interface IEventListener
{
	bool HandleEvent(IEvent evt);
}
