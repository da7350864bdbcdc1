/*
 * Reads and merges string entries in property list files, and drives launchctl to bootstrap, boot
 * out and print launch agents in a user's gui domain and daemons in the system domain. Every
 * command goes through processHelper. A nonzero exit code or any stderr output becomes an
 * exception that carries stderr, or the command and exit code when stderr is empty. Agent methods
 * use the given uid or look up the current one with id -u, and paths and labels are single-quoted
 * before they go into the shell command.
 */
using System.IO.Abstractions;
using System.Xml;
using ObleZo.Utilities.Abstract;
using IPListHelper = ObleZo.Utilities.Abstract.IPListHelper;
using Quanero.Sharable.Common.Interface;
using PListNet;
using PListNet.Nodes;

namespace ObleZo.Utilities;

public class PListHelper(IFileSystem fileSystem, IQuaneroProcessHelper processHelper) : IPListHelper
{
    /// <summary>
    /// The agent folder is under the current user's home, as in ~/Library/LaunchAgents; the other
    /// two are fixed paths under /Library.
    /// </summary>
    public string LaunchAgentsDir => GetLaunchAgentsDir();
    public string LaunchDaemonsDir => GetLaunchDaemonsDir();
    public string SystemLaunchAgentsDir => GetSystemLaunchAgentsDir();

    /// <summary>
    /// Returns null when the file is missing or not valid XML, when the root is not a dictionary,
    /// when the key is absent, or when its value is not a string.
    /// </summary>
    public string Read(string key, string filePath)
    {
        var rootNode = ReadExistingNode(filePath);
        if (rootNode is not null && rootNode.ContainsKey(key))
        {
            if (rootNode[key] is StringNode node)
                return node.Value;
        }

        return null;
    }

    public void Save(Dictionary<string, string> plistDict, string filePath)
    {
        // Merges into the existing dictionary: keys not in plistDict are kept, and the given keys
        // are overwritten with string values.
        var rootNode = ReadExistingNode(filePath) ?? new DictionaryNode();
        foreach (var keyValuePair in plistDict)
        {
            rootNode[keyValuePair.Key] = new StringNode(keyValuePair.Value);
        }

        // The old content is read first because File.Create truncates the file.
        using var stream = fileSystem.File.Create(filePath);
        PList.Save(rootNode, stream, PListFormat.Xml);
    }

    public void LoadLaunchAgent(string plistPath, int? uid = null)
    {
        var userId = uid ?? GetCurrentUserId();
        var command = $"launchctl bootstrap gui/{userId} {ShellQuote(plistPath)}";

        var (exitCode, _, stdErr) = processHelper.ExecCommand(command);

        // A zero exit code still counts as failure when anything is written to stderr.
        if (exitCode != 0 || !string.IsNullOrEmpty(stdErr))
        {
            var errorMessage = GetErrorMessage(command, exitCode, stdErr);
            throw new Exception(errorMessage);
        }
    }

    public void LoadLaunchDaemon(string plistPath)
    {
        var command = $"launchctl bootstrap system {ShellQuote(plistPath)}";

        var (exitCode, _, stdErr) = processHelper.ExecCommand(command);

        if (exitCode != 0 || !string.IsNullOrEmpty(stdErr))
        {
            var errorMessage = GetErrorMessage(command, exitCode, stdErr);
            throw new Exception(errorMessage);
        }
    }

    public void UnloadLaunchAgent(string plistPath, int? uid = null)
    {
        var userId = uid ?? GetCurrentUserId();
        var command = $"launchctl bootout gui/{userId} {ShellQuote(plistPath)}";

        var (exitCode, _, stdErr) = processHelper.ExecCommand(command);

        if (exitCode != 0 || !string.IsNullOrEmpty(stdErr))
        {
            var errorMessage = GetErrorMessage(command, exitCode, stdErr);
            throw new Exception(errorMessage);
        }
    }

    public void UnloadLaunchDaemon(string plistPath)
    {
        // Unlike the other commands, this one is run through sudo.
        var command = $"sudo launchctl bootout system {ShellQuote(plistPath)}";

        var (exitCode, _, stdErr) = processHelper.ExecCommand(command);

        if (exitCode != 0 || !string.IsNullOrEmpty(stdErr))
        {
            var errorMessage = GetErrorMessage(command, exitCode, stdErr);
            throw new Exception(errorMessage);
        }
    }

    public string GetLaunchAgentInfo(string label, int? uid = null)
    {
        var userId = uid ?? GetCurrentUserId();
        // The quoted label sits right after the slash, so the shell joins gui/501/'label' into one
        // argument.
        var command = $"launchctl print gui/{userId}/{ShellQuote(label)}";

        var (exitCode, stdOut, stdErr) = processHelper.ExecCommand(command);

        // Exit code 113 gives null rather than an exception, so a job that is not loaded reads as
        // null.
        if (exitCode == 113) return null; // Load job not found
        if (exitCode != 0 || !string.IsNullOrEmpty(stdErr))
        {
            var errorMessage = GetErrorMessage(command, exitCode, stdErr);
            throw new Exception(errorMessage);
        }

        return stdOut;
    }

    public string GetLaunchDaemonInfo(string label)
    {
        var command = $"launchctl print system/{ShellQuote(label)}";

        var (exitCode, stdOut, stdErr) = processHelper.ExecCommand(command);

        if (exitCode == 113) return null; // Load job not found
        if (exitCode != 0 || !string.IsNullOrEmpty(stdErr))
        {
            var errorMessage = GetErrorMessage(command, exitCode, stdErr);
            throw new Exception(errorMessage);
        }

        return stdOut;
    }

    private static string GetLaunchAgentsDir()
    {
        var homeDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return Path.Join(homeDir, "Library", "LaunchAgents");
    }

    private static string GetSystemLaunchAgentsDir()
    {
        return Path.Join("/Library", "LaunchAgents");
    }

    private static string GetLaunchDaemonsDir()
    {
        return Path.Join("/Library", "LaunchDaemons");
    }

    private DictionaryNode ReadExistingNode(string filePath)
    {
        if (!fileSystem.File.Exists(filePath))
            return null;
        var stream = fileSystem.File.OpenRead(filePath);
        try
        {
            return PList.Load(stream) as DictionaryNode;
        }
        catch (XmlException)
        {
            // A file that fails to parse as XML is deleted and treated as absent, so a later Save
            // writes a fresh dictionary.
            fileSystem.File.Delete(filePath);
            return null;
        }
        finally
        {
            stream?.Dispose();
        }
    }

    private int GetCurrentUserId()
    {
        // The shell expands $(whoami) before id runs.
        const string command = "id -u $(whoami)";
        var (exitCode, stdOut, stdErr) = processHelper.ExecCommand(command);
        if (exitCode != 0 || !string.IsNullOrEmpty(stdErr))
        {
            var errorMessage = GetErrorMessage(command, exitCode, stdErr);
            throw new Exception(errorMessage);
        }

        // int.Parse accepts surrounding whitespace, so output such as "501\n" parses; any other
        // text throws.
        return int.Parse(stdOut);
    }

    private static string GetErrorMessage(string command, int exitCode, string stdErr)
    {
        // For example, an empty stderr with exit code 3 gives "<command> exited with code 3".
        return string.IsNullOrEmpty(stdErr) ? $"{command} exited with code {exitCode}" : stdErr;
    }

    /// <summary>
    /// Wraps the value in single quotes and turns each ' into '\'', so it's becomes 'it'\''s'; null
    /// becomes ''.
    /// </summary>
    private static string ShellQuote(string value) => "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
}
