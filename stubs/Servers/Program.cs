// Stand-in for the app's servers, as a program: `Servers [port] [data folder] [state folder]`.
// Prints the settings that point the app at it, then serves until it is stopped.
using Servers;

var port = args.Length > 0 ? int.Parse(args[0]) : 0;
var dataDir = args.Length > 1 ? Path.GetFullPath(args[1]) : null;
var stateDir = args.Length > 2 ? Path.GetFullPath(args[2]) : null;

using var servers = ServersStandIn.Start(port, dataDir, stateDir);
Console.WriteLine($"HTTPS_PROXY={servers.ProxyUrl}");
Console.WriteLine($"HTTP_PROXY={servers.ProxyUrl}");
Console.WriteLine($"SSL_CERT_FILE={servers.CaPath}");
Console.WriteLine($"# state folder: {servers.StateDir}");
Console.Out.Flush();
await Task.Delay(Timeout.Infinite);
