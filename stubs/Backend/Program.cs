// Stand-in for the app's backend server: starts the replacement on a URL with a data file.
// usage: dotnet run --project stubs/Backend -- [--urls http://127.0.0.1:5080] [DATA-FILE]
//        (without a data file it loads sample-data.json beside the program)
using System;
using System.IO;
using BackendStub;

string url = "http://127.0.0.1:5080";
string dataFile = Path.Combine(AppContext.BaseDirectory, "sample-data.json");
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls" && i + 1 < args.Length)
    {
        url = args[++i];
    }
    else if (args[i].StartsWith("--urls=", StringComparison.Ordinal))
    {
        url = args[i].Substring("--urls=".Length);
    }
    else
    {
        dataFile = args[i];
    }
}

BackendServer.Create(url, dataFile).Run();
