/*
 * Exercises the utility helpers one by one on files in a temporary folder: plist read and save,
 * version comparison and extraction, unzip and hashing, package signer checks, access tokens, the
 * pub-sub registry, and the memento caretakers. Most helpers are built directly; the plist helper
 * and certificate validator take a process helper for the current system. Dispose removes the
 * folder.
 */
using System.IO.Abstractions;
using System.IO.Compression;
using ObleZo.Utilities.Helper;
using ObleZo.Utilities.Memento;
using Quanero.Sharable;
using Quanero.Sharable.Common.Concrete;
using Xunit;

namespace ObleZo.Utilities.Tests;

/// <summary>
/// The plist, version, file, hash, certificate, token, pub-sub and memento helpers.
/// </summary>
public class LibraryTests : IDisposable
{
    private readonly TestEnvironment env = new();
    private readonly FileSystem fileSystem = new();
    private readonly PListHelper pListHelper;

    public LibraryTests()
    {
        pListHelper = new PListHelper(fileSystem, new QuaneroProcessHelperFactory(new SystemInfo()).Create());
    }

    [Fact]
    public void PListSaveMergesAndReadReturnsStrings()
    {
        var file = env.Write("prefs.plist", TestEnvironment.Plist(("Kept", "yes"), ("UpdateCheck", "false")));

        // Save merges into the existing file: Kept stays and UpdateCheck is replaced.
        pListHelper.Save(new Dictionary<string, string> { { "UpdateCheck", "true" } }, file);

        Assert.Equal("yes", pListHelper.Read("Kept", file));
        Assert.Equal("true", pListHelper.Read("UpdateCheck", file));
        Assert.Null(pListHelper.Read("Missing", file));
    }

    [Fact]
    public void MalformedPListReadsAsEmptyAndIsReplacedOnSave()
    {
        var file = env.Write("broken.plist", "<plist><dict><key>A</key>");

        // Reading a malformed plist gives null and deletes the file, so the next Save starts a new
        // one.
        Assert.Null(pListHelper.Read("A", file));
        Assert.False(File.Exists(file));
        pListHelper.Save(new Dictionary<string, string> { { "A", "1" } }, file);
        Assert.Equal("1", pListHelper.Read("A", file));
    }

    [Theory]
    [InlineData("2.5.17.110", "2.6.0.5", -1)]
    [InlineData("2.6.0.5", "2.5.17.110", 1)]
    [InlineData("1.2.3.4", "1.2.3.4", 0)]
    public void VersionsCompareByParts(string existing, string available, int expected)
    {
        Assert.Equal(expected, new VersionHelper.Mac().CompareAppVersion(existing, available));
    }

    [Fact]
    public void InstalledVersionIsReadFromInfoPlist()
    {
        // A fixed system path, so the file is saved and restored around the test.
        const string infoPlist = "/Applications/ObleZo/Application/ObleZo.app/Contents/Info.plist";
        var saved = File.Exists(infoPlist) ? File.ReadAllText(infoPlist) : null;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(infoPlist)!);
            File.WriteAllText(infoPlist, TestEnvironment.Plist(("CFBundleShortVersionString", "3.1.4.15")));
            Assert.Equal("3.1.4.15", new VersionHelper.Mac().GetCurrentAppVersion());
        }
        finally
        {
            if (saved == null) File.Delete(infoPlist); else File.WriteAllText(infoPlist, saved);
        }
    }

    [Fact]
    public void VersionIsExtractedFromInfoPlistInZip()
    {
        var zip = MakeZip(("Info.plist", TestEnvironment.Plist(("CFBundleName", "ObleZo"), ("CFBundleShortVersionString", "4.0.1.2"))));
        string error = null;

        // error stays null when the zip holds an Info.plist with a version.
        Assert.Equal("4.0.1.2", new VersionExtractor().ExtractVersionFromZip(zip, ref error));
        Assert.Null(error);

        var notAZip = env.Write("not.zip", "text");
        var result = new VersionExtractor().ExtractVersionFromZip(notAZip, ref error);
        // On a file that is not a zip, error is set and the same text is returned as the result,
        // so callers must check error rather than the returned string.
        Assert.False(string.IsNullOrEmpty(error));
        Assert.Equal(error, result);
    }

    [Fact]
    public void FileHelperUnzipsAndHashesWithMd5()
    {
        var zip = MakeZip(("payload/a.txt", "abc"));
        var helper = new FileHelper(fileSystem);
        var target = Path.Join(env.Folder, "out");

        Assert.True(helper.UnzipFile(zip, target));
        // The MD5 comes back as lowercase hex, and the folder in the entry name is recreated under
        // target.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", helper.CalculateChecksumWithMd5(Path.Join(target, "payload", "a.txt")));
        // Failures return false or an empty string instead of throwing.
        Assert.False(helper.UnzipFile(Path.Join(env.Folder, "missing.zip"), target));
        Assert.Equal(string.Empty, helper.CalculateChecksumWithMd5(Path.Join(env.Folder, "missing.txt")));
    }

    [Fact]
    public void HashCalculatorGivesUppercaseSha512()
    {
        // The SHA-512 hash of the string comes back as uppercase hex, unlike the lowercase MD5
        // above.
        Assert.Equal("DDAF35A193617ABACC417349AE20413112E6FA4E89A97EA20A9EEEE64B55D39A2192992A274FC1A836BA3C23A3FEEBBD454D4423643CE80E2A9AC94FA54CA49F",
            new HashCalculator().ComputeHash("abc"));
    }

    [Fact]
    public void CertificateIsValidOnlyWhenThePackageNamesTheSigner()
    {
        env.Write("signed/Signer", "Developer ID Installer: vallania GmbH");
        env.Write("signed/Payload/a.txt", "a");
        env.Write("unsigned/Payload/a.txt", "a");
        var helper = new QuaneroProcessHelperFactory(new SystemInfo()).Create();
        var validator = new CertificateValidator(helper);
        // Both packages are tar archives; only the signed one holds the Signer entry naming the
        // signer.
        helper.ExecCommand($"cd '{env.Folder}/signed' && tar -cf '{env.Folder}/signed.pkg' Signer Payload");
        helper.ExecCommand($"cd '{env.Folder}/unsigned' && tar -cf '{env.Folder}/unsigned.pkg' Payload");

        Assert.True(validator.ValidateCertificate(Path.Join(env.Folder, "signed.pkg")));
        Assert.False(validator.ValidateCertificate(Path.Join(env.Folder, "unsigned.pkg")));
        // The signer's name in the package's own file name does not make it signed.
        File.Copy(Path.Join(env.Folder, "unsigned.pkg"), Path.Join(env.Folder, "vallania.pkg"));
        Assert.False(validator.ValidateCertificate(Path.Join(env.Folder, "vallania.pkg")));
    }

    [Fact]
    public void AccessTokensAreValidOnlyForTheManagerThatMadeThem()
    {
        var manager = new AccessTokenManager();
        var token = manager.GenerateAccessToken();

        Assert.True(manager.ValidateAccessToken(token));
        Assert.False(manager.ValidateAccessToken(Guid.NewGuid().ToString()));
        // A new manager rejects the first manager's token, so a token is valid only in the
        // instance that issued it.
        Assert.False(new AccessTokenManager().ValidateAccessToken(token));
    }

    [Fact]
    public void PubSubKeepsOneEntryPerSubscriberAndDropsEmptyKeys()
    {
        var manager = new PubSubManager<string, string>();
        manager.AddSubscriber("update", "tray");
        // A repeated add keeps a single entry for tray.
        manager.AddSubscriber("update", "tray");
        manager.AddSubscriber("update", "ui");

        Assert.Equal(["tray", "ui"], manager.GetSubscribersList("update"));
        manager.DeleteSubscriber("update", "tray");
        manager.DeleteSubscriber("update", "ui");
        // Removing the last subscriber drops the key, and asking for it afterwards gives an empty
        // list.
        Assert.Empty(manager.GetSubscribedKeys());
        Assert.Empty(manager.GetSubscribersList("update"));
    }

    [Fact]
    public void CareTakerHoldsOneSnapshotAndManagerSharesCareTakers()
    {
        var manager = new CareTakerManager();
        var careTaker = manager.Create("font");
        Assert.Null(careTaker.Peek());

        IMemento first = new Snapshot(), second = new Snapshot();
        careTaker.Replace(first);
        careTaker.Replace(second);
        // Replace keeps only the latest snapshot, and Create with the same key returns the same
        // caretaker.
        Assert.Same(second, manager.Create("font").Peek());
        careTaker.Reset();
        Assert.Null(careTaker.Peek());
        // A different key gives a separate caretaker.
        Assert.NotSame(careTaker, manager.Create("other"));
    }

    public void Dispose() => env.Dispose();

    private string MakeZip(params (string name, string text)[] entries)
    {
        var zip = Path.Join(env.Folder, Guid.NewGuid() + ".zip");
        // The archive is disposed as the method returns, so the zip is complete before callers
        // open it.
        using var archive = ZipFile.Open(zip, ZipArchiveMode.Create);
        foreach (var (name, text) in entries)
        {
            // Each entry's writer is disposed before the next entry is created, as create mode
            // allows only one open entry at a time.
            using var writer = new StreamWriter(archive.CreateEntry(name).Open());
            writer.Write(text);
        }
        return zip;
    }

    /// <summary>
    /// An empty memento, compared only by reference.
    /// </summary>
    private sealed class Snapshot : IMemento;
}
