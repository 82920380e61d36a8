// The start program: the phone's host. It starts the app on the data folder named by DEVICE_DATA
// (default ./device-data), prints the screen, and reads text commands from standard input (a person
// or a pipe) until it ends; after each command it prints what the phone showed and the screen again.
using Device;

var folder = Environment.GetEnvironmentVariable("DEVICE_DATA") is { Length: > 0 } named ? named : "device-data";
Console.WriteLine($"[phone] data folder {Path.GetFullPath(folder)}; 'help' lists the commands");
var screen = TextScreen.Start(folder);
Console.Write(screen.Render());
while (true)
{
    if (!Console.IsInputRedirected)
        Console.Write("> ");
    var line = Console.ReadLine();
    if (line == null || line.Trim() is "quit" or "exit")
        break;
    if (Console.IsInputRedirected)
        Console.WriteLine($"> {line}");
    var said = screen.Run(line);
    if (said.Length > 0)
        Console.WriteLine(said);
    if (said != TextScreen.Help)
        Console.Write(screen.Render());
}
