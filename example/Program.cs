/*
 * Runs the library once from the command line. It registers the app, creates a wrapper whose
 * storage is rooted at the folder in args[0], then writes and reads back one setting. It loads one
 * server from JSON and prints the servers and the platform lines. Finally it exits, restarts or
 * shuts down according to args[1].
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using ALVITIA.Standard;
using ALVITIA.Standard.Services;

// Usage: dotnet run --project example -- <data folder> [exit|restart]
Platform.SetApplication(new ExampleApp());

var wrapper = new Wrapper();
// args[0] is required; with no arguments this line throws IndexOutOfRangeException.
wrapper.Get<StoragePathService>().SetInternalBaseDirectory(args[0]);

wrapper.Settings().Set("greeting", "hello");
Console.WriteLine($"greeting = {wrapper.Settings().Get("greeting")}");

var servers = wrapper.Get<ServerService>();
servers.TrySetJson("[{\"server_id\": 2, \"tenant_id\": 7, \"tenant_name\": \"acme\", \"project_name\": \"site\", \"base_url\": \"https://acme.example/\"}]");
foreach (var server in servers.GetAll())
{
    Console.WriteLine($"{server.DisplayName}: {server.GetServerBaseUrl()}");
}

foreach (var line in Platform.ToFormattedLines(wrapper))
{
    Console.WriteLine(line);
}

// With "exit" or "restart", the Shutdown call below is reached only if that call returns.
if (args.Length > 1 && args[1] == "exit") { Platform.Exit(); }
if (args.Length > 1 && args[1] == "restart") { Platform.Restart(); }

wrapper.Shutdown();

class ExampleApp : IApplicationInfo
{
    /// <summary>
    /// Parsed once, when the class is first used, and shared by GetStaticServers and
    /// GetServerCollection.
    /// </summary>
    static readonly ImmutableArray<Server> _static_servers = ServerService.ParseJson("[{\"server_id\": 1, \"tenant_id\": 1, \"tenant_name\": \"demo\", \"project_name\": \"main\", \"base_url\": \"https://demo.example/\"}]");

    public string AppNameShort => "Example";
    public bool IsExtendedSupportRelease => false;
    public IReadOnlyList<Server> GetStaticServers() => _static_servers;
    public ServerCollection GetServerCollection() => new ServerCollection(GetStaticServers());
}
