// Stand-in for the update host, which can't be had here. It serves one folder over HTTP on
// 127.0.0.1 and answers manifest.json with the manifest of that folder's files as they are at the
// request: a file under local/ or internet/ is an entry for that connection, its path the rest.
// Usage: mono UpdateHost.exe FOLDER PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

internal static class Program {
    private static void Main(string[] args) {
        string root = Path.GetFullPath(args[0]);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[1] + "/");
        listener.Start();
        Console.WriteLine("Раздаю " + root + " на http://127.0.0.1:" + args[1] + "/manifest.json");
        while (true) {
            var context = listener.GetContext();
            string name = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            string file = Path.Combine(root, name);
            try {
                if (name == "manifest.json") {
                    var body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(new { files = Manifest(root) }));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                } else if (File.Exists(file)) {
                    context.Response.ContentLength64 = new FileInfo(file).Length;
                    using (var input = File.OpenRead(file)) input.CopyTo(context.Response.OutputStream);
                } else context.Response.StatusCode = 404;
                context.Response.Close();
            } catch (Exception e) { Console.WriteLine(name + ": " + e.Message); context.Response.Abort(); }
        }
    }

    private static List<Dictionary<string, string>> Manifest(string root) {
        var files = new List<Dictionary<string, string>>();
        foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f)) {
            string url = file.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
            string connection = url.Split('/')[0];
            string hash;
            using (var sha = SHA256.Create()) using (var stream = File.OpenRead(file))
                hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            var entry = new Dictionary<string, string> { { "path", url }, { "url", url }, { "sha256", hash } };
            if (connection == "local" || connection == "internet") { entry["path"] = url.Substring(connection.Length + 1); entry["connection"] = connection; }
            files.Add(entry);
        }
        return files;
    }
}
