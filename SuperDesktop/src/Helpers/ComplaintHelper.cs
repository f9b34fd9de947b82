using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// 投诉提交：把表单字段以 JSON 发到 appsettings.json 的 ComplaintUrl；未配置地址时不发送，按失败返回。
    /// </summary>
    public static class ComplaintHelper
    {
        private static readonly HttpClient s_httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// True only for a success status; a missing address, a failed request or an error status
        /// gives false. headers may be null.
        /// </summary>
        public static async Task<bool> ComplaintAsync(Dictionary<string, string> data, Dictionary<string, string> headers, string method)
        {
            var url = App.Configuration?["ComplaintUrl"];
            if (string.IsNullOrWhiteSpace(url)) return false;
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), url)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json")
                };
                if (headers != null)
                {
                    foreach (var header in headers) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using var response = await s_httpClient.SendAsync(request);
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                NetpowerDev.Logger.Debug($"Complaint submit failed: {ex.Message}", "Complaint");
                return false;
            }
        }
    }
}
