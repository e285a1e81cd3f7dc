using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Tools;
using Utils;

namespace Download {
    public static class DownloadService {
        private const int BufferSize = 8192;

        /// <summary>
        /// Télécharger le fichier au lien <code>url</code> de taille <code>FileSize</code> octets au chemin d'accès <code>outputFilePath</code>
        /// </summary>
        /// <returns>
        /// Une paire qui permet de savoir si le téléchargement s'est terminé avec succès et si ce n'est pas le cas de donner une indication sur la raison
        /// </returns>
        public static async Task<Pair<string, bool>> DownloadFileAsync(
            string url, string outputFilePath, long fileSize, IProgress<double> progress, CancellationToken token
        ) {
            // The target folder must already exist; it is never created here.
            var rootFolderPath = Directory.GetParent(outputFilePath).FullName;
            if (!FileTool.DoesFolderExist(rootFolderPath)) {
                return new Pair<string, bool>($"Le dossier \"{rootFolderPath} est introuvable.", false);
            }

            // Data goes to a temporary file first so an existing output file is only replaced
            // after a complete download.
            var tmpOutputFilePath = FileTool.GetCustomTmpFile();

            Pair<string, bool> result;
            if (IsFtpFile(url)) {
                result = await DownloadFtpFile(url, tmpOutputFilePath, fileSize, progress, token);
            } else {
                result = await DownloadHttpFile(url, tmpOutputFilePath, progress, token);
            }

            // Pair convention: (null,false) is success, (null,true) is cancellation,
            // (message,false) is failure. Only success moves the file into place.
            if (result.first == null && result.second == false) {
                // The old file is deleted first because File.Move fails when the destination
                // exists.
                if (FileTool.DoesFileExist(outputFilePath)) {
                    FileTool.TryDeleteFile(outputFilePath);
                }

                File.Move(tmpOutputFilePath, outputFilePath);
            }

            return result;
        }

        private static bool IsFtpFile(string url) {
            // Comparison is case-sensitive, and a url shorter than six characters throws.
            return url.Substring(0, 6).Equals("ftp://");
        }

        /// <summary>
        /// Télécharge un fichier depuis une URL HTTP
        /// </summary>
        /// <param name="url">URL du fichier à télécharger</param>
        /// <param name="tmpOutputFilePath">Chemin où sauvegarder le fichier temporaire</param>
        /// <param name="progress">Objet pour suivre la progression du téléchargement</param>
        /// <param name="token">Token pour annuler le téléchargement</param>
        /// <returns>
        /// Une paire qui permet de savoir si le téléchargement s'est terminé avec succès et si ce n'est pas le cas de donner une indication sur la raison
        /// </returns>
        private static async Task<Pair<string, bool>> DownloadHttpFile(string url, string tmpOutputFilePath, IProgress<double> progress, CancellationToken token) {
            Stream stream = null;
            HttpWebResponse response = null;
            try {
                var request = (HttpWebRequest) WebRequest.Create(url);
                // Applies to obtaining the response; the body is read without this timeout.
                request.Timeout = 10000; // Timeout en ms
                response = (HttpWebResponse) request.GetResponse();
                stream = response.GetResponseStream();
                // The HTTP size comes from ContentLength, which is -1 when the server does not
                // send it; the fileSize argument is only used for FTP.
                return await DownloadFileFromStream(stream, tmpOutputFilePath, response.ContentLength, progress, token);
            } catch (OperationCanceledException) {
                return new Pair<string, bool>(null, true);
            } catch (Exception e) {
                return new Pair<string, bool>(e.Message, false);
            } finally {
                stream?.Close();
                response?.Close();
            }
        }

        /// <summary>
        /// Télécharge un fichier depuis une URL FTP
        /// </summary>
        /// <param name="url">URL du fichier à télécharger</param>
        /// <param name="tmpOutputFilePath">Chemin où sauvegarder le fichier temporaire</param>
        /// <param name="progress">Objet pour suivre la progression du téléchargement</param>
        /// <param name="token">Token pour annuler le téléchargement</param>
        /// <returns>
        /// Une paire qui permet de savoir si le téléchargement s'est terminé avec succès et si ce n'est pas le cas de donner une indication sur la raison
        /// </returns>
        private static async Task<Pair<string, bool>> DownloadFtpFile(string url, string tmpOutputFilePath, long fileSize, IProgress<double> progress, CancellationToken token) {
            FtpWebResponse response = null;
            Stream responseStream = null;
            try {
                var request = (FtpWebRequest) WebRequest.Create(url);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                response = (FtpWebResponse) request.GetResponse();
                responseStream = response.GetResponseStream();
                return await DownloadFileFromStream(responseStream, tmpOutputFilePath, fileSize, progress, token);
            } catch (OperationCanceledException) {
                return new Pair<string, bool>(null, true);
            } catch (Exception e) {
                return new Pair<string, bool>(e.Message, false);
            } finally {
                response?.Close();
                responseStream?.Close();
            }
        }

        private static async Task<Pair<string, bool>> DownloadFileFromStream(Stream inputStream, string tmpOutputFilePath, long fileSize, IProgress<double> progress, CancellationToken token) {
            if (inputStream == null) {
                return new Pair<string, bool>("Le stream de réponse est vide.", false);
            }

            // FileMode.Create truncates any leftover temporary file from an earlier attempt.
            await using Stream fileStream = new FileStream(tmpOutputFilePath, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize);
            long totalRead = 0;
            var buffer = new byte[BufferSize];
            var isMoreDataToRead = true;
            do {
                // Cancellation is checked before each read, so a cancelled download stops after at
                // most one more buffer.
                token.ThrowIfCancellationRequested();
                var read = await inputStream.ReadAsync(buffer, 0, buffer.Length, token);
                if (read == 0) {
                    isMoreDataToRead = false;
                } else {
                    await fileStream.WriteAsync(buffer, 0, read, token);
                    totalRead += read;
                    // Progress is a fraction from 0 to 1, e.g. 4096 of 8192 bytes reports 0.5; a
                    // zero size skips reporting to avoid dividing by zero.
                    if (fileSize != 0) {
                        var progressPercentage = (double) totalRead / fileSize;
                        progress?.Report(progressPercentage);
                    }
                }
            } while (isMoreDataToRead);

            return new Pair<string, bool>(null, false);
        }
    }
}
