using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Launcher as Main creates it, with its settings in a temporary XDG_DATA_HOME. Mono reads HOME once
// per process, so the test command points it at a temporary folder before the tests start.
public class LauncherTests : IDisposable {
    private const string Feed = "http://127.0.0.1:1/manifest.json";
    private readonly string root = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));

    public LauncherTests() {
        Directory.CreateDirectory(root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "share"));
    }

    public void Dispose() { Directory.Delete(root, true); }

    private static T Field<T>(Launcher launcher, string name) {
        return (T)typeof(Launcher).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(launcher);
    }

    private static string State(string folder) {
        using (var launcher = new Launcher(folder, Feed)) return Field<Label>(launcher, "state").Text;
    }

    [Fact]
    public void StateLineTellsWhetherTheClientIsInstalled() {
        string game = Path.Combine(root, "game");
        Assert.Equal("Начни своё приключение", State(game));
        Directory.CreateDirectory(Path.Combine(game, "system"));
        File.WriteAllText(Path.Combine(game, "system", "l2.exe"), "");
        Assert.Equal("Возвращайся в Аден", State(game));
    }

    [Fact]
    public void ConnectionChoiceIsSavedOnChangeAndReadAtTheNextStart() {
        using (var launcher = new Launcher(root, Feed)) {
            Assert.Equal(0, Field<ComboBox>(launcher, "network").SelectedIndex);
            Field<ComboBox>(launcher, "network").SelectedIndex = 1;
            Assert.StartsWith("Локальный сервер", Field<Label>(launcher, "modeLabel").Text);
        }
        using (var launcher = new Launcher(root, Feed)) {
            Assert.Equal(1, Field<ComboBox>(launcher, "network").SelectedIndex);
            Assert.StartsWith("Локальный сервер", Field<Label>(launcher, "modeLabel").Text);
        }
    }

    [Fact]
    public void FolderComesFromTheArgumentThenTheSavedFileThenTheDefault() {
        Func<string, string> folder = argument => { using (var launcher = new Launcher(argument, Feed)) return Field<string>(launcher, "folder"); };
        Assert.Equal(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "DalneTro", "HighFive"), folder(null));
        string saved = Path.Combine(root, "share", "DalneTro", "client-folder.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(saved));
        File.WriteAllText(saved, "  /games/saved \n");
        Assert.Equal("/games/saved", folder(null));
        Assert.Equal(Path.GetFullPath("relative"), folder("relative"));
        File.WriteAllText(saved, "");
        Assert.Equal("", folder(null));
    }
}
