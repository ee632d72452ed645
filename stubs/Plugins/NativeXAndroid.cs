// Stands in for the NativeX ads plug-in: the Android start-up settings handed to NativeXCore.initialization.
public class NativeXAndroid
{
	public int appId;
	public string packageName;
	public string appName;
	public string publisherName;
	/// <summary>Who is credited with rewards; the game sets its device id.</summary>
	public string publisherUserId;

	public NativeXAndroid(int appId, string packageName, string appName, string publisherName)
	{
		this.appId = appId;
		this.packageName = packageName;
		this.appName = appName;
		this.publisherName = publisherName;
	}

	public override string ToString()
	{
		return "android app " + appId + " " + packageName + " (" + appName + ", " + publisherName + ") user " + publisherUserId;
	}
}
