using ALVITIA.Standard;

public static class StandardSettings
{
    /// <summary>
    /// Key of the configured server details, stored as JSON.
    /// </summary>
    /// <remarks>
    /// This attribute has reference to the class <see cref="ServerJson"/>.
    /// </remarks>
    public static readonly SettingsKey ServersJson = "servers.json";

    /// <summary>
    /// The language to load
    /// </summary>
    /// <remarks>
    /// This attribute has no reference to a class.
    /// </remarks>
    public static readonly SettingsKey Language = "language";

    /// <summary>
    /// Changing a key string means values stored under the old string are no longer read through
    /// this key.
    /// </summary>
    public static readonly SettingsKey CurrentUser = "auth.current.user";
    public static readonly SettingsKey DeviceUser = "auth.device.user";
    public static readonly SettingsKey CurrentPassword = "auth.current.password";
    public static readonly SettingsKey DevicePassword = "auth.device.password";

    /// <summary>
    /// The graphics keys share the "hardware.graphics." prefix.
    /// </summary>
    public static readonly SettingsKey HardwareGraphicsVendor = "hardware.graphics.vendor";
    public static readonly SettingsKey HardwareGraphicsRenderer = "hardware.graphics.renderer";
    public static readonly SettingsKey HardwareGraphicsVersion = "hardware.graphics.version";
    public static readonly SettingsKey HardwareGraphicsTextureSize = "hardware.graphics.texturesize";
    public static readonly SettingsKey UserRoleExpansions = "auth.userrole.expansions";

    /// <summary>
    /// Key of the client configuration, stored as JSON.
    /// </summary>
    /// <remarks>
    /// This attribute has no reference to a class.
    /// </remarks>
    public static readonly SettingsKey AppConfigJson = "app_config.json";
}
