/// <summary>
/// Reports device details as constant values: platform, platformString and model return "test",
/// platformGen returns 1 and systemVersion returns "40", while setup does nothing.
/// </summary>
internal class UIDeviceHardware
{
    private string platformStr;

    internal string platform
    {
        get
        {
            return "test";
        }
    }

    internal string platformString
    {
        get
        {
            return "test";
        }
    }

    internal int platformGen
    {
        get
        {
            return 1;
        }
    }

    internal string model
    {
        get
        {
            return "test";
        }
    }

    internal string systemVersion
    {
        get
        {
            return "40";
        }
    }

    internal void setup()
    {
    }
}
