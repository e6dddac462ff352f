// Stand-in for the game client, which can't be had here. Built as l2.exe, it appends one line to
// l2.log beside itself, with its working directory and the text of the l2.ini beside it, and
// exits: the line shows that a start happened, where, and which connection's file the client has.
using System;
using System.IO;

internal static class Program {
    private static void Main() {
        string here = AppDomain.CurrentDomain.BaseDirectory, ini = Path.Combine(here, "l2.ini");
        File.AppendAllText(Path.Combine(here, "l2.log"), DateTime.Now.ToString("s") + " | " + Environment.CurrentDirectory
            + " | " + (File.Exists(ini) ? File.ReadAllText(ini).Trim() : "нет l2.ini") + Environment.NewLine);
    }
}
