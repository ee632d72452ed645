// Stands in for the NativeX ads plug-in: the iOS start-up settings (the game passes none: null).
public class NativeXiOS
{
}
