using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Web.Script.Serialization;

// Brings the game folder in line with the feed's manifest and starts the client. Launcher runs it
// off the UI thread; progress goes back through show.
internal class Updater {
    private readonly string folder;
    private readonly Action<string, int> show;
    private readonly CancellationToken token;
    private readonly bool localServer;

    public Updater(string folder, Action<string, int> show, CancellationToken token, bool localServer) {
        this.folder = folder; this.show = show; this.token = token; this.localServer = localServer;
    }

    public void Update(string feed) {
        var address = new Uri(feed);
        show("Получаю список файлов…", -1);
        string json;
        using (var response = WebRequest.Create(address).GetResponse())
        using (var reader = new StreamReader(response.GetResponseStream())) json = reader.ReadToEnd();
        // The manifest is {"files": [{"path", "url", "sha256", "connection"}]}. An entry with a
        // connection is for that choice only; one without it is shared by both.
        string mode = localServer ? "local" : "internet";
        var files = ((ArrayList)new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json)["files"])
            .Cast<Dictionary<string, object>>()
            .Where(f => !f.ContainsKey("connection") || (string)f["connection"] == mode).ToList();
        for (int i = 0; i < files.Count; i++) {
            // Pause cancels the token; the files done so far pass their check on the next run.
            token.ThrowIfCancellationRequested();
            string path = (string)files[i]["path"], hash = ((string)files[i]["sha256"]).ToLowerInvariant();
            string step = " " + path + " (" + (i + 1) + " из " + files.Count + ")";
            string target = Path.Combine(folder, path.Replace('/', Path.DirectorySeparatorChar));
            show("Проверяю" + step, i * 100 / files.Count);
            if (File.Exists(target) && Hash(target) == hash) continue;
            show("Скачиваю" + step, i * 100 / files.Count);
            Download(new Uri(address, files[i].ContainsKey("url") ? (string)files[i]["url"] : path), target, path, hash);
        }
        show("Проверено файлов: " + files.Count, 100);
    }

    private void Download(Uri source, string target, string path, string hash) {
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        // The download goes to a temporary file and replaces the old one only once its hash
        // matches, so a pause or a failure never leaves a half-written file.
        string temporary = target + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try {
            using (var response = WebRequest.Create(source).GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(temporary)) {
                var buffer = new byte[81920]; int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0) { token.ThrowIfCancellationRequested(); output.Write(buffer, 0, read); }
            }
            if (Hash(temporary) != hash) throw new InvalidDataException("Файл " + path + " скачан с ошибкой: контрольная сумма не совпадает. Попробуй обновить позже.");
            if (File.Exists(target)) File.Replace(temporary, target, null); else File.Move(temporary, target);
        } finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }

    private static string Hash(string file) {
        using (var sha = SHA256.Create())
        using (var stream = File.OpenRead(file)) return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
    }

    public void Launch() {
        // Through the shell, so that Windows can ask to confirm the start; a refusal arrives as
        // Win32Exception 1223, which Launcher explains. Each call starts another window.
        string system = Path.Combine(folder, "system");
        using (Process.Start(new ProcessStartInfo(Path.Combine(system, "l2.exe")) { WorkingDirectory = system, UseShellExecute = true })) { }
    }
}
