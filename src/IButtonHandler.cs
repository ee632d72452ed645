/// <summary>
/// Exposes the GameObject holding buttons and receives the pressed button's GameObject.
/// </summary>
internal interface IButtonHandler
{
    UnityEngine.GameObject ButtonContainingObject { get; }
    void ButtonPressed( UnityEngine.GameObject button );
}
