using SuperDesktop.Models;
using SuperDesktop.Services;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using YiyanChatServer;

namespace SuperDesktop.Tests
{
    public class AiChatTests
    {
        private static ChatServer StartServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new ChatServer(port);
        }

        private static async Task<string> Send(string baseUrl, params AiChatMessage[] messages)
        {
            var reply = new StringBuilder();
            await new YiyanChatClient(baseUrl).SendMessageStreamAsync(messages, p => reply.Append(p), CancellationToken.None);
            return reply.ToString();
        }

        [Fact]
        public async Task ConversationGetsReplyBuiltFromItsMessages()
        {
            using (var server = StartServer())
            {
                var first = await Send(server.BaseUrl, new AiChatMessage { Role = "user", Content = "hello" });
                var second = await Send(server.BaseUrl + "/",
                    new AiChatMessage { Role = "user", Content = "hello" },
                    new AiChatMessage { Role = "assistant", Content = first },
                    new AiChatMessage { Role = "user", Content = "and now?" });

                Assert.Equal("You said \"hello\" (1 messages, 1 from you).", first);
                Assert.Equal("You said \"and now?\" (3 messages, 2 from you).", second);
            }
        }

        [Fact]
        public async Task ErrorInStreamReachesCaller()
        {
            using (var server = StartServer())
            {
                var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
                    Send(server.BaseUrl, new AiChatMessage { Role = "assistant", Content = "hi" }));
                Assert.Equal("the last message must come from the user", error.Message);
            }
        }
    }
}
