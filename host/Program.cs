using System;

/// <summary>The start: `dotnet run --project host -- [options]`, then typed commands, one a line.</summary>
static class Program
{
    static int Main(string[] args)
    {
        GameHost host = new GameHost(HostOptions.Parse(args));
        string line;
        while (!host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            host.Execute(line);
            if (!string.IsNullOrEmpty(host.LastResult)) Console.WriteLine(host.LastResult);
        }
        return 0;
    }
}
