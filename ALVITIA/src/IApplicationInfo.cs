using System.Collections.Generic;
using ALVITIA.Standard;

/// <summary>
/// What the app tells the library about itself; the app implements it and hands it to
/// <see cref="Platform.SetApplication"/>.
/// </summary>
public interface IApplicationInfo
{
    string AppNameShort { get; }
    bool IsExtendedSupportRelease { get; }
    IReadOnlyList<Server> GetStaticServers();
    ServerCollection GetServerCollection();
}
