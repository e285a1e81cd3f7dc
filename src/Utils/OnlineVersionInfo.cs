/*
 * Describes a release published online: version string, build number, download URL, file size and
 * an optional dash-separated date with an optional same-day suffix. The date string is parsed once
 * in the constructor. IsNewVersion and IsMoreRecent compare build numbers, and IsOlder compares
 * dotted version strings. GetOutputFileName builds the local file name for a download.
 */
using System;
using System.Linq;
using Tools;

namespace Utils
{
    public class OnlineVersionInfo
    {
        public OnlineVersionInfo(string version, int buildNumber, string dateStr, string downloadUrl, long fileSize)
        {
            Version = version;
            BuildNumber = buildNumber;
            DownloadUrl = downloadUrl;
            FileSize = fileSize;
            
            if (dateStr != null)
            {
                ParseDateAndDayVersion(dateStr);
            }
        }

        public string Version { get; }
        public int BuildNumber { get; }
        public string DayVersion { get; set; }
        public DateTime? Date { get; set; }
        public string DownloadUrl { get; }
        public long FileSize { get; }
        public string FullVersion => Version + " (build " + BuildNumber + ")";
        
        private void ParseDateAndDayVersion(string dateStr)
        {
            // Expects "yyyy-MM-dd" optionally followed by "-suffix". With fewer than three pieces,
            // Date and DayVersion stay null. With more than four, the extra pieces are ignored.
            string[] pieces = dateStr.Split(new[] { '-' });
            if (pieces.Length >= 3)
            {
                if (pieces.Length == 4)
                {
                    // The fourth piece, when present, becomes DayVersion and is kept as text.
                    DayVersion = pieces[3];
                }

                string onlyDate = pieces[0] + "-" + pieces[1] + "-" + pieces[2];
                Date = DateTools.ConvertToDateTime(onlyDate , "yyyy-MM-dd");
            }
        }

        public bool IsNewVersion(int localBuildNumber)
        {
            return IsMoreRecent(localBuildNumber, BuildNumber);
        }

        public static bool IsMoreRecent(int buildNumber1, int buildNumber2)
        {
            // True only when the second build is strictly greater, so equal builds are not more
            // recent.
            return buildNumber2 > buildNumber1;
        }

        /// <summary>
        /// True when version2 is lower than version1 at the first differing component, after
        /// dropping anything from the first '-'. For example, "1.4.0" against "1.3.9" gives 3 &lt;
        /// 4, so true. Equal versions, or versions with different component counts, give false. A
        /// non-numeric component makes int.Parse throw.
        /// </summary>
        public static bool IsOlder(string version1, string version2)
        {
            string versionPart1 = version1.Split(new[] { '-' })[0];
            string versionPart2 = version2.Split(new[] { '-' })[0];
            string[] digits1 = versionPart1.Split(new[] { '.' });
            string[] digits2 = versionPart2.Split(new[] { '.' });
            if (digits1.Length == digits2.Length)
            {
                for (int i = 0; i < digits2.Length; i++)
                {
                    if (int.Parse(digits2[i]) < int.Parse(digits1[i]))
                    {
                        return true;
                    }
                    
                    if (int.Parse(digits2[i]) > int.Parse(digits1[i]))
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        public string GetOutputFileName(DownloadFileWithProgressTask.DownloadFileType fileType, string appName)
        {
            switch (fileType)
            {
                case DownloadFileWithProgressTask.DownloadFileType.CLASSIJEU:
                    // Dots in the version become underscores, so "1.2.3" yields "v1_2_3" followed
                    // by the extension.
                    return "Installeur " + appName + " v" + Version.Replace(".", "_") + GetExeFileExtension(DownloadUrl);
                default:
                    return FileTool.LicensedPlayersFileName;
            }
        }

        private static string GetExeFileExtension(string url)
        {
            if (PlatformTool.IsWindows)
            {
                // On Windows, slashes are removed and the text after the last dot is used, so a
                // URL ending "setup.msi" gives ".msi". With no dot it falls back to ".exe". Other
                // platforms always get ".pkg".
                string[] pieces = url.Replace("/", "").Split(new[] { '.' });
                if (pieces.Length > 1)
                {
                    return "." + pieces.Last();
                }

                return ".exe";
            }

            return ".pkg";
        }
    }
}
