// Stand-in for the asset-store INIParser script: reads an ini file ([Section], key=value, ; and # comments) and writes it back on Close.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

// The file is kept as its lines, so that comments and order survive a write. Section and key names
// are matched without regard to case; a value is the text after the first '=', trimmed.
public class INIParser
{
    string _path;
    List<string> _lines = new List<string>();
    bool _changed;

    public void Open(string path)
    {
        _path = path;
        _changed = false;
        if (!File.Exists(path))
        {
            File.WriteAllText(path, string.Empty);
        }
        _lines = new List<string>(File.ReadAllLines(path, Encoding.UTF8));
    }

    public void Close()
    {
        if (_changed && _path != null)
        {
            File.WriteAllText(_path, string.Join("\n", _lines) + "\n", new UTF8Encoding(false));
        }
        _changed = false;
        _path = null;
        _lines = new List<string>();
    }

    public string ReadValue(string section, string key, string defaultValue)
    {
        int index = FindKey(section, key, out _);
        if (index < 0)
        {
            return defaultValue;
        }
        string line = _lines[index];
        return line.Substring(line.IndexOf('=') + 1).Trim();
    }

    public void WriteValue(string section, string key, string value)
    {
        string entry = key + "=" + value;
        int index = FindKey(section, key, out int sectionEnd);
        if (index >= 0)
        {
            if (_lines[index] != entry)
            {
                _lines[index] = entry;
                _changed = true;
            }
            return;
        }
        if (sectionEnd < 0)
        {
            if (_lines.Count > 0 && _lines[_lines.Count - 1].Trim().Length > 0)
            {
                _lines.Add(string.Empty);
            }
            _lines.Add("[" + section + "]");
            _lines.Add(entry);
        }
        else
        {
            _lines.Insert(sectionEnd, entry);
        }
        _changed = true;
    }

    // The line index of the key in the section, or -1. sectionEnd is the line after the section's last
    // entry (where a new key goes), or -1 when the section does not exist.
    int FindKey(string section, string key, out int sectionEnd)
    {
        sectionEnd = -1;
        bool inSection = false;
        for (int i = 0; i < _lines.Count; ++i)
        {
            string line = _lines[i].Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#')
            {
                continue;
            }
            if (line[0] == '[' && line.EndsWith("]"))
            {
                if (inSection)
                {
                    return -1;
                }
                inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                if (inSection)
                {
                    sectionEnd = i + 1;
                }
                continue;
            }
            if (!inSection)
            {
                continue;
            }
            sectionEnd = i + 1;
            int equals = line.IndexOf('=');
            if (equals >= 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }
        return -1;
    }
}
