/*
 * Filters Unity log output by severity. A LogType, or the method called, is mapped to an
 * ELogLevel, and anything whose integer level is below the output level is dropped.
 * HandleLogMessage forwards messages that pass to PluginTool's log writer. Log, LogWarning,
 * LogError and LogMark build a prefixed message in one shared StringBuilder and write it to the
 * Unity console.
 */
namespace Game.Common
{
    using System;
    using System.Text;
    using UnityEngine;

    public class GameLog
    {
        private static string ms_LogTitle = "GameLog:   ";

        private static int ms_BufferSize = 128;

        /// <summary>
        /// One builder is shared by every call. CheckLogLevel fills it and the caller reads it
        /// immediately, so calls must not overlap across threads.
        /// </summary>
        private static StringBuilder ms_StrBuilder = new StringBuilder(ms_BufferSize);

        private static int ms_OutputLevel = 1;

        private static int OutputLevel
        {
            get
            {
                return ms_OutputLevel;
            }
            set
            {
                ms_OutputLevel = value;
            }
        }

        private static ELogLevel GetLogLevel(LogType ty)
        {
            // LogType values not listed below fall back to High, the level used for errors.
            ELogLevel level = ELogLevel.High;
            switch (ty)
            {
                case LogType.Log:
                    level = ELogLevel.Low;
                    break;
                case LogType.Warning:
                    level = ELogLevel.Medium;
                    break;
                case LogType.Assert:
                case LogType.Error:
                case LogType.Exception:
                    level = ELogLevel.High;
                    break;
            }
            return level;
        }

        /// <summary>
        /// Takes the same arguments as Unity's log-message callback. Messages that pass the filter
        /// are forwarded to WriteLog, labeled with the LogType name.
        /// </summary>
        public static void HandleLogMessage(string strLog, string strStack, LogType ty)
        {
            var level = GetLogLevel(ty);
            var iLevel = (int)level;
            if (iLevel < ms_OutputLevel)
            {
                return;
            }
            PluginTool.Instance.WriteLog(ty.ToString(), strLog, strStack);
        }

        private static void BuildLogString(string log)
        {
            // Setting Length to 0 empties the builder and keeps its capacity for reuse.
            ms_StrBuilder.Length = 0;
            ms_StrBuilder.Append(ms_LogTitle);
            ms_StrBuilder.Append(log);
        }

        private static bool CheckLogLevel(ELogLevel level, string log)
        {
            var iLevel = (int)level;
            if (iLevel < ms_OutputLevel)
            {
                return false;
            }
            BuildLogString(log);
            return true;
        }
        public static void Log(string log)
        {
            if (!CheckLogLevel(ELogLevel.Low, log))
            {
                return;
            }
            Debug.Log(ms_StrBuilder.ToString());
        }

        public static void LogWarning(string log)
        {
            if (!CheckLogLevel(ELogLevel.Medium, log))
            {
                return;
            }
            Debug.LogWarning(ms_StrBuilder.ToString());
        }

        public static void LogError(string log)
        {
            if (!CheckLogLevel(ELogLevel.High, log))
            {
                return;
            }
            Debug.LogError(ms_StrBuilder.ToString());
        }

        /// <summary>
        /// Filtered like an error but written with Debug.Log, so it appears at normal console
        /// severity.
        /// </summary>
        public static void LogMark(string log)
        {
            if (!CheckLogLevel(ELogLevel.High, log))
            {
                return;
            }
            Debug.Log(ms_StrBuilder.ToString());
        }
    }
}
