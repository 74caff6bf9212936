// Small working replacement of the maker's WPF library, written from WatchView's calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace WtcpWpfLibrary
{
    /// <summary>
    /// Reads the passwords file beside the program: one "level=password" a line.
    /// </summary>
    public class PassswordHelper
    {
        public const string FILE_NAME = "passwords.txt";

        /// <summary>
        /// Passwords by access level, the level in lower case.
        /// </summary>
        public Dictionary<string, string> Passwords { get; } = new Dictionary<string, string>();

        /// <summary>
        /// False when the file is missing.
        /// </summary>
        public bool LoadPasswords()
        {
            string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME);
            if (!File.Exists(filename))
                return false;
            foreach (string line in File.ReadAllLines(filename))
            {
                int index = line.IndexOf('=');
                if (index > 0)
                    Passwords[line.Substring(0, index).Trim().ToLowerInvariant()] = line.Substring(index + 1).Trim();
            }
            return true;
        }
    }
}
