using System;
using System.IO;

namespace Utils
{
    public static class EmailComposer
    {
        /// <summary>
        /// Every path returns a French user-facing message. A missing folder or missing log file is
        /// reported before the platform message.
        /// </summary>
        public static string ComposeEmail(string to, string subject, string logFilePath)
        {
            // Check if the directory exists
            if (!Directory.Exists(Path.GetDirectoryName(logFilePath)))
            {
                return "Le dossier n'existe pas.";
            }

            // Check if the file exists
            if (!File.Exists(logFilePath))
            {
                return "Le fichier log n'existe pas.";
            }

            try
            {
                // Native email attachment support is not implemented on this platform.
                return "La composition d'email avec pièce jointe n'est pas supportée sur cette plateforme.";
            }
            catch (Exception ex)
            {
                // Handle exception if composing email fails
                return "Impossible de rédiger un email. Erreur : " + ex.Message;
            }
        }
    }
}
