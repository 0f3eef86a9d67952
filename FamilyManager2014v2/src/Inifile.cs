using System;
using System.Collections.Generic;
using System.IO;

namespace FamilyManager2014v2
{
    /// <summary>
    /// reads and writes an ini file: [Section] lines, then Key=Value lines
    /// (managed, in place of kernel32's GetPrivateProfileString / WritePrivateProfileString)
    /// </summary>
    public class Inifile
    {
        public string path;

        public Inifile(string INIPath)
        {
            path = INIPath;
        }

        // the line of the key in the section, or -1; end is where the section ends (or -1 where there is no section)
        int Find(List<string> lines, string Section, string Key, out int end)
        {
            end = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    // A second header after the matching one ends the search, so only the first
                    // section with that name is searched.
                    if (end != -1)
                    {
                        break;
                    }
                    if (String.Equals(line.Trim('[', ']').Trim(), Section, StringComparison.OrdinalIgnoreCase))
                    {
                        // end starts just after the header, so a section with no keys takes a new
                        // key right below its header.
                        end = i + 1;
                    }
                }
                else if (end != -1)
                {
                    int eq = line.IndexOf('=');
                    // eq > 0 skips lines that have no '=' or start with one. Keys match
                    // case-insensitively after trimming.
                    if (eq > 0 && String.Equals(line.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                    // end stays one past the last non-blank line of the section, so new keys go
                    // before any trailing blank lines. For example, with the header at 0, keys at
                    // 1 and 2 and a blank at 3, end is 3.
                    if (line != "")
                    {
                        end = i + 1;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Each write reads the whole file and writes it all back.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int end;
            int i = Find(lines, Section, Key, out end);
            if (i != -1)
            {
                // The line is rebuilt, so the original spacing and casing of the key are lost.
                lines[i] = Key + "=" + Value;
            }
            else if (end != -1)
            {
                lines.Insert(end, Key + "=" + Value);
            }
            else
            {
                // With no such section, a new one is added at the end of the file.
                lines.Add("[" + Section + "]");
                lines.Add(Key + "=" + Value);
            }
            File.WriteAllLines(path, lines.ToArray());
        }

        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            List<string> lines = new List<string>(File.ReadAllLines(path));
            int end;
            int i = Find(lines, Section, Key, out end);
            if (i == -1)
            {
                return "";
            }
            // Everything after the first '=' is the value, so a value may itself hold '='. A
            // missing file, section or key all give "".
            return lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
        }
    }
}
