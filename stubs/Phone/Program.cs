// Stand-in for the Android phone that runs Obtevan Driver: see Phone.cs.
// dotnet run --project stubs/Phone [--data DIR] [--raw DIR], then one command a line on stdin.
using Obtevan.Phone;

string data = "phone-data";
string raw = Path.Combine(AppContext.BaseDirectory, "Resources", "Raw");
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data") data = args[i + 1];
    else if (args[i] == "--raw") raw = args[i + 1];
}

var phone = new Phone(Path.GetFullPath(data), Path.GetFullPath(raw));
phone.Start();
string line;
while ((line = Console.ReadLine()) != null && phone.Run(line.Trim()))
{
}
