/*
 * Waits for a given process to exit, then rewrites a key=value settings file so that six
 * effect-related keys read 0. Main takes the process id and file path from its arguments, returns
 * 2 on bad arguments and 0 otherwise, and swallows any failure while waiting or rewriting.
 * DisableEffects keeps existing keys in first-seen order with their last value, forces the six
 * keys, appends any that were absent, and writes UTF-8 without a byte order mark.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

internal class FenriDex
{
    private static int Main(string[] args)
    {
        // Both the process id and the path are required; a missing one gives exit code 2, as a
        // non-numeric id does.
        if (args.Length < 2)
        {
            return 2;
        }

        int parentPid;
        if (!int.TryParse(args[0], out parentPid))
        {
            return 2;
        }

        string path = args[1];

        try
        {
            using (Process parent = Process.GetProcessById(parentPid))
            {
                parent.WaitForExit();
            }
        }
        catch
        {
            // If the parent exited before this helper attached, keep the cleanup.
        }

        try
        {
            DisableEffects(path);
        }
        catch
        {
        }

        return 0;
    }

    private static void DisableEffects(string path)
    {
        // Keys compare case-insensitively, so "EQ" and "eq" merge into one entry; order keeps the
        // first spelling seen, and that spelling is written back.
        Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        List<string> order = new List<string>();

        if (File.Exists(path))
        {
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            foreach (string line in lines)
            {
                int index = line.IndexOf('=');
                // Lines without '=' or with an empty key before it are dropped from the rewritten
                // file.
                if (index <= 0)
                {
                    continue;
                }

                string key = line.Substring(0, index).Trim();
                string value = line.Substring(index + 1).Trim();
                if (!values.ContainsKey(key))
                {
                    order.Add(key);
                }
                values[key] = value;
            }
        }

        values["eq"] = "0";
        values["compressor"] = "0";
        values["gate"] = "0";
        values["output_gain_on"] = "0";
        values["preamp"] = "0";
        values["output_gain"] = "0";

        List<string> output = new List<string>();
        foreach (string key in order)
        {
            output.Add(key + "=" + values[key]);
        }

        string[] knownKeys = new string[]
        {
            "eq",
            "compressor",
            "gate",
            "output_gain_on",
            "preamp",
            "output_gain"
        };

        foreach (string key in knownKeys)
        {
            // The case-insensitive match stops a key already written under another casing from
            // being appended a second time.
            if (!order.Exists(k => k.Equals(key, StringComparison.OrdinalIgnoreCase)))
            {
                output.Add(key + "=" + values[key]);
            }
        }

        string dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        File.WriteAllLines(path, output, new UTF8Encoding(false));
    }
}
