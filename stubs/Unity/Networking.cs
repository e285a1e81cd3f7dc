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
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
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
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => done;
        public Result result => outcome;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        /// <summary>Starts the request on a worker thread. The request's isDone turns true there when it ends;
        /// the returned operation completes on the main thread (at once when no player runs).</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                try
                {
                    await Fetch();
                }
                catch (Exception e)
                {
                    error = e.Message;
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
                    responseCode = 404;
                    error = "Cannot connect to destination host";
                    outcome = Result.ConnectionError;
                    return;
                }
                downloadHandler.data = await File.ReadAllBytesAsync(path);
                responseCode = 200;
                outcome = Result.Success;
                return;
            }

            using HttpResponseMessage response = await Client.GetAsync(uri);
            responseCode = (long)response.StatusCode;
            downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
            if (response.IsSuccessStatusCode)
            {
                outcome = Result.Success;
            }
            else
            {
                error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                outcome = Result.ProtocolError;
            }
        }

        public void Dispose() { }
    }
}
