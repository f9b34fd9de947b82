/*
 * Stands in for the remote chat service that SuperDesktop's YiyanChatClient calls (by default at
 * https://aip.baidubce.com): POST /oauth/2.0/token hands out an access token, and
 * POST /rpc/2.0/ai_custom/v1/wenxinworkshop/chat/{model}?access_token=... streams a reply as
 * "data: {...}" lines whose "result" pieces make up the answer. The reply is built from the
 * messages sent: it quotes the last user message and counts the messages. A conversation that
 * does not end with a user message gets an in-stream {"error_code","error_msg"} line; an unknown
 * token gets HTTP 401. The error codes are this stand-in's own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace YiyanChatServer
{
    public sealed class ChatServer : IDisposable
    {
        private const string TokenPath = "/oauth/2.0/token";
        private const string ChatPath = "/rpc/2.0/ai_custom/v1/wenxinworkshop/chat/";
        private const string TokenPrefix = "stand-in.";
        private readonly HttpListener listener = new HttpListener();

        public ChatServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(ServeAsync);
        }

        public string BaseUrl { get; }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            using (response)
            {
                var path = request.Url.AbsolutePath;
                if (request.HttpMethod != "POST")
                    Write(response, 405, "application/json", "{\"error\":\"method not allowed\"}");
                else if (path == TokenPath)
                    Token(request, response);
                else if (path.StartsWith(ChatPath, StringComparison.Ordinal) && path.Length > ChatPath.Length)
                    Chat(request, response);
                else
                    Write(response, 404, "application/json", "{\"error\":\"not found\"}");
            }
        }

        private static void Token(HttpListenerRequest request, HttpListenerResponse response)
        {
            var clientId = request.QueryString["client_id"];
            if (request.QueryString["grant_type"] != "client_credentials" || string.IsNullOrEmpty(clientId) ||
                string.IsNullOrEmpty(request.QueryString["client_secret"]))
            {
                Write(response, 401, "application/json", JsonConvert.SerializeObject(new { error = "invalid_client", error_description = "unknown client id" }));
                return;
            }

            Write(response, 200, "application/json", JsonConvert.SerializeObject(new { access_token = TokenPrefix + clientId, expires_in = 2592000 }));
        }

        private static void Chat(HttpListenerRequest request, HttpListenerResponse response)
        {
            var token = request.QueryString["access_token"];
            if (token == null || !token.StartsWith(TokenPrefix, StringComparison.Ordinal))
            {
                Write(response, 401, "application/json", JsonConvert.SerializeObject(new { error_code = 110, error_msg = "access token invalid" }));
                return;
            }

            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var messages = (JObject.Parse(body)["messages"] as JArray)?.ToArray() ?? new JToken[0];
            var last = messages.LastOrDefault();
            if ((string)last?["role"] != "user")
            {
                Write(response, 200, "text/event-stream", Event(new { error_code = 336006, error_msg = "the last message must come from the user" }));
                return;
            }

            var fromUser = messages.Count(p => (string)p["role"] == "user");
            var chunks = new[]
            {
                "You said \"" + (string)last["content"] + "\"",
                " (" + messages.Length + " messages, " + fromUser + " from you)."
            };
            var stream = string.Concat(chunks.Select((p, i) => Event(new { id = "as-stand-in", sentence_id = i, is_end = i == chunks.Length - 1, result = p })));
            Write(response, 200, "text/event-stream", stream);
        }

        private static string Event(object data)
        {
            return "data: " + JsonConvert.SerializeObject(data) + "\n\n";
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
