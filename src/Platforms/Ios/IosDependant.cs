/*
 * Supplies the iOS platform values: a fixed build number and OS names, the app folder from the iOS
 * file tool, a device type derived from the model string, and a null unique id. The desktop-only
 * values assert when read.
 */
using Tools;
using UnityEngine;

namespace Platforms.Ios
{
    public class IosDependant : PlatformDependant
    {
        public override int BuildNumber => 35;

        public override string BaseAppParentFolder => IosFileTool.BaseAppFilesDir;

        public override string OsType => "ios";

        public override string OsTypeStr => "iOS";

        public override string UniqueId => null;

        public override string DownloadFileStorageFolderPath
        {
            get
            {
                // If the assertion returns, callers get null.
                AssertTool.ShouldNotBeCalled();
                return null;
            }
        }

        /// <summary>
        /// The model is lower-cased and the iPhone test runs first. For example, "iPhone14,2" gives
        /// "smartphone", and a model matching neither test gives "inconnu".
        /// </summary>
        public override string DeviceType =>
            SystemInfo.deviceModel.ToLower().Contains("iphone") ? "smartphone" :
            SystemInfo.deviceModel.ToLower().Contains("ipad") ? "tablette" :
            "inconnu";

        public override string DeviceModel => SystemInfo.deviceModel;

        public override int CpuHash
        {
            get
            {
                // If the assertion returns, callers get 0, as with the two properties below.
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
    }
}
