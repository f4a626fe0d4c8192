// Part of the stand-in for the Unity engine: UnityWebRequest over HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient client = new HttpClient();
        private Task task;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public bool isDone
        {
            get { return task != null && task.IsCompleted; }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandler() };
        }

        /// <summary>
        /// Calling this a second time starts another download in this stub. Unity throws
        /// InvalidOperationException once a request has already been sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            result = Result.InProgress;
            task = Task.Run(Send);
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task Send()
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(Rebase(url)))
                {
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        result = Result.Success;
                    }
                    else
                    {
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        result = Result.ProtocolError;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
        }

        // Stand-in setting: when the environment variable EMU_WEB_BASE names a base such as
        // http://127.0.0.1:8080, it replaces every request's scheme, host and port (there is no network here).
        private static string Rebase(string uri)
        {
            string webBase = Environment.GetEnvironmentVariable("EMU_WEB_BASE");
            return string.IsNullOrEmpty(webBase) ? uri : webBase.TrimEnd('/') + new Uri(uri).PathAndQuery;
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; private set; }

        public override bool isDone
        {
            get { return webRequest.isDone; }
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? null : System.Text.Encoding.UTF8.GetString(data); }
        }
    }
}
