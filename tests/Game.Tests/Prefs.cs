using System;
using System.IO;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Points PlayerPrefs at a new file holding the given key=value lines.
/// </summary>
public static class Prefs {
    public static void fresh(params string[] lines) {
        string path = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
        File.WriteAllLines(path, lines);
        Environment.SetEnvironmentVariable("PLAYERPREFS", path);
    }
}
