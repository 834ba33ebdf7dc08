/*
 * Shared test harness that records every Unity log message in Log. Reset returns the host, the
 * log, the server and persistent folders and a 2340×1080 screen to a fresh state. Launch and
 * StartLua both begin with Reset. Launch then builds and runs the Boot scene, and StartLua starts
 * Lua with printing receivers. Tests then read Log to see what happened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game as the start program joins it, and keeps every log line.</summary>
static class Game
{
    /// <summary>
    /// Filled by the handler below and emptied only by Reset; tests read it to check what the code
    /// under test did.
    /// </summary>
    public static readonly List<string> Log = new List<string>();

    static Game()
    {
        // Registered once per process by the static constructor; only the message text is kept,
        // not the stack trace or type.
        Application.logMessageReceived += (message, stackTrace, type) => Log.Add(message);
    }

    public static string NewFolder()
    {
        // A GUID-named folder under the temp directory, so no test sees another test's files.
        string path = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    public static void Reset()
    {
        Host.Reset();
        // Cleared after the host reset, so anything logged while the host resets is dropped too.
        Log.Clear();
        Environment.SetEnvironmentVariable("WWW_FOLDER", NewFolder());
        Application.persistentDataPath = NewFolder();
        Screen.width = 2340;
        Screen.height = 1080;
    }

    /// <summary>The Boot scene launched on a persistent folder, against a resource server folder.</summary>
    public static string Launch(string persistent = null, string server = null)
    {
        Reset();
        // Reset has already picked fresh folders; arguments that are given override them.
        Application.persistentDataPath = persistent ?? Application.persistentDataPath;
        Environment.SetEnvironmentVariable("WWW_FOLDER", server ?? NewFolder());
        Program.BuildBootScene(Screen.width, Screen.height);
        Host.Run();
        return Application.persistentDataPath;
    }

    /// <summary>Lua started, with receivers that print each call they get: "Name:Method\targs".</summary>
    public static void StartLua()
    {
        Reset();
        MonoSingleton<XLuaManager>.Instance.Startup();
        MonoSingleton<XLuaManager>.Instance.SafeDoString(@"
            local function receiver(name)
              local instance = setmetatable({}, {__index = function(_, method) return function(self, ...) print(name .. ':' .. method, ...) end end})
              return {GetInstance = function() return instance end}
            end
            EntityManager, CameraManager, UIManager, Platform = receiver('EntityManager'), receiver('CameraManager'), receiver('UIManager'), receiver('Platform')");
    }

    /// <summary>
    /// Stops once done returns true or after 5000 frames, with no error on timeout, so callers
    /// assert afterwards. The 1 ms sleep gives work outside the frame loop time to progress.
    /// </summary>
    public static void FramesUntil(Func<bool> done)
    {
        for (int i = 0; i < 5000 && !done(); i++)
        {
            Host.Frame();
            System.Threading.Thread.Sleep(1);
        }
    }

    public static byte[] Zip(params string[] namesAndTexts)
    {
        MemoryStream data = new MemoryStream();
        // Entries are read as name-then-text pairs, and an odd count throws on the last name. The
        // archive is disposed before ToArray so its directory gets written.
        using (ZipArchive zip = new ZipArchive(data, ZipArchiveMode.Create))
            for (int i = 0; i < namesAndTexts.Length; i += 2)
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(namesAndTexts[i]).Open()))
                    writer.Write(namesAndTexts[i + 1]);
        return data.ToArray();
    }
}
