using System;
using System.Threading;

public static class Wait
{
    /// <summary>Polls the condition until it holds or the time is up; returns its last value.</summary>
    public static bool Until(Func<bool> condition, int milliseconds = 5000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.Now > end)
                return false;
            Thread.Sleep(20);
        }
        return true;
    }
}

/// <summary>One of the project's programs started under Mono, its output collected line by line.</summary>
public class ProgramRun : System.IDisposable
{
    public static readonly string Bin = System.IO.Path.GetDirectoryName(typeof(ProgramRun).Assembly.Location);
    public static readonly string StubsBin = System.IO.Path.GetFullPath(System.IO.Path.Combine(Bin, "..", "..", "..", "..", "stubs", "bin"));
    public readonly System.Diagnostics.Process Process;
    public readonly System.Collections.Generic.List<string> Output = new System.Collections.Generic.List<string>();

    /// <summary>Starts mono with the arguments in the folder, the stand-ins' tools first on PATH.</summary>
    public ProgramRun(string arguments, string folder, params string[] environment)
    {
        var info = new System.Diagnostics.ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = folder };
        info.EnvironmentVariables["PATH"] = StubsBin + ":" + System.Environment.GetEnvironmentVariable("PATH");
        for (int i = 0; i + 1 < environment.Length; i += 2)
            info.EnvironmentVariables[environment[i]] = environment[i + 1];
        Process = System.Diagnostics.Process.Start(info);
        Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.Add(e.Data); };
        Process.BeginOutputReadLine();
    }

    public bool Printed(string text)
    {
        lock (Output) return System.Linq.Enumerable.Any(Output, line => line.Contains(text));
    }

    /// <summary>Types a line at the program's console.</summary>
    public void Type(string line)
    {
        Process.StandardInput.WriteLine(line);
        Process.StandardInput.Flush();
    }

    public bool WaitFor(string text, int milliseconds = 15000)
    {
        return Wait.Until(() => Printed(text), milliseconds);
    }

    public void Dispose()
    {
        if (!Process.HasExited)
            Process.Kill();
    }
}
