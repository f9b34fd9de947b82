/*
 * Checks whether the machine has a connection through the WinINet API and sets up process-wide
 * ServicePointManager settings for outgoing HTTPS traffic, including the connection limit the OSS
 * SDK's client configuration gives.
 */
using Aliyun.OSS.Common;
using SuperDesktop.Interop;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace SuperDesktop.Helpers
{
    public static class InternetHelper
    {
        /// <summary>
        ///  网络是否连接可用
        /// </summary>
        public static bool IsConnected()
        {
            int lpdwFlags;
            // Only the boolean result is used. The connection flags are discarded.
            return Wininet.InternetGetConnectedState(out lpdwFlags, 0);
        }

        public static void InitNetworkSettings()
        {
            // Assignment replaces the enabled protocols, so only TLS 1.2 stays allowed.
            ServicePointManager.SecurityProtocol
    = SecurityProtocolType.Tls12;
            // The handler is added with +=, so calling this method more than once adds another
            // handler each time. A certificate is accepted only when there are no SSL policy
            // errors.
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, error) =>
            {
                return error == SslPolicyErrors.None;
            };
            // The limit comes from the Aliyun OSS SDK's ClientConfiguration, which keeps the SDK
            // and the framework using the same number of connections.
            ServicePointManager.DefaultConnectionLimit = ClientConfiguration.ConnectionLimit;
            ServicePointManager.Expect100Continue = true;
        }
    }
}
