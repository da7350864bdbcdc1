/*
 * Reports the platform, OS version, CPU architecture and a machine id. Any OS that is not Windows
 * counts as Mac, and any architecture but Arm64 counts as X64. The machine id is looked up on its
 * first read and then cached.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;

namespace Quanero.Sharable;

public class SystemInfo : ISystemInfo
{
    private string machineId;

    public PLATFORM Platform => OperatingSystem.IsWindows() ? PLATFORM.WIN : PLATFORM.MAC;

    public string OsVersion => Environment.OSVersion.Version.ToString();

    public CPU_ARCH CpuArchitecture =>
        RuntimeInformation.OSArchitecture == Architecture.Arm64 ? CPU_ARCH.ARM64 : CPU_ARCH.X64;

    /// <summary>
    /// An empty string is cached like any other value, so a lookup that found nothing is not
    /// retried.
    /// </summary>
    public string MachineId => machineId ??= ReadMachineId();

    private string ReadMachineId()
    {
        if (Platform == PLATFORM.WIN)
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            return key?.GetValue("MachineGuid")?.ToString() ?? string.Empty;
        }

        // The id files are tried before the ioreg command, in this order, and the first file that
        // exists wins.
        foreach (var file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
        {
            if (File.Exists(file))
                return File.ReadAllText(file).Trim();
        }

        // macOS keeps the id in the platform expert device's IOPlatformUUID.
        var (_, stdOut, _) = new Common.Concrete.QuaneroProcessHelper(PLATFORM.MAC)
            .ExecCommand("ioreg -rd1 -c IOPlatformExpertDevice | awk -F'\"' '/IOPlatformUUID/{print $4}'");
        return stdOut.Trim();
    }
}
