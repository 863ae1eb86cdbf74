// Stand-in for UnityEngine.Networking: UnityWebRequest.Post with a form, sent over HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone => task.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// Every request gives up after ten seconds and is reported as a ConnectionError by the
        /// catch below, whereas a UnityWebRequest has no timeout unless one is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static int sending;
        /// <summary>Requests sent and not yet answered: the player waits for this to fall to zero.</summary>
        public static int inflight => Volatile.Read(ref sending);
        /// <summary>Requests sent so far: one may be sent and answered within a frame.</summary>
        public static int sent { get; private set; }

        readonly string url;
        readonly WWWForm form;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url, WWWForm form) { this.url = url; this.form = form; }

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, formData);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Interlocked.Increment(ref sending);
            sent++;
            return new UnityWebRequestAsyncOperation { task = send() };
        }

        async Task send()
        {
            try
            {
                using var reply = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                downloadHandler.text = await reply.Content.ReadAsStringAsync();
                if (reply.IsSuccessStatusCode) result = Result.Success;
                else { result = Result.ProtocolError; error = "HTTP/1.1 " + (int)reply.StatusCode; }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            finally { Interlocked.Decrement(ref sending); }
        }

        public void Dispose() { }
    }
}
