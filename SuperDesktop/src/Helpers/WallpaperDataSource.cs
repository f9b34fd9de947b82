/*
 * Reads the program's online data files (wallpaper catalogue, skins, version list) over HTTP. An
 * object is addressed by bucket and key as {base URL}/{bucket}/{key}; the base URL comes from a
 * setting, and with none set nothing is fetched and every call answers "not found".
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Netpower.Common;

namespace SuperDesktop.Helpers
{
    public class WallpaperDataSource
    {
        private static readonly HttpClient httpClient = new HttpClient();

        private readonly Func<string> baseUrl;

        /// <param name="baseUrl">Read at each request, so a changed setting takes effect at once.</param>
        public WallpaperDataSource(Func<string> baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        /// <summary>
        /// The object's content and modification time, or null when there is no base URL or the
        /// request fails. The caller disposes it.
        /// </summary>
        public async Task<DataSourceObject> GetOssObject(string bucket, string key)
        {
            var url = GetUrl(bucket, key);
            if (url == null) return null;
            HttpResponseMessage response = null;
            try
            {
                response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    return null;
                }
                var stream = await response.Content.ReadAsStreamAsync();
                // Without a Last-Modified header the object counts as changed now.
                var lastModified = response.Content.Headers.LastModified?.UtcDateTime ?? DateTime.UtcNow;
                return new DataSourceObject(response, stream, lastModified);
            }
            catch (Exception e)
            {
                response?.Dispose();
                NetpowerDev.Logger.Debug($"Get data object {bucket}/{key} failed: {e.Message}", "WallpaperDataSource");
                return null;
            }
        }

        /// <summary>
        /// Writes the object to path; false when it could not be fetched or written, in which case
        /// no partial file is left behind.
        /// </summary>
        public async Task<bool> DownloadFile(string bucket, string key, string path)
        {
            using (var obj = await GetOssObject(bucket, key))
            {
                if (obj == null) return false;
                try
                {
                    var directory = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                    using (var fs = new FileStream(path, FileMode.Create))
                    {
                        await obj.ResponseStream.CopyToAsync(fs);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    NetpowerDev.Logger.Debug($"Download data object {bucket}/{key} failed: {e.Message}", "WallpaperDataSource");
                    try { File.Delete(path); } catch (Exception) { }
                    return false;
                }
            }
        }

        public Task<bool> DownloadFileAsync(string bucket, string key, string path) => DownloadFile(bucket, key, path);

        private string GetUrl(string bucket, string key)
        {
            var root = baseUrl?.Invoke();
            if (string.IsNullOrWhiteSpace(root)) return null;
            return root.TrimEnd('/') + "/" + bucket + "/" + key;
        }
    }

    /// <summary>
    /// A fetched data object; disposing it closes the response.
    /// </summary>
    public sealed class DataSourceObject : IDisposable
    {
        private readonly HttpResponseMessage response;

        internal DataSourceObject(HttpResponseMessage response, Stream responseStream, DateTime lastModified)
        {
            this.response = response;
            ResponseStream = responseStream;
            Metadata = new DataSourceObjectMetadata { LastModified = lastModified };
        }

        public Stream ResponseStream { get; }

        public DataSourceObjectMetadata Metadata { get; }

        public void Dispose()
        {
            ResponseStream.Dispose();
            response.Dispose();
        }
    }

    public sealed class DataSourceObjectMetadata
    {
        /// <summary>
        /// UTC.
        /// </summary>
        public DateTime LastModified { get; set; }
    }
}
