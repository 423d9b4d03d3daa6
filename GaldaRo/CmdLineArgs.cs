using System;

namespace GaldaRo
{
    /// <summary>
    /// The program's command-line arguments. An option is matched by name, ignoring case and any
    /// leading '-' or '/', so "NoVersion", "-noversion" and "/NoVersion" are the same option; its
    /// value is the argument that follows it.
    /// </summary>
    public class CmdLineArgs
    {
        private string[] args = new string[0];

        public void Set(string[] newArgs)
        {
            args = (newArgs == null) ? new string[0] : newArgs;
        }

        public bool FindArg(string name)
        {
            return FindIndex(name) >= 0;
        }

        /// <summary>
        /// Returns null when the option, or the value after it, is missing.
        /// </summary>
        public string GetArgValue(string name)
        {
            int index = FindIndex(name);
            return ((index >= 0) && (index + 1 < args.Length)) ? args[index + 1] : null;
        }

        private int FindIndex(string name)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (string.Equals(args[i].TrimStart('-', '/'), name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
