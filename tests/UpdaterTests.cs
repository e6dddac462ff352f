using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Xunit;

// Updater as Work creates it, against a feed laid out here and read through file:// addresses.
public class UpdaterTests : IDisposable {
    private readonly string root = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> entries = new List<string>();

    public void Dispose() { Directory.Delete(root, true); }

    private string Game(string path) { return Path.Combine(root, "game", path); }

    // Puts a file in the feed and lists it in the manifest, under the hash given or its own.
    private void Publish(string path, string text, string connection = null, string hash = null) {
        string url = connection == null ? path : connection + "/" + path, file = Path.Combine(root, "feed", url);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
        using (var sha = SHA256.Create()) hash = hash ?? BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(file))).Replace("-", "");
        entries.Add("{\"path\": \"" + path + "\", \"url\": \"" + url + "\", \"sha256\": \"" + hash + "\"" + (connection == null ? "" : ", \"connection\": \"" + connection + "\"") + "}");
    }

    private void Update(bool localServer, Action<string, int> show = null, CancellationToken token = default(CancellationToken)) {
        string manifest = Path.Combine(root, "feed", "manifest.json");
        File.WriteAllText(manifest, "{\"files\": [" + string.Join(", ", entries) + "]}");
        new Updater(Game(""), show ?? delegate { }, token, localServer).Update(new Uri(manifest).AbsoluteUri);
    }

    [Fact]
    public void UpdateInstallsTheChosenVariantSwitchesOnlyItAndRepairsADamagedFile() {
        Publish("system/l2.exe", "client");
        Publish("system/l2.ini", "internet", "internet");
        Publish("system/l2.ini", "local", "local");
        Update(false);
        Assert.Equal("client", File.ReadAllText(Game("system/l2.exe")));
        Assert.Equal("internet", File.ReadAllText(Game("system/l2.ini")));
        var old = new DateTime(2020, 1, 1);
        File.SetLastWriteTimeUtc(Game("system/l2.exe"), old);
        Update(true);
        Assert.Equal("local", File.ReadAllText(Game("system/l2.ini")));
        Assert.Equal(old, File.GetLastWriteTimeUtc(Game("system/l2.exe")));
        File.WriteAllText(Game("system/l2.exe"), "damaged");
        Update(true);
        Assert.Equal("client", File.ReadAllText(Game("system/l2.exe")));
    }

    [Fact]
    public void PauseDuringADownloadLeavesNoHalfWrittenFile() {
        Publish("system/l2.exe", new string('x', 1 << 20));
        using (var pause = new CancellationTokenSource()) {
            Assert.Throws<OperationCanceledException>(() => Update(false, (message, percent) => { if (message.StartsWith("Скачиваю")) pause.Cancel(); }, pause.Token));
        }
        Assert.Empty(Directory.GetFiles(Game("system")));
    }

    [Fact]
    public void HashMismatchFailsNamingTheFileAndKeepsTheOldOne() {
        Directory.CreateDirectory(Game("system"));
        File.WriteAllText(Game("system/l2.exe"), "old");
        Publish("system/l2.exe", "tampered", hash: new string('0', 64));
        var error = Assert.Throws<InvalidDataException>(() => Update(false));
        Assert.Contains("system/l2.exe", error.Message);
        Assert.Equal(new[] { Game("system/l2.exe") }, Directory.GetFiles(Game("system")));
        Assert.Equal("old", File.ReadAllText(Game("system/l2.exe")));
    }

    [Fact]
    public void LaunchStartsTheClientInSystemEachTimeAndFailsWithoutIt() {
        var updater = new Updater(Game(""), delegate { }, CancellationToken.None, false);
        Directory.CreateDirectory(Game("system"));
        Assert.Throws<Win32Exception>(() => updater.Launch());
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "l2.exe"), Game("system/l2.exe"));
        updater.Launch(); updater.Launch();
        string log = Game("system/l2.log");
        for (int i = 0; i < 300 && (!File.Exists(log) || File.ReadAllLines(log).Length < 2); i++) Thread.Sleep(100);
        var lines = File.ReadAllLines(log);
        Assert.Equal(2, lines.Length);
        Assert.All(lines, line => Assert.Contains("| " + Game("system") + " |", line));
    }
}
