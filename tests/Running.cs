using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The programs share their ports, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A program of the project run as a user runs it, under Mono: lines typed into it, its printed
/// lines read back.
/// </summary>
public sealed class Running : IDisposable
{
    readonly Process process;
    readonly List<string> output = new List<string>();
    int from;

    /// <summary>
    /// The robot stand-in, once it serves.
    /// </summary>
    public static Running Robot(string args = "--launch nav")
    {
        Running robot = new Running("Robot.exe " + args);
        robot.Expect("robot: rosbridge ");
        return robot;
    }

    public static Running Player(string scene)
    {
        return new Running("Player.exe " + scene);
    }

    Running(string command)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, command));
        start.UseShellExecute = false;
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        start.StandardOutputEncoding = Encoding.UTF8;
        process = Process.Start(start);
        process.OutputDataReceived += (sender, e) =>
        {
            lock (output)
            {
                output.Add(e.Data);
            }
        };
        process.BeginOutputReadLine();
    }

    public void Type(params string[] lines)
    {
        foreach (string line in lines)
        {
            process.StandardInput.WriteLine(line);
        }
        process.StandardInput.Flush();
    }

    /// <summary>
    /// Later calls of Expect and Printed look only at what is printed from now on.
    /// </summary>
    public void Mark()
    {
        lock (output)
        {
            from = output.Count;
        }
    }

    /// <summary>
    /// How many files and sockets the program holds open.
    /// </summary>
    public int OpenFiles()
    {
        return Directory.GetFileSystemEntries("/proc/" + process.Id + "/fd").Length;
    }

    public bool Printed(string pattern)
    {
        return Find(new Regex(pattern)) != null;
    }

    /// <summary>
    /// Waits for a printed line that fits the pattern, typing <paramref name="poll"/> every half
    /// second meanwhile, and fails with the output once the time is up.
    /// </summary>
    public string Expect(string pattern, string poll = null, int seconds = 20)
    {
        Regex regex = new Regex(pattern);
        Stopwatch clock = Stopwatch.StartNew();
        for (int i = 0; clock.Elapsed.TotalSeconds < seconds; i++, Thread.Sleep(100))
        {
            if (poll != null && i % 5 == 0)
            {
                Type(poll);
            }
            string line = Find(regex);
            if (line != null)
            {
                return line;
            }
        }
        lock (output)
        {
            Assert.Fail("no line fits " + pattern + " in:\n" + string.Join("\n", output.GetRange(from, output.Count - from)));
        }
        return null;
    }

    string Find(Regex regex)
    {
        lock (output)
        {
            return output.GetRange(from, output.Count - from).Find(line => line != null && regex.IsMatch(line));
        }
    }

    public void Dispose()
    {
        try
        {
            Type("quit");
        }
        catch (IOException)
        {
        }
        if (!process.WaitForExit(5000))
        {
            process.Kill();
        }
    }
}
