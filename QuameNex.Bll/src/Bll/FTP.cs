/*
 * Wraps FtpWebRequest for one FTP server. The constructor fixes a base URI and credentials, and
 * MakeDir and Upload each send one request through Run, which reports success as a bool instead of
 * throwing. Upload first tries to create the remote file's parent directory and ignores that
 * result, then sends the file.
 */
#pragma warning disable SYSLIB0014 // FtpWebRequest: obsolete but supported; no package needed
using System;
using System.IO;
using System.Net;
using QuameNex.Common;

namespace QuameNex.Bll
{
    /// <summary>
    /// 中心 FTP 服务器（人脸终端从此下载照片和名单）；路径均相对于 root
    /// </summary>
    public class FTP
    {
        private readonly string _baseUri;
        private readonly NetworkCredential _credential;

        public FTP(string host, int port, string user, string password, string root = "")
        {
            _baseUri = string.Format("ftp://{0}:{1}/{2}", host, port, string.IsNullOrEmpty(root) ? "" : root.Trim('/') + "/");
            _credential = new NetworkCredential(user, password);
        }

        public bool MakeDir(string dir)
        {
            return Run(dir, WebRequestMethods.Ftp.MakeDirectory, null, true);
        }

        /// <summary>
        /// 上传文件，远程目录不存在时先建目录
        /// </summary>
        public bool Upload(string localPath, string remotePath)
        {
            int i = remotePath.LastIndexOf('/');
            // Only the last directory level is requested, with logging off so an already existing
            // directory stays silent. "a/b/c.jpg" tries "a/b", while "c.jpg" or "/c.jpg" (i ≤ 0)
            // skips this step.
            if (i > 0) Run(remotePath.Substring(0, i), WebRequestMethods.Ftp.MakeDirectory, null, false);
            return Run(remotePath, WebRequestMethods.Ftp.UploadFile, localPath, true);
        }

        private bool Run(string path, string method, string localPath, bool logError)
        {
            try
            {
                // Slashes are trimmed from the path so it joins the base URI with exactly one
                // slash.
                var req = (FtpWebRequest)WebRequest.Create(_baseUri + path.Trim('/'));
                req.Method = method;
                req.Credentials = _credential;
                req.UseBinary = true;
                // Each request closes its connection when done instead of leaving it open for
                // reuse.
                req.KeepAlive = false;
                // The request stream is disposed before GetResponse is called, which the upload
                // needs in order to finish sending.
                if (localPath != null)
                    using (var src = File.OpenRead(localPath))
                    using (var dst = req.GetRequestStream())
                        src.CopyTo(dst);
                // Any failure lands in the catch and yields false, including an FTP error reply
                // raised as a WebException or a missing local file.
                using (req.GetResponse()) return true;
            }
            catch (Exception ex)
            {
                if (logError) LogHelper.logger.Error(string.Format("FTP {0} {1}: {2}", method, path, ex.Message));
                return false;
            }
        }
    }
}
