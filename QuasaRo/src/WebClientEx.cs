/*
 * Extends WebClient so that requests bypass the proxy, wait far longer than the default timeout,
 * and can resume a download from the byte offset held in ResumeByte. SendRequest is a static
 * helper. It builds a query string from "key=value" items, reads the whole response through a
 * WebClientEx, and returns it as UTF-8 text, or diagnostic text if the request fails.
 */
using QuasaRo.Operations;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace QuasaRo
{
    class WebClientEx : WebClient
    {
        public long ResumeByte { get; set; }

        public WebClientEx() : base()
        {
            try
            {
                // Setting Proxy to null sends requests directly. Only if that throws does the
                // constructor fall back to the system proxy, logging each failure.
                this.Proxy = null;
            }
            catch (Exception ex)
            {
                try
                {
                    LogUpdater.UpdateLogFile("WebClientEx:" + ex.Message, "");
                    this.Proxy = WebRequest.GetSystemWebProxy();
                }
                catch (Exception exp)
                {
                    LogUpdater.UpdateLogFile("WebClientEx:" + exp.Message, "");
                }
            }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            try
            {
                HttpWebRequest request = base.GetWebRequest(address) as HttpWebRequest;
                // Timeout is in milliseconds, so 40,000,000 is about 11.1 hours.
                request.Timeout = 40000000;
                // A positive ResumeByte adds a Range header from that offset to the end; for
                // example, 1048576 requests "bytes=1048576-". Zero or less fetches the whole
                // resource.
                if (this.ResumeByte > 0)
                {
                    request.AddRange(ResumeByte);
                }
                return request; // our new request
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("WebClientEx:" + ex.Message, "");
                // Any exception here is logged and null is returned in place of a request; this
                // includes the case where the base request is not an HttpWebRequest.
                return null;
            }
        }
        public static string SendRequest(string urladdress, string[] queries)
        {
            string result = null;
            using (var client = new WebClientEx())
            {
                if (queries != null && queries.Length != 0)
                {
                    var coll = new NameValueCollection();
                    foreach (var item in queries)
                    {
                        // Each item is split at its first '=', so "id=a=b" gives key "id" and
                        // value "a=b"; items with no '=' or with a leading '=' are skipped.
                        int i = item.IndexOf('=');
                        if (i > 0)
                        {
                            coll.Add(item.Substring(0, i), item.Substring(i + 1));
                        }
                    }
                    client.QueryString = coll;
                }
                try
                {
                    using (var ms = new MemoryStream())
                    {
                        using (Stream str = client.OpenRead(urladdress))
                        {
                            int n = 0;
                            byte[] buf = new byte[512];
                            // The body is copied in 512-byte chunks until Read returns 0; the
                            // final zero-length Write adds nothing.
                            do
                            {
                                n = str.Read(buf, 0, buf.Length);
                                ms.Write(buf, 0, n);

                            } while (n > 0);
                        }
                        {
                            byte[] buf = ms.ToArray();
                            // An empty body leaves result null rather than an empty string.
                            if (buf != null && buf.Length != 0)
                            {
                                result = Encoding.UTF8.GetString(buf);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the method returns text built from the exception message, its
                    // stack trace and the inner exception's message, instead of null.
                    StringBuilder sb = new StringBuilder();
                    if (ex.Message != null)
                    {
                        sb.AppendLine(ex.Message);
                        sb.AppendLine();
                    }
                    if (ex.StackTrace != null)
                    {
                        sb.AppendLine(ex.StackTrace);
                    }
                    if (ex.InnerException != null)
                    {
                        sb.AppendLine();
                        if (ex.InnerException.Message != null)
                        {
                            sb.AppendLine(ex.InnerException.Message);
                        }
                    }
                    result = sb.ToString();
                }
            }
            return result;
        }
    }
}
