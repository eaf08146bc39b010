// Stand-in for UnityEngine (UnityWebRequest) written for this project: requests complete at once.
using System;
using System.IO;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class DownloadHandler { public byte[] data { get; internal set; } }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        public string url { get; set; }
        public bool isDone { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isHttpError => responseCode >= 400; // also for a missing file
        public bool isNetworkError => error != null && responseCode == 0; // no answer: a failed connection
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        /// <summary>
        /// The request runs to completion before this returns, blocking on HttpClient or reading
        /// the file at once, unlike Unity, where it runs in the background and isDone turns true
        /// later.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    using var response = client.GetAsync(url).GetAwaiter().GetResult();
                    responseCode = (long)response.StatusCode;
                    downloadHandler.data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
                else
                {
                    string path = url.StartsWith("file:") ? new Uri(url).LocalPath : url;
                    if (File.Exists(path)) { downloadHandler.data = File.ReadAllBytes(path); responseCode = 200; }
                    else { responseCode = 404; error = "Cannot find file " + path; }
                }
            }
            catch (Exception e) { error = e.Message; }
            downloadHandler.data ??= new byte[0];
            isDone = true;
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }
}
