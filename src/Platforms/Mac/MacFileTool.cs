/*
 * Stores the JWT on macOS. When running on macOS, reads and writes go through the defaults command
 * on the preferences plist, with a text file in the temp folder as the fallback. Run wraps each
 * command and turns exceptions into exit code -1. The base API URL can be overridden from the
 * environment.
 */
using System;
using System.Diagnostics;
using System.IO;
using Tools;
using UnityEngine;
using Utils;
using Environment = System.Environment;
using Logger = Utils.Logger;

namespace Platforms.Mac
{
    /// <summary>
    /// Stockage dans les préférences (com.RenneTo.plist) via `defaults`.
    /// Repli dans un fichier temporaire uniquement si la CLI `defaults` échoue (sandbox / environnement dégradé).
    /// </summary>
    public class MacFileTool : FileTool
    {
        /// <summary>
        /// This is the key inside the plist under which the token is stored.
        /// </summary>
        private const string JwtPlistKeyName = "DupliTop8JWT";

        private const string FallbackJwtFileName = "classijeu.mac.jwt.fallback.txt";

        private static string PlistD8File =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Library", "Preferences", "com.RenneTo.plist");

        public override string GetStoredJwt()
        {
            var d8 = PlistD8File;
            // The plist is read only if the file exists; otherwise the fallback file is consulted
            // directly.
            if (ShouldUseMacDefaults && DoesFileExist(d8))
            {
                var r = Run("/usr/bin/defaults", "read \"" + d8 + "\" " + JwtPlistKeyName);
                // Exit code 0 with blank output also falls through to the fallback file, without a
                // warning.
                if (r.Item1 == 0)
                {
                    var s = (r.Item2 ?? "").Trim();
                    if (!string.IsNullOrEmpty(s))
                    {
                        return s;
                    }
                }
                else
                {
                    Logger.LogWarning("defaults read failed (fallback): " + r.Item3);
                }
            }

            return ReadFallbackJwt();
        }

        public override void UpdateJwt(string jwt)
        {
            var wroteD8 = false;
            if (ShouldUseMacDefaults)
            {
                var d8 = PlistD8File;
                // Backslashes are doubled before quotes are escaped, so the added escapes are not
                // doubled again: a"b\ becomes a\"b\\. A null token is written as an empty string.
                var safeJwt = (jwt ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
                var args = "write \"" + d8 + "\" " + JwtPlistKeyName + " -string \"" + safeJwt + "\"";
                var w = Run("/usr/bin/defaults", args);
                if (w.Item1 == 0)
                {
                    wroteD8 = true;
                }
                else
                {
                    Logger.LogWarning("defaults write failed (fallback): " + w.Item3);
                }
            }

            // The fallback file is written only when defaults was skipped or failed, so a
            // successful write leaves any older fallback file untouched.
            if (!wroteD8)
            {
                WriteFallbackJwt(jwt);
            }
        }

        /// <summary>
        /// GAME_API_BASE_URL, when set, points every web API call and the reachability probe at
        /// another server (e.g. the local stand-in); otherwise the default URL applies.
        /// </summary>
        public override string GetStoredBaseUrl()
        {
            var url = Environment.GetEnvironmentVariable("GAME_API_BASE_URL");
            // An empty variable counts as unset.
            return string.IsNullOrEmpty(url) ? base.GetStoredBaseUrl() : url;
        }

        private static bool ShouldUseMacDefaults =>
            Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer;

        private static string FallbackJwtFilePath => Path.Combine(Path.GetTempPath(), FallbackJwtFileName);

        private static (int ExitCode, string Stdout, string Stderr) Run(string file, string args)
        {
            try
            {
                // The quotes that callers add around the path and the value keep each of them
                // together as a single argument.
                using var p = Process.Start(new ProcessStartInfo
                    {
                        FileName = file,
                        Arguments = args,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    });
                var stdout = p.StandardOutput.ReadToEnd();
                var stderr = p.StandardError.ReadToEnd();
                p.WaitForExit();
                // Exit code, stdout and stderr are returned together, and callers test the exit
                // code through Item1.
                return (p.ExitCode, stdout, stderr);
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Run {file} {args} failed: {e}");
                // An exception is reported as exit code -1 with its message in the stderr slot,
                // which callers log.
                return (-1, null, e.Message);
            }
        }

        private static string ReadFallbackJwt()
        {
            try
            {
                if (!DoesFileExist(FallbackJwtFilePath))
                {
                    return null;
                }

                var t = File.ReadAllText(FallbackJwtFilePath).Trim();
                // Blank or whitespace-only content reads as null, and read errors are logged and
                // also give null.
                return string.IsNullOrEmpty(t) ? null : t;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Read fallback JWT failed: " + e.Message);
                return null;
            }
        }

        private static void WriteFallbackJwt(string jwt)
        {
            try
            {
                // The directory is created before writing in case the temp folder is missing.
                var folder = Path.GetDirectoryName(FallbackJwtFilePath);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                File.WriteAllText(FallbackJwtFilePath, jwt ?? "");
            }
            catch (Exception e)
            {
                Logger.LogWarning("Write fallback JWT failed: " + e.Message);
            }
        }
    }
}
