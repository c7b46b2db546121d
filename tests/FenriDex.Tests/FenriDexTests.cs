/*
 * Runs the FenriDex helper as a child `dotnet` process with a parent process id and a settings
 * path, then checks its exit code and the file it leaves. Start builds the command line, Exit
 * waits for the result, and GonePid supplies the id of a process that has already exited.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class FenriDexTests
{
    /// <summary>
    /// The exact lines expected when the helper creates the settings file from nothing, in this
    /// order.
    /// </summary>
    private static readonly string[] SixOff = { "eq=0", "compressor=0", "gate=0", "output_gain_on=0", "preamp=0", "output_gain=0" };

    private static Process Start(params string[] args)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet");
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "FenriDex.dll"));
        foreach (string arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        return Process.Start(info);
    }

    private static int Exit(Process process)
    {
        // Fails the test instead of hanging if the helper runs longer than 30 seconds.
        Assert.True(process.WaitForExit(30000));
        return process.ExitCode;
    }

    private static string GonePid()
    {
        // `true` exits at once, so after the wait its id belongs to a process that has already
        // exited.
        using (Process gone = Process.Start("true"))
        {
            gone.WaitForExit();
            return gone.Id.ToString();
        }
    }

    [Fact]
    public void WaitsForParentThenSwitchesEffectsOff()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.ini");
        string before = "name=a\nEQ=1\nvolume = 5\nname=b\n\ngate=1\n";
        File.WriteAllText(path, before);
        using (Process parent = Process.Start("sleep", "60"))
        using (Process helper = Start(parent.Id.ToString(), path))
        {
            // Still running after 3 seconds with the file unchanged shows the helper waits while
            // the parent lives.
            Assert.False(helper.WaitForExit(3000));
            Assert.Equal(before, File.ReadAllText(path));
            parent.Kill();
            Assert.Equal(0, Exit(helper));
        }
        // Later duplicate keys win and take the first key's position, spaces around `=` are
        // trimmed, key case is kept, and blank lines are dropped. Keys already present are set to
        // 0 in place; missing off keys are appended.
        Assert.Equal(new[] { "name=b", "EQ=0", "volume=5", "gate=0", "compressor=0", "output_gain_on=0", "preamp=0", "output_gain=0" }, File.ReadAllLines(path));
    }

    [Fact]
    public void MissingOrNonNumericArgumentsExitTwoAndWriteNothing()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.ini");
        Assert.Equal(2, Exit(Start()));
        // A pid with no path still counts as missing arguments.
        Assert.Equal(2, Exit(Start(GonePid())));
        Assert.Equal(2, Exit(Start("abc", path)));
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void GoneParentCreatesFolderAndFile()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "new", "settings.ini");
        Assert.Equal(0, Exit(Start(GonePid(), path)));
        Assert.Equal(SixOff, File.ReadAllLines(path));
    }

    [Fact]
    public void FailedWriteStillExitsZero()
    {
        // Passing a directory as the settings path makes the write fail, yet the exit code is
        // still 0.
        Assert.Equal(0, Exit(Start(GonePid(), Directory.CreateTempSubdirectory().FullName)));
    }
}
