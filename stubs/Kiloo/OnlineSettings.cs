// Stand-in for the maker's online settings (Kiloo.Common.Backend.OnlineSettings<T>): fetches the JSON at its Uri (a file, or http on this machine) into T.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using Kiloo.Common.HTTP;
using Newtonsoft.Json;
using UnityEngine;

namespace Kiloo.Common.Backend
{
    public class OnlineSettings<T> where T : new()
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly Uri url;

        // Until a download succeeds the settings are T's defaults.
        public T data { get; private set; } = new T();
        public bool dataValid { get; private set; }

        public event Action<bool> downloaded;

        public OnlineSettings(Uri url)
        {
            this.url = url;
        }

        // The answer comes on the next frame, as a download's would.
        public void Download()
        {
            AsyncOperation operation = new AsyncOperation();
            operation.step = () =>
            {
                downloaded?.Invoke(Fetch());
                return true;
            };
            Engine.operations.Add(operation);
        }

        private bool Fetch()
        {
            try
            {
                string json;
                if (url.IsFile)
                {
                    json = File.ReadAllText(url.LocalPath);
                }
                else if ((url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps) && url.IsLoopback)
                {
                    using (CancellationTokenSource cancel = new CancellationTokenSource(TimeSpan.FromSeconds(WebClient.timeout)))
                    {
                        json = http.GetStringAsync(url, cancel.Token).GetAwaiter().GetResult();
                    }
                }
                else
                {
                    // Only this machine can be reached.
                    return false;
                }
                T parsed = JsonConvert.DeserializeObject<T>(json);
                if (parsed == null)
                {
                    return false;
                }
                data = parsed;
                dataValid = true;
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is HttpRequestException || e is OperationCanceledException || e is JsonException)
            {
                return false;
            }
        }
    }
}
