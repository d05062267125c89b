using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One start of the program: the host and the game loaded afresh (their statics new), driven by
/// the host's typed commands, as a user would drive `dotnet run --project host`.</summary>
sealed class Session : IDisposable
{
    sealed class Fresh : AssemblyLoadContext
    {
        public Fresh() : base(true) { }
        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return File.Exists(path) && !name.Name.StartsWith("System.") && !name.Name.StartsWith("xunit") ? LoadFromAssemblyPath(path) : null;
        }
    }

    readonly Fresh context = new Fresh();
    readonly object host;
    readonly MethodInfo execute;
    public readonly string DataFolder;

    public Session(string dataFolder = null, params string[] options)
    {
        DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "story-tests", Guid.NewGuid().ToString("N"));
        Assembly asm = context.LoadFromAssemblyName(new AssemblyName("Host"));
        object parsed = asm.GetType("HostOptions").GetMethod("Parse").Invoke(null, new object[] { options.Concat(new[] { "--data", DataFolder }).ToArray() });
        host = Activator.CreateInstance(asm.GetType("GameHost"), parsed);
        execute = host.GetType().GetMethod("Execute");
    }

    /// <summary>Runs a command; returns everything it printed (game log, device lines, answer).</summary>
    public string Do(string command) { return (string)execute.Invoke(host, new object[] { command }); }
    public bool Quit { get { return (bool)host.GetType().GetProperty("QuitRequested").GetValue(host); } }
    public string Screen() { return Do("screen"); }

    /// <summary>The rect of the first (or nth, from 0) drawn item whose line contains the text, e.g. "\"TERMS\"" or "[create-up]".</summary>
    public float[] RectOf(string text, int nth = 0)
    {
        string line = Screen().Split('\n').Where(l => l.Contains(text)).ElementAtOrDefault(nth);
        Assert.True(line != null, "nothing on screen shows " + text + ":\n" + Screen());
        Match m = Regex.Match(line, @"\((-?[\d.]+),(-?[\d.]+) ([\d.]+)x([\d.]+)\)");
        return Enumerable.Range(1, 4).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
    }
    /// <summary>Taps the middle of what shows the text (the nth such item); returns what the tap printed.</summary>
    public string TapOn(string text, int nth = 0)
    {
        float[] r = RectOf(text, nth);
        return Do(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", r[0] + r[2] / 2, r[1] + r[3] / 2));
    }

    /// <summary>The test's own purchase: the billing answer a paid phone would send (UnityGate.AndroidPurchaseCompleted).</summary>
    public string Buy(string productId)
    {
        Type gate = context.LoadFromAssemblyName(new AssemblyName("Assembly-CSharp")).GetType("UnityGate");
        gate.GetMethod("AndroidPurchaseCompleted").Invoke(gate.GetField("Instance").GetValue(null), new object[] { productId });
        return Do("wait 0.1");
    }

    public void Dispose() { context.Unload(); }
}
