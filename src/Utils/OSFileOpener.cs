/*
 * Opens a folder in the system file browser and returns null on success or a French error message.
 * It rejects blank or missing paths, then runs the "open" command on the quoted path. If starting
 * that process throws, it tries a file URL through Unity and, if that also throws, returns both
 * exception messages.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace Utils
{
    public static class OSFileOpener
    {
        public static string OpenFolder(string folderPath, string filePath)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
                return "Chemin invalide.";

            if (!Directory.Exists(folderPath))
                return "Le dossier n'existe pas.";

            try
            {
                Process.Start("open", $"\"{folderPath}\"");
                return null; // success
            }
            catch (System.Exception e)
            {
                // Fallback (rarely needed for folders, but keeps it robust)
                try
                {

                    Application.OpenURL("file:///" + folderPath.Replace("\\", "/"));
                    return null;
                }
                catch (System.Exception e2)
                {
                    return "Impossible d'ouvrir le dossier : " + e.Message + " | Fallback: " + e2.Message;
                }
            }
        }

    }
}
