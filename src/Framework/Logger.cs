using System;
using System.IO;
using UnityEngine;

public static class Logger
{
    public static void LogError(string message)
    {
        Debug.LogError(message);
    }
}

/// <summary>
/// Writes every log message of the application to log/game.log in the persistent data folder.
/// </summary>
public class LoggerHelper : MonoSingleton<LoggerHelper>
{
    private string logPath;

    public void Startup()
    {
        logPath = Path.Combine(Application.persistentDataPath, "log", "game.log");
        Application.logMessageReceived -= OnLogMessage;
        Application.logMessageReceived += OnLogMessage;
        Debug.Log("LoggerHelper: log file " + logPath);
    }

    private void OnLogMessage(string condition, string stackTrace, LogType type)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(logPath));
            File.AppendAllText(logPath, DateTime.Now.ToString("HH:mm:ss.fff ") + type + ": " + condition + "\n");
        }
        catch (Exception)
        {
            // A log line that cannot be written is dropped; logging it would come back here.
        }
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= OnLogMessage;
    }
}
