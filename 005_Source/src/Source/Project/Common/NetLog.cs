/*
 * Sends log text to an HTTP endpoint through HttpUtil.CreatePostHttpResponse, with an on/off
 * switch and a cap on failed sends. Sending is off until EnableLog is set. Each non-OK response or
 * exception counts as a failure, and once the count passes a positive MaxFailureCount, further
 * sends are skipped. Package, GameInfo and UserInfo hold the reported data. Package turns its
 * public properties into a query-style string (used by Log), a dictionary or JSON, and masks the
 * password in the string and JSON forms.
 */
namespace Game.Common
{
    using Engine.Utility;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Text;
    using UnityEngine;

    public class NetLog
    {
        public static void Log(NetLog.Package package, string url)
        {
            if (package == null)
            {
                return;
            }
            // Sends the '&'-joined name=value form built by Package.ToString, with the password
            // already masked.
            Log(package.ToString(), url);
        }

        public static int MaxFailureCount
        {
            get
            {
                return ms_MaxFailureCount;
            }
            set
            {
                // Changing the limit resets the failure count so sending can resume; setting the
                // same value keeps the count.
                if (ms_MaxFailureCount != value)
                {
                    ms_FailureCount = 0;
                }
                ms_MaxFailureCount = value;
            }
        }

        public static bool EnableLog
        {
            get
            {
                return ms_EnableLog;
            }
            set
            {
                ms_EnableLog = value;
            }
        }

        public static void Log(string text, string url = null)
        {
            if (!EnableLog)
            {
                return;
            }
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // With a limit of 3, sends continue through the third failure, because a count of 3 is
            // not above 3, and stop after the fourth. The default of -1, or 0, means no limit.
            if (MaxFailureCount > 0 && ms_FailureCount > MaxFailureCount)
            {
                return;
            }
            try
            {
                var response = HttpUtil.CreatePostHttpResponse(text, url);
                if (response == null)
                {
                    // A null response ends the attempt without counting a failure.
                    return;
                }
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    ms_FailureCount++;
                }
                // The response is closed whether the status was OK or not, which releases its
                // connection.
                response.Close();
            }
            catch (Exception)
            {
                // Any exception, from building the request to reading the status, counts as one
                // failure and is otherwise swallowed.
                ms_FailureCount++;
            }
        }

        private static int ms_FailureCount = 0;

        private static int ms_MaxFailureCount = -1;

        private static bool ms_EnableLog = false;

        public class GameInfo
        {
            public string defineVersion { get; set; }

            public string scriptVersion { get; set; }

            public string assetVersion { get; set; }

            public string appVersion { get; set; }

            public string packAppVersion { get; set; }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override string ToString()
            {
                // Empty define, script and asset versions are left out, while AppVersion is always
                // written with the packed version in parentheses. With only scriptVersion set, the
                // result is "scriptVersion:s AppVersion:a(p) ", and each entry ends with a space.
                var sb = new StringBuilder();
                if (!string.IsNullOrEmpty(defineVersion))
                {
                    sb.AppendFormat("{0}:{1} ", "defineVersion", defineVersion);
                }
                if (!string.IsNullOrEmpty(scriptVersion))
                {
                    sb.AppendFormat("{0}:{1} ", "scriptVersion", scriptVersion);
                }
                if (!string.IsNullOrEmpty(assetVersion))
                {
                    sb.AppendFormat("{0}:{1} ", "assetVersion", assetVersion);
                }
                sb.AppendFormat("AppVersion:{0}({1}) ", appVersion, packAppVersion);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Holds account and server fields and has no formatting or comparison code of its own.
        /// </summary>
        public class UserInfo
        {
            public string serverAddr { get; set; }

            public long userId { get; set; }

            public string userName { get; set; }

            public string password { get; set; }

            public long roleId { get; set; }

            public int level { get; set; }

            public int serverId { get; set; }

            public int channelId { get; set; }
        }

        public class Package
        {
            public int logLevel { get; set; }

            public long userId { get; set; }

            public string userName { get; set; }

            public string password { get; set; }

            public long roleId { get; set; }

            public int level { get; set; }

            public int serverId { get; set; }

            public int channelId { get; set; }

            public long runTime { get; set; }

            public string phoneType { get; set; }

            public string deviceUniqueId { get; set; }

            public string stackInfo { get; set; }

            public string gameInfo { get; set; }


            /// <summary>
            /// Compares every property except runTime and gameInfo, so two reports that differ only
            /// in those are equal. Strings compare by value, and null differs from empty.
            /// </summary>
            public override bool Equals(object obj)
            {
                var target = obj as NetLog.Package;
                if (target == null)
                {
                    return false;
                }
                if (this.channelId != target.channelId)
                {
                    return false;
                }
                if (this.level != target.level)
                {
                    return false;
                }
                if (this.logLevel != target.logLevel)
                {
                    return false;
                }
                if (this.password != target.password)
                {
                    return false;
                }
                if (this.phoneType != target.phoneType)
                {
                    return false;
                }
                if (this.roleId != target.roleId)
                {
                    return false;
                }
                if (this.deviceUniqueId != target.deviceUniqueId)
                {
                    return false;
                }
                if (this.serverId != target.serverId)
                {
                    return false;
                }
                if (this.stackInfo != target.stackInfo)
                {
                    return false;
                }
                if (this.userId != target.userId)
                {
                    return false;
                }
                if (this.userName != target.userName)
                {
                    return false;
                }
                return true;
            }

            public override int GetHashCode()
            {
                // Hashes stackInfo alone, which equal packages always share, so the hash agrees
                // with Equals. Null and empty stack info both hash to 0.
                if (string.IsNullOrEmpty(this.stackInfo))
                {
                    return 0;
                }
                return this.stackInfo.GetHashCode();
            }

            public IDictionary<string, string> ToDictionary()
            {
                var dic = new Dictionary<string, string>();
                // Property order follows reflection, which is not guaranteed to match declaration
                // order. The password is included unmasked here, and null values become empty
                // strings through Convert.ToString.
                var props = this.GetType().GetProperties();
                if (props != null)
                {
                    for (int i = 0; i < props.Length; ++i)
                    {
                        var item = props[i];
                        dic.Add(item.Name, Convert.ToString(item.GetValue(this, null)));
                    }
                }
                return dic;
            }

            public string ToJson()
            {
                var sb = new StringBuilder("{");
                var props = this.GetType().GetProperties();
                for (int i = 0; i < props.Length; ++i)
                {
                    // The password is replaced with *** before formatting.
                    var value = props[i].Name == "password" ? "***" : props[i].GetValue(this, null);
                    sb.Append(i > 0 ? ",\n    " : "\n    ");
                    sb.AppendFormat("\"{0}\": ", props[i].Name);
                    // Nulls and strings are written as quoted, escaped strings, so a null becomes
                    // "". Other values, all integers here, use the invariant culture so the output
                    // does not depend on the device locale.
                    if (value == null || value is string)
                    {
                        sb.Append('"').Append(JsonEscape(Convert.ToString(value))).Append('"');
                    }
                    else
                    {
                        sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                    }
                }
                sb.Append("\n}");
                return sb.ToString();
            }

            private static string JsonEscape(string s)
            {
                var sb = new StringBuilder();
                foreach (var c in s)
                {
                    if (c == '"' || c == '\\')
                    {
                        sb.Append('\\').Append(c);
                    }
                    else if (c < ' ')
                    {
                        sb.AppendFormat("\\u{0:x4}", (int)c);
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                return sb.ToString();
            }

            public override string ToString()
            {
                var sb = new StringBuilder();
                var props = this.GetType().GetProperties();
                if (props != null)
                {
                    for (int i = 0; i < props.Length; ++i)
                    {
                        var item = props[i];
                        if (i > 0)
                        {
                            sb.Append("&");
                        }
                        // Values are written as they are, without URL encoding, and null values
                        // print as empty.
                        sb.AppendFormat("{0}={1}", item.Name, item.Name == "password" ? (object)"***" : item.GetValue(this, null));
                    }
                }
                return sb.ToString();
            }
        }
    }
}
