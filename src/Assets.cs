using System.Drawing;

// Images embedded in Launcher.exe under their file names, so the launcher runs from one file.
internal static class Assets {
    public static Image Load(string name) {
        using (var stream = typeof(Assets).Assembly.GetManifestResourceStream(name))
        // A bitmap made from a stream needs the stream for its whole life; the copy does not.
        using (var image = Image.FromStream(stream)) return new Bitmap(image);
    }
}
