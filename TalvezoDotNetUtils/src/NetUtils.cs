/*
 * Helpers for network paths, URLs, the host name and email domains; IsNetworkFolder logs what it
 * finds through LogHelper.
 */
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Talvezo.DotNet.Utils
{
    public static class NetUtils
    {
        public static bool IsNetworkFolder(System.IO.DriveInfo[] drvs, string path)
        {
            var watchDrive = Path.GetPathRoot(path);
            var res = false;
            // The path's root, e.g. "C:\" for "C:\data\in", is matched case-insensitively against
            // each drive's Name; a root missing from drvs gives false and an error log.
            var existingDrive = drvs.FirstOrDefault(b => watchDrive.CmpNoCase(b.Name));

            if (existingDrive != null)
            {
                res = existingDrive.DriveType == DriveType.Network;
                LogHelper.Info($"Network drive type {existingDrive.DriveType} for {path}");
            }
            else
            {
                LogHelper.Error("Can't detect drive type " + path);
            }
            return res;
        }

        public static bool IsPathInNetworkFormat(string path)
        {
            // Only checks for the leading double backslash of a UNC path, so a mapped drive letter
            // returns false.
            return path.StartsWith(@"\\");
        }


        public static string HostName => System.Net.Dns.GetHostName();


        public static string CombineUrl(string u1, string u2)
        {
            var p = new Uri(new Uri(u1), u2);
            return p.ToString();
        }
        public static string GetHostFromUrl(string u1)
        {
            var p = new Uri(u1);
            return p.Host;
        }

        public static string BuildUrl(string server, string directory)
        {
            Uri uri = new(baseUri: new Uri(server), relativeUri: directory);
            // Uses the same resolution as CombineUrl, but returns AbsoluteUri, which keeps
            // characters percent-escaped.
            return uri.AbsoluteUri;
        }

        /// <summary>
        /// https://stackoverflow.com/a/7225477
        /// </summary>
        public static string GetDomainFromEmail(string email)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(email))
                {
                    return null;
                }

                var posOfAt = email.IndexOf('@');

                if (posOfAt <= 0)
                {
                    // '@'' not found or is the first character
                    return null;
                }

                if (posOfAt != email.LastIndexOf('@'))
                {
                    // more than one '@'
                    return null;
                }

                if (posOfAt == (email.Length - 1))
                {
                    // '@' is last character
                    return null;
                }
                return email.Substring(posOfAt + 1);
            }
            catch
            {
            }
            return null;
        }
    }
}
