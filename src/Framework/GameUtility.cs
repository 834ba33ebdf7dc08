/*
 * File helpers that catch every exception, log it with Logger.LogError, and report failure as null
 * or false instead. Writes create the target folder first. BuildUtils holds the version comparison
 * that the resource update relies on.
 */
using System;
using System.IO;

/// <summary>
/// File helpers that log a failure instead of throwing.
/// </summary>
public static class GameUtility
{
    public static string SafeReadAllText(string path)
    {
        try
        {
            // A missing file gives null without a log line, so callers cannot tell it apart from a
            // failed read.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch (Exception e)
        {
            Logger.LogError("SafeReadAllText failed: " + path + " " + e.Message);
            return null;
        }
    }

    public static bool SafeWriteAllText(string path, string text)
    {
        return SafeWrite(path, () => File.WriteAllText(path, text));
    }

    public static bool SafeWriteAllBytes(string path, byte[] bytes)
    {
        return SafeWrite(path, () => File.WriteAllBytes(path, bytes));
    }

    private static bool SafeWrite(string path, Action write)
    {
        try
        {
            // A bare file name has an empty folder name, which CreateDirectory rejects, so the
            // write fails and returns false.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            write();
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError("SafeWrite failed: " + path + " " + e.Message);
            return false;
        }
    }

    public static bool SafeDeleteDir(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
                UnityEngine.Debug.Log("SafeDeleteDir: " + path);
            }
            // A folder that does not exist counts as deleted.
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError("SafeDeleteDir failed: " + path + " " + e.Message);
            return false;
        }
    }

    /// <summary>The extension without its dot, from a path or a URL (query left out).</summary>
    public static string GetFileExtension(string path)
    {
        int query = path.IndexOfAny(new[] { '?', '#' });
        // "img/a.png?v=2" is cut to "img/a.png" and gives "png". A path with no extension gives an
        // empty string.
        return Path.GetExtension(query < 0 ? path : path.Substring(0, query)).TrimStart('.');
    }
}

public static class BuildUtils
{
    /// <summary>True when targetVersion is newer; dotted versions compared number by number.</summary>
    public static bool CheckIsNewVersion(string sourceVersion, string targetVersion)
    {
        string[] source = sourceVersion.Trim().Split('.');
        string[] target = targetVersion.Trim().Split('.');
        for (int i = 0; i < Math.Max(source.Length, target.Length); i++)
        {
            int s = 0, t = 0;
            // A missing part, or one that is not a number, counts as 0. So "1.2" equals "1.2.0",
            // while "1.2" against "1.10" compares 2 with 10 and is newer.
            if (i < source.Length) int.TryParse(source[i], out s);
            if (i < target.Length) int.TryParse(target[i], out t);
            if (s != t)
            {
                return t > s;
            }
        }
        return false;
    }
}
