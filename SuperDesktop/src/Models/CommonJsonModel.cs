/*
 * Builds a signed request body. Construction fills a random nonce and a Unix-seconds timestamp,
 * then derives sign from both plus a fixed key as an upper-case MD5 hex digest. openId and
 * loginPlatform are set after construction, so the sign never covers them; the factory at the
 * bottom fills them for a WeChat login.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SuperDesktop.Models
{
    public class CommonJsonModel
    {
        public CommonJsonModel()
        {
            // Order matters: GetSign reads noncestr and timestamp, so both must be assigned before
            // it runs.
            noncestr = GetNoncestr();
            timestamp = GetTimeStamp();
            sign = GetSign();
        }
        public string packageName => "windows.torlavex.superdesktop";

        public string timestamp { get; set;}

        public string noncestr { get; set; }

        public string sign { get; set; }

        public string openId { get; set; }

        public string loginPlatform;

        public string GetTimeStamp()
        {
            // Seconds since 1970 in UTC.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        public string GetNoncestr()
        {
            // A Guid string is 36 characters including four hyphens; removing them leaves 32 hex
            // digits, so Substring keeps all of them.
            return Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
        }

        public string GetSign()
        {
            // Sign input is "noncestr=...&timestamp=...&key=..." in that fixed order, hashed with
            // MD5 and upper-cased.
            string sign_string = "noncestr=" + noncestr + "&timestamp=" + timestamp + "&key=YOUR_SIGN_KEY";
            sign_string = GetMD5WithString(sign_string).ToUpper();
            return sign_string;
        }

        /// <summary>
        /// 格式化字符串为为MD5加密
        /// </summary>
        public string GetMD5WithString(string source)
        {
            var md5 = new MD5CryptoServiceProvider();
            byte[] data = System.Text.Encoding.UTF8.GetBytes(source);
            byte[] result = md5.ComputeHash(data,0,data.Length);
            md5.Clear();
            string destString = string.Empty;
            for (int i = 0; i < result.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, e.g. byte 10 gives "a", padded to
                // "0a"; the 16 MD5 bytes yield 32 characters, which GetSign then upper-cases.
                destString += System.Convert.ToString(result[i], 16).PadLeft(2, '0');
            }
            destString = destString.PadLeft(32, '0');
            return destString;
        }

        public static CommonJsonModel GetWechatUserInfoModel(string weChatUserID)
        {
            CommonJsonModel model = new CommonJsonModel();
            model.openId = weChatUserID;
            model.loginPlatform = "WX";
            return model;
        }
    }
}
