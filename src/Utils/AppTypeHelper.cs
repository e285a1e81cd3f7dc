/*
 * Converts between AppType values and their package-name strings; the reverse lookup is a linear
 * search over the forward mapping.
 */
using System;

namespace Utils {
    public static class AppTypeHelper {
        /// <summary>
        /// The comparison is exact and case-sensitive, and a name that matches no AppType throws a
        /// plain Exception. An AppType with no case in GetPackageNameFromApp throws
        /// ArgumentOutOfRangeException when the loop reaches it.
        /// </summary>
        public static AppType GetAppFromPackageName(string packageName) {
            var values = Enum.GetValues(typeof(AppType));
            foreach (AppType appType in values) {
                if (GetPackageNameFromApp(appType).Equals(packageName)) {
                    return appType;
                }
            }

            throw new Exception();
        }

        public static string GetPackageNameFromApp(AppType appType) {
            switch (appType) {
                case AppType.CLASSIJEU: {
                    return "fr.renneto.classijeu";
                }
                case AppType.TALRELIA: {
                    return "fr.renneto.talrelia";
                }
                default: {
                    throw new ArgumentOutOfRangeException(nameof(appType), appType, null);
                }
            }
        }
    }
}
