using System.Net;
using System.Net.Security;
using Aliyun.OSS.Common;

namespace SuperDesktop.Helpers
{
    public static class InternetHelper
    {
        public static bool IsConnected()
        {
            int connectionDescription;
            return SuperDesktop.Interop.Wininet.InternetGetConnectedState(out connectionDescription, 0);
        }

        public static void InitNetworkSettings()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback += (s, x509Certificate, x509Chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
            ServicePointManager.DefaultConnectionLimit = ClientConfiguration.ConnectionLimit;
            ServicePointManager.Expect100Continue = true;
        }
    }
}
