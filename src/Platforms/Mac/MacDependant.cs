/*
 * Supplies the macOS platform values. Folders are built under the user profile. The unique id is
 * read once from the hardware serial number reported by ioreg and then cached, with Unity's device
 * identifier or the machine name as fallbacks. Window focus and the Dock bounce go through the
 * Objective-C runtime to NSApplication; each is guarded by a runtime check and logs exceptions
 * instead of throwing them. The hash and GUID properties assert when read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Platforms;
using Tools;
using UnityEngine;
using Utils;
using Environment = System.Environment;
using Logger = Utils.Logger;

namespace Platforms.Mac
{
    public class MacDependant : PlatformDependant
    {
        private const int HardcodedBuildNumber = 6;

        public override int BuildNumber => HardcodedBuildNumber;

        /// <summary>
        /// App data goes in Documents under the user profile, and downloads go in Downloads.
        /// </summary>
        public override string BaseAppParentFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents");

        public override string DownloadFileStorageFolderPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

        public override bool IsSomeInstanceOpenYet => IsSomeDesktopInstanceOpenYet;

        /// <summary>Met l'app en avant-plan.</summary>
        public override void BringWindowToFront()
        {
            // The guard skips the native calls when not running on macOS, where the Objective-C
            // library is absent.
            if (!IsMacRuntime)
            {
                return;
            }

            try
            {
                MacWindowFocusTool.BringToFront();
            }
            catch (Exception e)
            {
                // Native failures are only logged, so bringing the window to the front is best
                // effort.
                Logger.Log("BringWindowToFront (macOS) error: " + e);
            }
        }

        /// <summary>Fait rebondir l'icône du Dock.</summary>
        public override void MakeWindowBlink()
        {
            if (!IsMacRuntime)
            {
                return;
            }

            try
            {
                MacWindowFocusTool.RequestUserAttention();
            }
            catch (Exception e)
            {
                Logger.Log("MakeWindowBlink (macOS) error: " + e);
            }
        }

        public override int CpuHash
        {
            get
            {
                // If the assertion returns, callers get 0.
                AssertTool.ShouldNotBeCalled();
                return 0;
            }
        }

        public override int VolumeHash
        {
            get
            {
                AssertTool.ShouldNotBeCalled();
                return 0;
            }
        }

        public override string MachineGuid
        {
            get
            {
                AssertTool.ShouldNotBeCalled();
                return null;
            }
        }

        public override string OsType => "macos";

        public override string OsTypeStr => "macOS";

        public override string DeviceType => "desktop";

        public override string DeviceModel => "PC Mac";

        /// <summary>
        /// The first read computes and stores the id, and later reads reuse it. Because ?? tests
        /// only for null, an empty fallback result is cached as well.
        /// </summary>
        public override string UniqueId => MacStoredId ?? (MacStoredId = ComputeMacId);

        private string MacStoredId { get; set; }

        private static string ComputeMacId
        {
            get
            {
                // ioreg is not run when not on macOS.
                if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.OSXPlayer)
                {
                    return FallbackUniqueId;
                }

                try
                {
                    using (var process = new Process())
                    {
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.RedirectStandardError = true;
                        process.StartInfo.FileName = "/usr/sbin/ioreg";
                        process.StartInfo.Arguments = "-l";
                        // Both streams are read to the end before WaitForExit, and the output is
                        // used only if stderr is empty.
                        process.Start();
                        var output = process.StandardOutput.ReadToEnd();
                        var err = process.StandardError.ReadToEnd();
                        process.WaitForExit();
                        if (!string.IsNullOrEmpty(output) && string.IsNullOrEmpty(err))
                        {
                            using (var reader = new StringReader(output))
                            {
                                string line;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    if (line.Contains("IOPlatformSerialNumber"))
                                    {
                                        // Splitting on quotes puts the value in the fourth part.
                                        // For example, the line "IOPlatformSerialNumber" = "X1"
                                        // splits into the prefix, the key, " = ", "X1" and the
                                        // tail, so parts[3] is X1. An empty value makes the scan
                                        // continue.
                                        var parts = line.Split('"');
                                        if (parts.Length > 3 && !string.IsNullOrEmpty(parts[3]))
                                        {
                                            return parts[3];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // ignore
                }

                // This is reached when ioreg throws, writes to stderr, or prints no usable serial
                // line.
                return FallbackUniqueId;
            }
        }

        private static string FallbackUniqueId
        {
            get
            {
                // Unity's identifier is tried first; the machine name is used only when that
                // identifier is null or empty.
                var id = SystemInfo.deviceUniqueIdentifier;
                if (!string.IsNullOrEmpty(id))
                {
                    return id;
                }

                // Ultime secours : nom machine (non unique mais évite null)
                return Environment.MachineName ?? "";
            }
        }

        private static bool IsMacRuntime =>
            Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer;

        /// <summary>
        /// API Cocoa (NSApplication) pour focus fenêtre, sans dépendance tierce.
        /// </summary>
        private static class MacWindowFocusTool
        {
            /// <summary>NSInformationalRequest — rebond court.</summary>
            private const int NsInformationalRequest = 10;

            /// <summary>
            /// The objc_msgSend entry point is declared three times with different signatures, so
            /// each call marshals the argument and return types its selector expects.
            /// </summary>
            [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_getClass")]
            private static extern IntPtr objc_getClass(string name);

            [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "sel_registerName")]
            private static extern IntPtr sel_registerName(string selectorName);

            [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
            private static extern IntPtr IntPtr_objc_msgSend(IntPtr receiver, IntPtr selector);

            [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
            private static extern void Void_objc_msgSend_bool(IntPtr receiver, IntPtr selector, bool arg1);

            [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
            private static extern int Int_objc_msgSend_int(IntPtr receiver, IntPtr selector, int arg1);

            public static void BringToFront()
            {
                var sharedApplication = GetSharedApplication();
                if (sharedApplication == IntPtr.Zero)
                {
                    return;
                }

                var sel = sel_registerName("activateIgnoringOtherApps:");
                // Passing true activates the app even while another application is active.
                Void_objc_msgSend_bool(sharedApplication, sel, true);
            }

            public static void RequestUserAttention()
            {
                var sharedApplication = GetSharedApplication();
                if (sharedApplication == IntPtr.Zero)
                {
                    return;
                }

                var sel = sel_registerName("requestUserAttention:");
                // The returned request id is discarded, so the attention request is not cancelled
                // from here.
                Int_objc_msgSend_int(sharedApplication, sel, NsInformationalRequest);
            }

            private static IntPtr GetSharedApplication()
            {
                // A zero class pointer makes both public methods return without sending any
                // message.
                var classPtr = objc_getClass("NSApplication");
                if (classPtr == IntPtr.Zero)
                {
                    return IntPtr.Zero;
                }

                var sel = sel_registerName("sharedApplication");
                // Sending sharedApplication to the class object yields the application instance
                // that the selectors above are sent to.
                return IntPtr_objc_msgSend(classPtr, sel);
            }
        }
    }
}
