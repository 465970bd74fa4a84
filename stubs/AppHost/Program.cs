// The start command of the host stand-in: `dotnet run --project stubs/AppHost -- --lookupurl URL`,
// then one command a line on standard input (see README).
using System;
using AppHost;

string lookupUrl = null;
for (int i = 0; i + 1 < args.Length; i++)
    if (args[i] == "--lookupurl") lookupUrl = args[++i];

using (var host = new Host(Console.Out, lookupUrl))
{
    string line;
    while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        host.Run(line);
}
return 0;
