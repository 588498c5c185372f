using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// HTTP requests made for the pages' scripts.
    /// </summary>
    public static class HTTPFetch
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Makes the request described by {"url", "method", "headers": {name: value}, "body"}
        /// (method GET when absent) and answers {"status", "statusText", "headers", "body"}; a
        /// request that can't be made or gets no answer is answered with {"errorCode",
        /// "errorDescription"}.
        /// </summary>
        public static async Task<Dictionary<string, object>> Fetch(string inputJSON)
        {
            try
            {
                JObject input = JObject.Parse(inputJSON);
                var request = new HttpRequestMessage(new HttpMethod((string)input["method"] ?? "GET"), (string)input["url"]);
                if (input["body"] != null)
                    request.Content = new StringContent((string)input["body"], Encoding.UTF8);
                foreach (var header in (input["headers"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    // Content headers (Content-Type and the like) belong to the body.
                    if (!request.Headers.TryAddWithoutValidation(header.Name, (string)header.Value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(header.Name);
                        request.Content.Headers.TryAddWithoutValidation(header.Name, (string)header.Value);
                    }
                }

                using (HttpResponseMessage response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    return new Dictionary<string, object>
                    {
                        { "status", (int)response.StatusCode },
                        { "statusText", response.ReasonPhrase },
                        { "headers", response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value)) },
                        { "body", await response.Content.ReadAsStringAsync().ConfigureAwait(false) }
                    };
                }
            }
            catch (Exception e)
            {
                return new Dictionary<string, object>
                {
                    { "errorCode", e is HttpRequestException ? "NetworkError" : "InvalidRequest" },
                    { "errorDescription", e.Message }
                };
            }
        }
    }
}
