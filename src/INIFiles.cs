#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
#endregion

namespace iniFile
{
    /// <summary>
    /// Reads a Windows-style INI file: [section] lines, then key=value lines; section and key
    /// names are matched without regard to case.
    /// </summary>
    public class INIFiles
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the file at the given path; a missing file leaves every key at its default.
        /// </summary>
        public void iniFile(string path)
        {
            values.Clear();
            if (!File.Exists(path))
            {
                return;
            }

            string section = "";
            foreach (string fileLine in File.ReadAllLines(path))
            {
                string line = fileLine.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0)
                {
                    values.TryAdd(section + "\n" + line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
                }
            }
        }

        /// <summary>
        /// The value of key in section, or defaultValue when the section or the key is missing.
        /// </summary>
        public string GetString(string section, string key, string defaultValue)
        {
            string value;
            return values.TryGetValue(section + "\n" + key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// True or false, in any case, from key in section; anything else gives defaultValue.
        /// </summary>
        public bool GetBoolean(string section, string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(GetString(section, key, null), out value) ? value : defaultValue;
        }
    }
}
