/*
 * Stores whether the launcher should use a local server or the internet, as the single word
 * "local" or "internet" in a text file under the user's local application data folder.
 */
using System;
using System.IO;
using System.Text;

// Launcher-owned connection choice.
public static class ConnectionPreference {
    public static string DefaultPath {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalneTro", "connection-choice.txt"); }
    }

    /// <summary>
    /// Only a file whose trimmed text is exactly "local" yields true. A missing file, any other
    /// text, or an I/O or access error falls back to internet.
    /// </summary>
    public static bool ReadLocal(string file) {
        try { return File.Exists(file) && File.ReadAllText(file).Trim() == "local"; }
        catch (IOException) { return false; } catch (UnauthorizedAccessException) { return false; }
    }

    /// <summary>
    /// Writes the choice to a uniquely named temporary file in the same folder, then swaps it into
    /// place, so a crash never leaves a half-written file. The finally block removes the temporary
    /// file if the swap did not consume it.
    /// </summary>
    public static void Save(string file, bool local) {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        string temporary = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try {
            File.WriteAllText(temporary, local ? "local" : "internet", new UTF8Encoding(false));
            if (File.Exists(file)) File.Replace(temporary, file, null); else File.Move(temporary, file);
        } finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }
}
