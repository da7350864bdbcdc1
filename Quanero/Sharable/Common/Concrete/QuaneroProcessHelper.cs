/*
 * Starts and stops processes. ExecProcess and ExecCommand both go through Exec, which waits and
 * returns the exit code and trimmed output. ExecCommand runs its line through cmd.exe or
 * /bin/bash, depending on the platform the factory read from ISystemInfo. The kill methods build
 * taskkill, wmic or pkill lines and run them through ExecCommand. The one exception is killing by
 * name with no user off Windows, which calls Process.Kill directly.
 */
using System.Diagnostics;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;

namespace Quanero.Sharable.Common.Concrete;

public class QuaneroProcessHelperFactory(ISystemInfo systemInfo)
{
    public IQuaneroProcessHelper Create() => new QuaneroProcessHelper(systemInfo.Platform);
}

/// <summary>
/// Starts processes; only the shell differs between the platforms (/bin/bash on Mac, cmd on Windows).
/// </summary>
public class QuaneroProcessHelper(PLATFORM platform) : IQuaneroProcessHelper
{
    public (int exitCode, string stdOut, string stdErr) ExecProcess(string fileName, IList<string> arguments)
    {
        return Exec(new ProcessStartInfo(fileName, string.Join(" ", arguments)));
    }

    public (int exitCode, string stdOut, string stdErr) ExecCommand(string command)
    {
        // The command goes in as a single argument, so the shell, not .NET, splits it.
        var startInfo = platform == PLATFORM.WIN
            ? new ProcessStartInfo("cmd.exe", ["/c", command])
            : new ProcessStartInfo("/bin/bash", ["-c", command]);
        return Exec(startInfo);
    }

    public void RunProcess(string fileName, IList<string> args)
    {
        // Disposing the Process object frees only its handle, and the started program keeps
        // running; Start may return null, hence ?.
        Process.Start(new ProcessStartInfo(fileName, string.Join(" ", args)) { UseShellExecute = false })?.Dispose();
    }

    public void KillProcessWithName(string name, string user = null)
    {
        if (platform == PLATFORM.WIN)
        {
            // For user u1 this adds /FI "USERNAME eq u1", so only that user's processes are ended.
            var filter = user == null ? string.Empty : $" /FI \"USERNAME eq {user}\"";
            ExecCommand($"taskkill /F /IM \"{name}.exe\"{filter}");
            return;
        }

        if (user == null)
        {
            // pkill -x compares the kernel's process name, which Linux cuts to 15 characters.
            foreach (var process in GetProcessesByName(name)) process.Kill();
            return;
        }

        var userOption = $"-u {ShellQuote(user)} ";
        ExecCommand($"pkill -x {userOption}{ShellQuote(name)}");
    }

    public void KillProcessByExePath(string path, string user)
    {
        if (platform == PLATFORM.WIN)
        {
            // WQL string literals treat backslash as an escape, so C:\A\b.exe becomes
            // C:\\A\\b.exe.
            var escaped = path.Replace("\\", "\\\\");
            ExecCommand($"wmic process where \"ExecutablePath='{escaped}'\" delete");
            return;
        }

        // -f matches the full command line, and the leading ^ limits it to command lines that
        // start with the path.
        ExecCommand($"pkill -u {ShellQuote(user)} -f {ShellQuote("^" + path)}");
    }

    public Process[] GetProcessesByName(string name) => Process.GetProcessesByName(name);

    private static (int, string, string) Exec(ProcessStartInfo startInfo)
    {
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        using var process = Process.Start(startInfo)!;
        // Stderr is read asynchronously while stdout is drained, so a child that fills one pipe
        // doesn't block while the other is being read.
        var stdErrTask = process.StandardError.ReadToEndAsync();
        var stdOut = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, stdOut.Trim(), stdErrTask.Result.Trim());
    }

    /// <summary>
    /// Each ' becomes '\'' (close the quote, add an escaped quote, reopen), so it's becomes
    /// 'it'\''s'.
    /// </summary>
    private static string ShellQuote(string value) => "'" + value.Replace("'", "'\\''") + "'";
}
