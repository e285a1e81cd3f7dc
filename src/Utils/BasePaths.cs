/*
 * Builds the app folder as a "ClassiJeu" subfolder of the platform's base parent folder, and the
 * log folder as "Log" inside it; both paths are recomputed on every read.
 */
namespace Utils {
    using System.IO;

    using Platforms;

    public static class BasePaths {
        public static string AppDirectoryPath => Path.Combine(PlatformDependant.Get().BaseAppParentFolder, "ClassiJeu");
        private const string ServerLogFolderName = "Log";
        private const string ServerCheckerLogFolderName = "Log-ServerChecker";

        public static string LogDirectoryPath => Path.Combine(BasePaths.AppDirectoryPath, ServerLogFolderName);
    }
}
