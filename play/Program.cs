using System;

/// <summary>
/// Starts in the Main scene and runs the commands read from standard input, one a line.
/// </summary>
public static class Program {
    public static void Main() {
        Host.start();
        string line;
        while ((line = Console.ReadLine()) != null) {
            Console.Write(Host.execute(line));
        }
    }
}
