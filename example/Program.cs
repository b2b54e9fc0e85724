// The start: sets the settings from the environment, loads scene 0 and runs the game in real time,
// one typed command a line, printing the screen after each.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        var runner = new Runner(Application.persistentDataPath) { RealTime = true };
        UnityEngine.Random.InitState(Environment.TickCount);
        var baseUrl = Environment.GetEnvironmentVariable("BASE_URL");
        if (!string.IsNullOrEmpty(baseUrl))
        {
            PlayerPrefs.SetString("BaseURL", baseUrl);
            PlayerPrefs.Save();
        }
        AEGlobals.AE_URL = Environment.GetEnvironmentVariable("AE_URL") ?? string.Empty;
        AEGlobals.AE_INFO = Environment.GetEnvironmentVariable("AE_INFO") ?? string.Empty;
        AEGlobals.SHOW_WPS = Environment.GetEnvironmentVariable("SHOW_WPS") == "1";
        runner.Boot();
        Console.Write(runner.Screen());
        string line;
        while (!runner.Quit && (line = Console.ReadLine()) != null)
        {
            var message = runner.Do(line);
            if (message != null) Console.WriteLine(message);
            runner.Frames(1f);
            Console.WriteLine("----");
            Console.Write(runner.Screen());
        }
        if (!runner.Quit) runner.Finish();
    }
}
