/*
 * Streams chat replies from an HTTP chat service. SendMessageStreamAsync first gets an access
 * token from GetAccessTokenAsync, which caches it in static fields shared by every instance until
 * shortly before it expires. It then posts the non-empty messages with streaming on and reads the
 * response line by line. Each data line is parsed by ParseChunk and its result text passed to
 * onChunk until the stream ends, a [DONE] line arrives or cancellation is requested; cancellation
 * then reaches the caller as an OperationCanceledException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SuperDesktop.Services
{
    public sealed class YiyanChatClient
    {
        /// <summary>
        /// Appended as the last path segment of the chat URL.
        /// </summary>
        private const string Model = "completions";
        private const string ApiKey = "YOUR_API_KEY";
        private const string SecretKey = "YOUR_SECRET_KEY";
        // Paths under the base address (ConfigInfo.AiChatBaseUrl, "https://aip.baidubce.com" by default).
        private const string ChatUrl = "/rpc/2.0/ai_custom/v1/wenxinworkshop/chat";
        private const string TokenUrl = "/oauth/2.0/token";
        /// <summary>
        /// One HttpClient is shared by every instance and every call.
        /// </summary>
        private static readonly HttpClient s_httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        private static readonly object s_tokenLock = new object();
        private static string s_accessToken;
        private static DateTime s_accessTokenExpireTime;

        /// <summary>
        /// Fixed per client instance, so every request from one instance carries the same user_id.
        /// </summary>
        private readonly string userId = Guid.NewGuid().ToString("N");

        private readonly string baseUrl;

        public YiyanChatClient(string baseUrl)
        {
            this.baseUrl = baseUrl.TrimEnd('/');
        }

        public async Task SendMessageStreamAsync(IEnumerable<AiChatMessage> messages,
            Action<string> onChunk, CancellationToken cancellationToken)
        {
            var token = await GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
            // Model is added as its own path segment, and the escaped token goes in the query
            // string.
            var url = baseUrl + ChatUrl.TrimEnd('/') + "/" + Model + "?access_token=" + Uri.EscapeDataString(token);
            var body = new Dictionary<string, object>
            {
                ["messages"] = messages.Where(p => !string.IsNullOrWhiteSpace(p.Content))
                    .Select(p => new { role = p.Role, content = p.Content })
                    .ToArray(),
                ["stream"] = true,
                ["user_id"] = userId
            };
            var json = JsonConvert.SerializeObject(body);
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            using (cancellationToken.Register(() => request.Dispose()))
            {
                request.Content = content;
                // ResponseHeadersRead returns as soon as the headers arrive, so chunks can be
                // handed on while the body is still coming in.
                using (var response = await s_httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                {
                    // The error body is read in full and placed in a localized message.
                    if (!response.IsSuccessStatusCode)
                    {
                        var error = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new InvalidOperationException(string.Format(LanguageHelper.GetResourceValue("L_Ui_AIRequestFailed"), response.StatusCode, error));
                    }

                    using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var reader = new StreamReader(stream))
                    {
                        while (!cancellationToken.IsCancellationRequested)
                        {
                            var line = await reader.ReadLineAsync().ConfigureAwait(false);
                            if (line == null)
                                break;

                            if (string.IsNullOrWhiteSpace(line))
                                continue;

                            var data = line.Trim();
                            if (!data.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                                continue;

                            // Drops the five-character "data:" prefix, so a line such as data:
                            // {"result":"Hi"} leaves only the JSON text for ParseChunk.
                            data = data.Substring(5).Trim();
                            if (string.Equals(data, "[DONE]", StringComparison.OrdinalIgnoreCase))
                                break;

                            var chunk = ParseChunk(data);
                            if (!string.IsNullOrEmpty(chunk))
                                onChunk?.Invoke(chunk);
                        }
                    }
                }
            }

            // The read loop exits quietly on cancellation; this line turns that into an exception
            // for the caller.
            cancellationToken.ThrowIfCancellationRequested();
        }

        private static string ParseChunk(string data)
        {
            // Malformed JSON throws here. A payload with error_code throws with error_msg, or with
            // a localized message when error_msg is absent. Otherwise the result text is returned,
            // or null when it is absent, which the caller skips.
            var json = JObject.Parse(data);
            var errorCode = json["error_code"]?.ToString();
            if (!string.IsNullOrWhiteSpace(errorCode))
                throw new InvalidOperationException(json["error_msg"]?.ToString() ?? string.Format(LanguageHelper.GetResourceValue("L_Ui_AIServiceReturnedAnError"), errorCode));

            return json["result"]?.ToString();
        }

        private async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
        {
            // The lock covers only reading and writing the cached pair, not the request itself.
            // Callers that find no valid token at the same time may each fetch one, and the last
            // one stored stays cached.
            lock (s_tokenLock)
            {
                if (!string.IsNullOrWhiteSpace(s_accessToken) && DateTime.Now < s_accessTokenExpireTime)
                    return s_accessToken;
            }

            var url = baseUrl + TokenUrl + "?grant_type=client_credentials&client_id=" + Uri.EscapeDataString(ApiKey) +
                "&client_secret=" + Uri.EscapeDataString(SecretKey);

            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            using (var response = await s_httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new InvalidOperationException(string.Format(LanguageHelper.GetResourceValue("L_Ui_CouldNotObtainAIAccessToken"), response.StatusCode, content));

                var json = JObject.Parse(content);
                var token = json["access_token"]?.ToString();
                if (string.IsNullOrWhiteSpace(token))
                    throw new InvalidOperationException(json["error_description"]?.ToString() ?? LanguageHelper.GetResourceValue("L_Ui_CouldNotObtainAIAccessToken2"));

                // The lifetime defaults to 3600 seconds when absent. The cache expires 60 seconds
                // early, with a floor of 60 seconds, so 3600 gives 3540 and 90 gives 60.
                var expiresIn = json["expires_in"]?.Value<int?>() ?? 3600;
                lock (s_tokenLock)
                {
                    s_accessToken = token;
                    s_accessTokenExpireTime = DateTime.Now.AddSeconds(Math.Max(60, expiresIn - 60));
                }

                return token;
            }
        }
    }
}
