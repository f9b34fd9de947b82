/*
 * Builds a signed request for an access secret. The constructor stores package name, key and salt,
 * then generates a nonce and timestamp and signs them. The sign is an upper-case MD5 over nonce,
 * timestamp and salt only; salt is excluded from the JSON, so the receiving side must already know
 * it.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Security.Cryptography;

namespace SuperDesktop.Models
{
    public class GetAccessSecretKeyJsonModel
    {
        public static GetAccessSecretKeyJsonModel GetStandardModel(string ossKey,string packName,string salt)
        {
            return new GetAccessSecretKeyJsonModel(ossKey, packName, salt);
        }

        public GetAccessSecretKeyJsonModel(string ossKey, string packName,string salt)
        {
            packageName = packName;
            this.ossKey = ossKey;
            // salt has to be set before GetSign runs, because it is the key part of the signed
            // string; noncestr and timestamp are assigned before sign for the same reason.
            this.salt = salt;
            noncestr = GetNoncestr();
            timestamp = GetTimeStamp();
            sign = GetSign();
        }

        public string noncestr { get; set; }

        public string timestamp { get; set; }

        [JsonIgnore]
        public string salt { get; set; }

        public string packageName { get; set; }

        public string sign { get; set; }

        public string ossKey { get; set; }

        public string GetSign()
        {
            // packageName and ossKey are not part of this string, so changing them after
            // construction does not change sign.
            string sign_string = "noncestr=" + noncestr + "&timestamp=" + timestamp + "&key=" + salt;
            sign_string = GetMD5WithString(sign_string).ToUpper();
            return sign_string;
        }

        public string GetNoncestr()
        {
            return Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
        }

        /// <summary>
        /// 格式化字符串为为MD5加密
        /// </summary>
        public string GetMD5WithString(string source)
        {
            var md5 = new MD5CryptoServiceProvider();
            byte[] data = Encoding.UTF8.GetBytes(source);
            byte[] result = md5.ComputeHash(data, 0, data.Length);
            md5.Clear();
            string destString = string.Empty;
            for (int i = 0; i < result.Length; i++)
            {
                // Two lowercase hex digits per byte, so the 16-byte digest gives 32 characters
                // before GetSign upper-cases them.
                destString += Convert.ToString(result[i], 16).PadLeft(2, '0');
            }
            destString = destString.PadLeft(32, '0');
            return destString;
        }

        public string GetTimeStamp()
        {
            // Seconds since 1970 in UTC.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
    }
}
