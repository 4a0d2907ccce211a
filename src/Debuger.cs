/*
 * Two static logging helpers. Debuger passes Log and LogWarning through to Unity only while the
 * public DebugEnable flag is set. LogManager switches Unity's console logger on or off and can
 * also append every received log message to Log.txt under Application.persistentDataPath.
 */
using System;
using System.IO;
using UnityEngine;

namespace Game.Client.Base
{
    /// <summary>
    /// 可开关的日志
    /// </summary>
    public static class Debuger
    {
        public static bool DebugEnable = true;

        public static void Log(object message)
        {
            if (DebugEnable)
            {
                Debug.Log(message);
            }
        }

        public static void LogWarning(object message)
        {
            if (DebugEnable)
            {
                Debug.LogWarning(message);
            }
        }
    }

    /// <summary>
    /// 日志输出到控制台和文件
    /// </summary>
    public static class LogManager
    {
        public static void Init(bool fileLog, bool consoleLog)
        {
            Debug.unityLogger.logEnabled = consoleLog;
            // Unsubscribing before the optional subscribe means repeated Init calls never attach
            // WriteFileLog twice, which would write each message twice.
            Application.logMessageReceived -= WriteFileLog;
            if (fileLog)
            {
                Application.logMessageReceived += WriteFileLog;
            }
        }

        private static void WriteFileLog(string condition, string stackTrace, LogType type)
        {
            // Each line holds the local time, the LogType and the message. The stack trace
            // argument is not written.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] " + condition + Environment.NewLine;
            File.AppendAllText(Path.Combine(Application.persistentDataPath, "Log.txt"), line);
        }
    }
}
