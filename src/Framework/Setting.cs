/// <summary>
/// Addresses and switches that GameLaunch sets at start and reads back for Lua.
/// </summary>
public static class Setting
{
    public static string SERVER_RESOURCE_ADDR;
    public static string WEB_SERVER_URL;
    public static bool IS_TEST = false;
    public static bool IS_EXAMINE = false;
}
