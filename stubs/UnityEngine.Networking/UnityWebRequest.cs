// Stand-in for the engine's web requests (UnityEngine.Networking.UnityWebRequest, UnityEngine.WWWForm): a request to another host fails as a network error; http on this machine runs.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

namespace UnityEngine
{
    public class WWWForm
    {
        /// <summary>
        /// This is always multipart here; Unity's WWWForm sends application/x-www-form-urlencoded
        /// unless binary data was added.
        /// </summary>
        internal readonly MultipartFormDataContent content = new MultipartFormDataContent();

        public void AddField(string fieldName, string value)
        {
            content.Add(new StringContent(value), fieldName);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            ByteArrayContent data = new ByteArrayContent(contents);
            data.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            content.Add(data, fieldName, fileName);
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
        }
    }

    public class UnityWebRequest
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly Uri uri;
        private readonly WWWForm form;

        /// <summary>
        /// This is stored but never read; the post goes out however HttpClient sends the form.
        /// </summary>
        public bool chunkedTransfer { get; set; } = true;
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }

        private UnityWebRequest(string url, WWWForm form)
        {
            Uri.TryCreate(url, UriKind.Absolute, out uri);
            this.form = form;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, formData);
        }

        // Done on the next frame.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
            operation.step = () =>
            {
                Send();
                return true;
            };
            Engine.operations.Add(operation);
            return operation;
        }

        private void Send()
        {
            if (uri == null || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) || !uri.IsLoopback)
            {
                // Only this machine can be reached.
                isNetworkError = true;
                error = "Cannot connect to destination host";
                return;
            }
            try
            {
                // A post that takes longer than 30 seconds ends as a network error; Unity's
                // UnityWebRequest waits without limit unless its timeout is set.
                using (CancellationTokenSource cancel = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                using (HttpResponseMessage response = http.PostAsync(uri, form.content, cancel.Token).GetAwaiter().GetResult())
                {
                    isHttpError = (int)response.StatusCode >= 400;
                    error = isHttpError ? "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase : null;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }
    }
}
