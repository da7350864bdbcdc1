/*
 * Runs the built updater with one mode switch at a time and checks its exit code, the records it
 * sends the tray, and the installed version afterwards. Each test first sets the installed version
 * and what the server publishes (or withdraws), because run.Update only reports what the updater
 * did with that state. Install tests start the elevation provider before the updater and wait for
 * it to exit, since the provider, not the updater, runs the installer that raises the version. The
 * collection attribute puts these tests in one xUnit collection, so they run one after another
 * over the shared paths and settings.
 */
using System.Text.Json;
using ObleZo.Updater.Enums;

namespace ObleZo.Updater.Tests;

/// <summary>
/// Each mode of the updater run from its start (the built program, as a user runs it) against the
/// stand-in update server and tray, and for installs the elevation provider.
/// </summary>
[Collection(MacPathsCollection.Name)]
public class UpdaterTests(UpdaterRun run)
{
    /// <summary>
    /// Tray records carry a type string and a message object. These two helpers pull those out for
    /// the assertions.
    /// </summary>
    private static string Type(JsonElement record) => record.GetProperty("type").GetString();

    private static JsonElement Message(JsonElement record) => record.GetProperty("message");

    [Fact]
    public void Check_with_updates_disabled_tells_the_tray_and_exits_0()
    {
        // Installed 1.0.0 against a published 2.0.0 would otherwise offer an update, so the
        // disabled setting is the only thing that can stop it here.
        UpdaterRun.SetInstalledVersion("1.0.0");
        run.Publish("2.0.0");
        UpdaterRun.SetUpdateEnabled("false");
        try
        {
            var (exitCode, tray) = run.Update("--checkupdate");

            Assert.Equal(0, exitCode);
            var record = Assert.Single(tray);
            Assert.Equal("UpdateState", Type(record));
            Assert.True(Message(record).GetProperty("isAutoUpdateDisabled").GetBoolean());
        }
        finally
        {
            // Restores the setting even when an assertion fails. The setting outlives this test
            // and would disable updates for every test after it.
            UpdaterRun.SetUpdateEnabled(null);
        }
    }

    [Fact]
    public void Check_with_the_manifest_unreachable_reports_an_error()
    {
        UpdaterRun.SetInstalledVersion("1.0.0");
        // With nothing published the manifest request fails, which the updater reports through the
        // tray as errorCode 1.
        run.Unpublish();

        var record = Assert.Single(run.Update("--checkupdate").Tray);

        Assert.Equal("UpdateState", Type(record));
        Assert.Equal(1, Message(record).GetProperty("errorCode").GetInt32());
    }

    [Fact]
    public void Check_when_up_to_date_tells_the_tray_nothing_is_available()
    {
        UpdaterRun.SetInstalledVersion("2.0.0");
        run.Publish("2.0.0");

        // No switch: checkupdate is the default mode.
        var record = Assert.Single(run.Update().Tray);

        Assert.Equal("UpdateState", Type(record));
        // The property name is spelt as the updater writes it. GetProperty throws if the name
        // differs, so a spelling change fails this test.
        Assert.False(Message(record).GetProperty("isAvailaible").GetBoolean());
        Assert.Equal(0, Message(record).GetProperty("errorCode").GetInt32());
    }

    [Fact]
    public void Check_with_a_matching_earlier_download_reports_it_ready()
    {
        UpdaterRun.SetInstalledVersion("1.0.0");
        run.Publish("2.0.0");
        // The published zip is placed under the name the updater downloads to, so the check finds
        // a matching earlier download and reports it ready without downloading again.
        UpdaterRun.ClearDownloads();
        Directory.CreateDirectory(UpdaterRun.DownloadFolder);
        File.Copy(run.PublishedZip, Path.Join(UpdaterRun.DownloadFolder, "QUANEROInstaller.zip"));

        var record = Assert.Single(run.Update("--checkupdate").Tray);

        Assert.Equal("UpdateDownloadResponse", Type(record));
        Assert.Equal(0, Message(record).GetProperty("errorCode").GetInt32());
        Assert.Equal("2.0.0", Message(record).GetProperty("version").GetString());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Check_of_a_newer_version_downloads_it_and_checks_the_zip_checksum(bool checksumMatches)
    {
        UpdaterRun.SetInstalledVersion("1.0.0");
        // A null checksum lets Publish advertise the zip's own checksum. Otherwise a fixed
        // 32-character value is advertised in its place, so the updater's check of the downloaded
        // bytes fails.
        run.Publish("2.0.0", zipChecksum: checksumMatches ? null : new string('0', 32));
        UpdaterRun.ClearDownloads();

        var tray = run.Update("--checkupdate").Tray;

        Assert.Equal("UpdateState", Type(tray[0]));
        Assert.True(Message(tray[0]).GetProperty("isAvailaible").GetBoolean());
        var downloaded = Path.Join(UpdaterRun.DownloadFolder, "QUANEROInstaller.zip");
        // The download is complete in both cases: the bytes on disk equal the published zip, so
        // only the advertised checksum decides the outcome.
        Assert.Equal(UpdaterRun.Md5(File.ReadAllBytes(run.PublishedZip)), UpdaterRun.Md5(File.ReadAllBytes(downloaded)));
        if (checksumMatches)
        {
            Assert.Equal(2, tray.Count);
            Assert.Equal("UpdateDownloadResponse", Type(tray[1]));
            Assert.Equal("Success", Message(tray[1]).GetProperty("errorMessage").GetString());
        }
        else
        {
            // A failed download is only logged.
            Assert.Single(tray);
        }
    }

    [Fact]
    public void Install_of_an_unsigned_package_reports_it_invalid()
    {
        UpdaterRun.SetInstalledVersion("1.0.0");
        run.Publish("2.0.0", signed: false);
        UpdaterRun.ClearDownloads();
        Directory.CreateDirectory(UpdaterRun.DownloadFolder);
        File.Copy(run.PublishedZip, Path.Join(UpdaterRun.DownloadFolder, "QUANEROInstaller.zip"));

        // The copied zip matches the manifest but is unsigned, so the install must stop at
        // validation and leave the installed version at 1.0.0.
        var record = Assert.Single(run.Update("--installupdate").Tray);

        Assert.Equal("UpdateInstallResponse", Type(record));
        Assert.Equal("Download file is not valid", Message(record).GetProperty("errorMessage").GetString());
        Assert.Equal("1.0.0", UpdaterRun.InstalledVersion());
    }

    [Fact]
    public void Install_of_a_valid_package_has_the_elevation_provider_install_it()
    {
        UpdaterRun.SetInstalledVersion("1.0.0");
        run.Publish("2.0.0");
        UpdaterRun.ClearDownloads();
        Directory.CreateDirectory(UpdaterRun.DownloadFolder);
        File.Copy(run.PublishedZip, Path.Join(UpdaterRun.DownloadFolder, "QUANEROInstaller.zip"));
        // The provider is started before the updater so it is already running when the install is
        // handed over. The using disposes it if an assertion fails first.
        using var provider = run.StartElevationProvider();

        var (exitCode, tray) = run.Update("--installupdate");

        // The provider stops once it has started the installer; the installer raises the version.
        UpdaterRun.WaitForExit(provider);
        Assert.Equal(0, exitCode);
        // A successful install sends nothing to the tray.
        Assert.Empty(tray);
        Assert.Equal("2.0.0", UpdaterRun.InstalledVersion());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Critical_update_downloads_then_installs_or_reports_the_failed_download(bool downloadSucceeds)
    {
        UpdaterRun.SetInstalledVersion("1.0.0");
        // The checksum choice works as in the download test above and decides whether the critical
        // download succeeds.
        run.Publish("2.0.0", critical: true, zipChecksum: downloadSucceeds ? null : new string('0', 32));
        UpdaterRun.ClearDownloads();
        // Only the succeeding case needs the provider. A using over null is allowed and disposes
        // nothing.
        using var provider = downloadSucceeds ? run.StartElevationProvider() : null;

        var tray = run.Update("--criticalupdate").Tray;

        if (downloadSucceeds)
        {
            UpdaterRun.WaitForExit(provider);
            Assert.Empty(tray);
            Assert.Equal("2.0.0", UpdaterRun.InstalledVersion());
        }
        else
        {
            var record = Assert.Single(tray);
            Assert.Equal("UpdateDownloadResponse", Type(record));
            Assert.True(Message(record).GetProperty("isCritical").GetBoolean());
            // The failed critical download is reported as errorCode 1 with isCritical set, and the
            // version stays at 1.0.0.
            Assert.Equal(1, Message(record).GetProperty("errorCode").GetInt32());
            Assert.Equal("1.0.0", UpdaterRun.InstalledVersion());
        }
    }

    [Fact]
    public void Critical_update_with_the_manifest_unreachable_reports_it_and_ends()
    {
        UpdaterRun.SetInstalledVersion("1.0.0");
        run.Unpublish();

        var record = Assert.Single(run.Update("--criticalupdate").Tray);

        Assert.Equal("UpdateDownloadResponse", Type(record));
        // Compared as an exact string, so any change to the updater's wording fails this test.
        Assert.Equal("Failed to retrieve the server version details.", Message(record).GetProperty("errorMessage").GetString());
    }

    [Theory]
    [InlineData(ApplicationMode.INSTALLUPDATE)]
    [InlineData(ApplicationMode.CRITICALUPDATE)]
    public void A_second_start_while_one_runs_ends_at_once(ApplicationMode mode)
    {
        // The machine-wide instance lock, held as the running updater holds it.
        using var running = new FileStream($"/tmp/oblezo-updater-SYSTEM-{(byte)mode}.lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

        // The switch is the enum name in lower case: INSTALLUPDATE gives --installupdate.
        var (exitCode, tray) = run.Update("--" + mode.ToString().ToLower());

        // A second instance exits 0 and stays silent toward the tray.
        Assert.Equal(0, exitCode);
        Assert.Empty(tray);
    }

    [Fact]
    public void Updater_mode_has_no_service_and_ends_with_its_logged_error()
    {
        var (exitCode, tray) = run.Update("--updater");

        // Startup fails with a nonzero exit, and the reason appears only in the log under the
        // fixture's home folder.
        Assert.NotEqual(0, exitCode);
        Assert.Empty(tray);
        var log = File.ReadAllText(Path.Join(run.Home, "Library", "Logs", "ObleZo", "ObleZo.Updater", "updater.log"));
        Assert.Contains("Exception occured while starting host builder service", log);
        Assert.Contains("Mode not supported", log);
    }
}
