using System;
using System.Configuration;
using System.Net;

namespace NetCommonLib
{
    public static class HostNameInfo
    {
        private static readonly string[] sSynonyms = { "localhost", "127.0.0.1", "." };

        private static bool IsLocalHost(string aHost)
        {
            return Array.IndexOf(sSynonyms, aHost.ToLower()) >= 0 || String.Equals(aHost, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replaces a name of this machine (localhost, 127.0.0.1, ".", its host name) with aReplacement.
        /// aIsHostName: the text is a host name as a whole; otherwise it is a URI whose host is replaced.
        /// </summary>
        public static string ReplaceLocalHostSynonymsWith(string aText, string aReplacement, bool aIsHostName)
        {
            if (String.IsNullOrEmpty(aText))
                return aText;
            if (aIsHostName)
                return IsLocalHost(aText) ? aReplacement : aText;

            Uri uri;
            if (!Uri.TryCreate(aText, UriKind.Absolute, out uri) || !IsLocalHost(uri.Host))
                return aText;
            UriBuilder builder = new UriBuilder(uri);
            builder.Host = aReplacement;
            return builder.Uri.ToString();
        }

        public static long GetAppSettingOrDefaultLong(string aKey, long aDefault)
        {
            long value;
            return Int64.TryParse(ConfigurationManager.AppSettings[aKey], out value) ? value : aDefault;
        }

        /// <summary>The name this host gives itself in packets: its host name in lower case.</summary>
        public static string GetLocalNameGiven()
        {
            return Dns.GetHostName().ToLower();
        }
    }
}
