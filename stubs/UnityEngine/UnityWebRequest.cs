// Stand-in of the Unity engine: not Unity. Requests go out for real over HTTP (HttpClient, which honours http_proxy).
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly HttpMethod method;
        readonly string url;
        readonly string form;
        AsyncOperation operation;
        readonly CancellationTokenSource abort = new CancellationTokenSource();

        public bool isError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone { get { return operation != null && operation.isDone; } }

        UnityWebRequest(HttpMethod method, string url, string form)
        {
            this.method = method;
            this.url = url;
            this.form = form;
        }

        public static UnityWebRequest Get(string url) { return new UnityWebRequest(HttpMethod.Get, url, null); }

        /// <summary>The string goes out form-URL-encoded.</summary>
        public static UnityWebRequest Post(string url, string postData) { return new UnityWebRequest(HttpMethod.Post, url, postData); }

        public AsyncOperation Send()
        {
            operation = new AsyncOperation { task = Task.Run(Transfer) };
            return operation;
        }

        async Task Transfer()
        {
            try
            {
                using HttpClient client = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(method, url);
                if (form != null)
                { request.Content = new StringContent(WebUtility.UrlEncode(form), null, "application/x-www-form-urlencoded"); }
                using HttpResponseMessage response = await client.SendAsync(request, abort.Token);
                responseCode = (long)response.StatusCode;
                downloadHandler.text = await response.Content.ReadAsStringAsync(abort.Token);
            }
            catch (Exception e)
            {
                error = e.Message;
                isError = true;
            }
        }

        /// <summary>Aborts the transfer if it is still running.</summary>
        public void Dispose() { abort.Cancel(); }
    }
}
