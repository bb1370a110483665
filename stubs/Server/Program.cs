// Stand-in for the company's servers: see Server.cs.
// dotnet run --project stubs/Server [--http 5080] [--dispatch 5100] [--poll 5], then commands on stdin.
using Obtevan.Server;

int httpPort = 5080, dispatchPort = 5100;
double poll = 5;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--http") httpPort = int.Parse(args[i + 1]);
    else if (args[i] == "--dispatch") dispatchPort = int.Parse(args[i + 1]);
    else if (args[i] == "--poll") poll = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
}

var server = new Server(Path.Combine(AppContext.BaseDirectory, "data.json"), httpPort, dispatchPort, poll);
server.Start();
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length > 0) server.Command(line.Trim());
}
if (line == null) Thread.Sleep(Timeout.Infinite);
server.Stop();
