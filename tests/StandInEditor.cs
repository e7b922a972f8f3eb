using System;
using System.IO;

static class StandInEditor
{
    /// <summary>
    /// Runs actions in the stand-in editor and returns what it printed.
    /// </summary>
    internal static string Run(params string[] actions)
    {
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            foreach (string action in actions)
                Host.Do(action);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
