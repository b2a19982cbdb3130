using System;
using System.Globalization;

/// <summary>
/// The console start: builds the scene, then runs the commands read from standard input, one a
/// line.
/// </summary>
public static class Program
{
    public static void Main()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scene scene = new Scene();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            scene.Run(line);
        }
    }
}
