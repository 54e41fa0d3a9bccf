namespace GlobeScrap;

/// <summary>
/// Info about the plugin
/// </summary>
public static class MyPluginInfo
{
    /// <summary>
    /// Compile-time constants, so referencing assemblies embed copies of these values.
    /// </summary>
    public const string PLUGIN_GUID = "GlobeScrap";
    public const string PLUGIN_NAME = "GlobeScrap";
    public const string PLUGIN_VERSION = "1.1.1";
}
