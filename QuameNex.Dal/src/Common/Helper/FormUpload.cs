/*
 * Sends form fields and files as one multipart/form-data POST and returns the response body as
 * text. GetMultipartFormData builds the whole body in memory around a random boundary, then
 * MultipartFormDataPost wraps it in a request with optional User-Agent, Cookie and Basic auth
 * headers and sends it synchronously through a single shared HttpClient. A non-success status code
 * throws, and so does cancellation once the timeout elapses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace QuameNex.Common
{
    /// <summary>
    /// multipart/form-data 提交
    /// </summary>
    public static class FormUpload
    {
        /// <summary>
        /// Shared so calls reuse connections; the proxy is off and the client's own timeout is
        /// infinite, so only the per-call token limits a request.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        public class FileParameter
        {
            public byte[] File { get; set; }
            public string FileName { get; set; }
            public string ContentType { get; set; }

            public FileParameter(byte[] file, string fileName, string contentType = null)
            {
                File = file;
                FileName = fileName;
                ContentType = contentType;
            }
        }

        /// <summary>
        /// 提交表单（值为 FileParameter 的作为文件），返回响应文本；timeout 毫秒，≤0 不限；userName 非空时用 Basic 认证
        /// </summary>
        public static string MultipartFormDataPost(string postUrl, string userAgent, Dictionary<string, object> postParameters,
            bool keepAlive, string cookies, int timeout, string userName = "", string password = "")
        {
            // A fresh GUID per request keeps the delimiter from turning up inside field or file
            // content.
            string boundary = "----------" + Guid.NewGuid().ToString("N");
            byte[] body = GetMultipartFormData(postParameters, boundary);
            using (var request = new HttpRequestMessage(HttpMethod.Post, postUrl))
            using (var cts = timeout > 0 ? new CancellationTokenSource(timeout) : new CancellationTokenSource())
            {
                request.Content = new ByteArrayContent(body);
                // ByteArrayContent has no content type of its own; this one carries the boundary
                // the body was built with, and the two must match.
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
                if (!string.IsNullOrEmpty(userAgent)) request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                if (!string.IsNullOrEmpty(cookies)) request.Headers.TryAddWithoutValidation("Cookie", cookies);
                // Credentials are UTF-8 encoded as user:password and then Base64 encoded.
                if (!string.IsNullOrEmpty(userName))
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
                // keepAlive false sends Connection: close.
                request.Headers.ConnectionClose = !keepAlive;
                // Blocks the calling thread; when the timeout fires the send throws an
                // OperationCanceledException.
                using (var response = Client.Send(request, cts.Token))
                {
                    // Throws HttpRequestException for any non-2xx status, so callers never receive
                    // an error body.
                    response.EnsureSuccessStatusCode();
                    // The body is read as UTF-8 whatever charset the response declares.
                    using (var reader = new StreamReader(response.Content.ReadAsStream(cts.Token), Encoding.UTF8))
                        return reader.ReadToEnd();
                }
            }
        }

        private static byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary)
        {
            Encoding encoding = Encoding.UTF8;
            using (var stream = new MemoryStream())
            {
                bool first = true;
                foreach (var param in postParameters)
                {
                    // Every part opens with --boundary; the CRLF placed before every part except
                    // the first ends the previous part's content, so content is written without a
                    // trailing newline of its own.
                    string head = (first ? "" : "\r\n") + "--" + boundary + "\r\n";
                    first = false;
                    if (param.Value is FileParameter file)
                    {
                        // FileName falls back to the field key and ContentType to
                        // application/octet-stream.
                        head += string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n",
                            param.Key, file.FileName ?? param.Key, file.ContentType ?? "application/octet-stream");
                        stream.Write(encoding.GetBytes(head));
                        // A null file writes an empty part instead of failing.
                        if (file.File != null) stream.Write(file.File, 0, file.File.Length);
                    }
                    else
                    {
                        // Non-file values are written as their ToString text; a null value gives
                        // an empty field.
                        head += string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}", param.Key, param.Value);
                        stream.Write(encoding.GetBytes(head));
                    }
                }
                // Example: boundary B with one field a=1 produces "--B", the Content-Disposition
                // line, a blank line, "1", then "--B--"; an empty dictionary produces only this
                // closing line.
                stream.Write(encoding.GetBytes("\r\n--" + boundary + "--\r\n"));
                return stream.ToArray();
            }
        }
    }
}
