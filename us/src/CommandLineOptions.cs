using System;
using System.Collections.Generic;
using Boo.Lang.Useful.CommandLine;

namespace us {
    [Serializable]
    public class CommandLineOptions : AbstractCommandLine {
        /// <summary>
        /// Lazily splits on commas and trims each piece; empty pieces are kept, so "a, ,b" yields
        /// "a", "", "b".
        /// </summary>
        internal static IEnumerable<string> Enumerate(string input) {
            foreach (string file in input.Split(','))
                yield return file.Trim();
        }
    }
}
