// Stand-in for the Unity engine's UnityWebRequest (UnityEngine.Networking): real HTTP through HttpClient.
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation
    {
        internal Task task;
        public TaskAwaiter GetAwaiter() => task.GetAwaiter();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// Requests time out after 30 seconds here, whereas UnityWebRequest's timeout defaults to
        /// 0, meaning none.
        /// </summary>
        private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string _url;

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new();

        private UnityWebRequest(string url) => _url = url;

        public static UnityWebRequest Get(string uri) => new(uri);

        public UnityWebRequestAsyncOperation SendWebRequest() => new() { task = Send() };

        private async Task Send()
        {
            try
            {
                using var response = await Client.GetAsync(_url);
                responseCode = (long)response.StatusCode;
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode) result = Result.Success;
                else
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub; Unity's releases the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
