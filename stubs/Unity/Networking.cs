// Stand-in for UnityEngine.Networking.UnityWebRequest: GET on HttpClient (or a local file), run in the background from SendWebRequest.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        private static readonly HttpClient Client = new HttpClient();
        private volatile bool done;
        private volatile Result outcome = Result.InProgress;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone => done;
        public Result result => outcome;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        /// <summary>Starts the request on a worker thread. The request's isDone turns true there when it ends;
        /// the returned operation completes on the main thread (at once when no player runs).</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    await Fetch();
                }
                catch (Exception)
                {
                    outcome = Result.ConnectionError;
                }
                done = true;
                if (Player.MainThread != null) Player.Post(operation.Complete);
                else operation.Complete();
            });
            return operation;
        }

        private async Task Fetch()
        {
            var uri = new Uri(url, UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri || uri.IsFile)
            {
                string path = uri.IsAbsoluteUri ? uri.LocalPath : url;
                if (!File.Exists(path))
                {
                    outcome = Result.ConnectionError;
                    return;
                }
                downloadHandler.data = await File.ReadAllBytesAsync(path);
                outcome = Result.Success;
                return;
            }

            using HttpResponseMessage response = await Client.GetAsync(uri);
            downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
            if (response.IsSuccessStatusCode)
            {
                outcome = Result.Success;
            }
            else
            {
                outcome = Result.ProtocolError;
            }
        }

        /// <summary>
        /// The body is empty here, unlike Unity's Dispose, which aborts an unfinished request and
        /// frees its native resources.
        /// </summary>
        public void Dispose() { }
    }
}
