using System;
using System.IO;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Points PlayerPrefs at a new file holding the given key=value lines.
/// </summary>
public static class Prefs {
    private static readonly string folder = Directory.CreateTempSubdirectory("game-tests-").FullName;

    static Prefs() {
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(folder, true);
    }

    public static void fresh(params string[] lines) {
        string path = Path.Combine(folder, Guid.NewGuid() + ".txt");
        File.WriteAllLines(path, lines);
        Environment.SetEnvironmentVariable("PLAYERPREFS", path);
    }
}
