// Stand-in for the Unity engine: UnityWebRequest on .NET's HttpClient, JsonUtility on
// System.Text.Json with public fields.
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        readonly HttpRequestMessage _request;
        Task _task;

        public int timeout;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(HttpMethod method, string url) { _request = new HttpRequestMessage(method, url); }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(HttpMethod.Get, uri);

        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(HttpMethod.Post, uri) { _request = { Content = new StringContent(postData ?? "", Encoding.UTF8, contentType) } };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _task = Send();
            lock (EngineLoop.PendingRequests) EngineLoop.PendingRequests.Add(_task);
            return new UnityWebRequestAsyncOperation { done = () => _task.IsCompleted };
        }

        async Task Send()
        {
            try
            {
                using (var cts = new System.Threading.CancellationTokenSource(timeout > 0 ? timeout * 1000 : -1))
                using (var response = await Client.SendAsync(_request, cts.Token))
                {
                    responseCode = (long)response.StatusCode;
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    if (result != Result.Success) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e is OperationCanceledException ? "Request timeout" : "Cannot connect to destination host";
                result = Result.ConnectionError;
            }
            finally
            {
                lock (EngineLoop.PendingRequests) EngineLoop.PendingRequests.Remove(_task);
            }
        }

        public void Dispose() => _request.Dispose();
    }
}

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly System.Text.Json.JsonSerializerOptions Options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json, Options);

        public static string ToJson(object obj) => System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), Options);
    }
}
