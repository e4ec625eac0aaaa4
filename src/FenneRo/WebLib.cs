/*
 * Fetches web resources over plain or TLS connections. WebDownload is a WebClient whose requests
 * use HTTP/1.0 and a settable millisecond timeout. WebLib speaks HTTP/1.0 by hand over a Link.
 * get_web_cmd sends a GET and web_post sends a form-encoded POST. Each reads the status line, then
 * header lines up to a blank line, then a body sized by Content-Length or read to the close. Both
 * return the body, or null with a reason starting "-ERR ", and MyWebClient wraps web_post so that
 * a failure becomes an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mylib;
using System.Net;

using KeyPair = System.Collections.Generic.KeyValuePair<string, string>;
using System.Collections.Specialized;
using System.Web;
using FenneRo.Extensions;

namespace FenneRo
{
    /// <summary>
    /// WebClient variant whose requests are HttpWebRequests forced to HTTP/1.0, using the timeout
    /// held in _timeout.
    /// </summary>
    public class WebDownload : WebClient
    {
        /// <summary>
        /// Request timeout in milliseconds, applied to each request built by GetWebRequest.
        /// </summary>
        private int _timeout;

        public WebDownload()
        {
            // Default of 60000 ms, that is 60 seconds.
            _timeout = 60000;
        }

        /// Timeout in milliseconds
        public WebDownload(int timeout)
        {
            this._timeout = timeout;
        }

        public int Timeout
        {
            get { return this._timeout; }
            set { this._timeout = value; }
        }

        /// <summary>
        /// WebClient calls this for each request, and the timeout is read here, so a change to
        /// Timeout takes effect on the next request.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            var r = base.GetWebRequest(address) as HttpWebRequest;
            r.ProtocolVersion = HttpVersion.Version10;
            r.Timeout = this._timeout;
            return r;
        }

    }
    class WebLib
    {
        public WebLib()
        {
        }

        public static String get_web_cmd(String url, int timeout, out String reason, bool usessl)
        {
            String line;
            bool timedout = false;
            Uri uri;
            /* default body len: none given, the body runs to the close */
            int clen = -1;

            clib.imsg("web_get: {0}", url);
            try
            {
                uri = new Uri(url);
            }
            catch (Exception ex)
            {
                clib.imsg("get_wb_cmd {0}", ex.Message);
                reason = "-ERR url invalid " + url;
                return null;
            }

            // The using declaration disposes the link on every return path, including the early
            // error returns.
            using var link = new Link();
            bool getting_header = true;
            StringBuilder header = new StringBuilder();
            StringBuilder body = new StringBuilder();

            string host = uri.Host;
            int port = uri.Port;
            bool ssl = (uri.Scheme == "https");

            if ((usessl == true) && !ssl)
            {
                ssl = true;
                port++;
            }

            clib.imsg("Open {0} {1} protocol {2}", host, port, ssl ? "HTTPS/SSL" : "http/Plain");
            if (!link.open(host, port, out line, ssl))
            {
                reason = "-ERR " + line;
                return null;
            }

            // Request line with path and query, then a Host header, then a blank line that ends
            // the header; no body is sent.
            link.netprintf("GET {0} HTTP/1.0\r\n", uri.PathAndQuery);
            link.netprintf("Host: {0}\r\n", uri.Host);
            link.netprintf("\r\n", uri.PathAndQuery);

            if (!link.readline(out line, "get_web_cmd", timeout * 1000, out timedout, out reason))
            {
                reason = "-ERR " + reason;
                return null;
            }

            // For example, "HTTP/1.0 200 OK" splits into three words, and ww[1] gives 200.
            var ww = line.string_words();

            if (ww.Count() < 2)
            {
                reason = "-ERR NO HTTP RESPONSE";
                return null;
            }

            int retcode = clib.atoi(ww[1]);

            // Any status of 300 or above, redirects included, is a failure, and reason holds the
            // whole status line.
            if (retcode >= 300 || retcode < 0)
            {
                reason = "-ERR " + line;
                return null;
            }

            // Reads header lines until the blank line, then reads the whole body in one step and
            // leaves the loop.
            while (true)
            {
                // If readline fails without a timeout, the call fails with the read error as the
                // reason.
                if (!link.readline(out line, "get_web_cmd", timeout * 1000, out timedout, out reason))
                {
                    if (!timedout)
                    {
                        reason = "-ERR " + reason;
                        return null;
                    }
                    break;
                }

                // A read can succeed yet still report timedout; that also stops reading and is
                // turned into a timeout failure below.
                if (timedout)
                    break;

                // An exit request stops reading, and the method then returns whatever body was
                // gathered, with the success reason.
                if (clib.is_exit())
                    break;

                if (getting_header)
                {
                    header.Append(line);

                    // "Content-Length: " is 16 characters, so Substring(16) leaves the number:
                    // "Content-Length: 42\r\n" gives 42.
                    if (line.StartsWith("Content-Length: "))
                    {
                        clen = clib.atoi(line.Substring(16));
                    }
                }
                else
                {
                    body.Append(line);
                }

                // Lines come back with their CRLF, so the empty line that ends the header reads as
                // "\r\n".
                if (getting_header && line == "\r\n")
                {
                    getting_header = false;
                }

                if (!getting_header)
                {
                    clib.imsg("End of header clen={0} ", clen);
                    if (clen == 0)
                    {
                        break;
                    }

                    // With no Content-Length header the server ends the body by closing.
                    if (clen < 0)
                    {
                        body.Append(link.read_rest());
                        break;
                    }

                    // Reads exactly the clen declared in the header as the body, for example 42
                    // for the header above.
                    link.read_exact(out line, clen);
                    body.Append(line);
                    break;
                }
            }

            // Also reached by a break on a timed-out read, which is reported as a failure rather
            // than returning a partial body.
            if (timedout)
            {
                reason = "-ERR timeout occurred\r\n";
                return null;
            }

            clib.imsg("Got header {0}", header.ToString());
            clib.imsg("got body {0}", body.ToString());
            reason = "all good";
            return body.ToString();
        }

        /// <summary>
        /// Same GET with a fixed 600-second read timeout.
        /// </summary>
        public static String get_web_cmd(String url, out String reason, bool forcessl)
        {
            return get_web_cmd(url, 600, out reason, forcessl);
        }

        /// <summary>
        /// Sends data as an application/x-www-form-urlencoded POST over the same hand-written
        /// HTTP/1.0 exchange as get_web_cmd, and parses the reply the same way. timeout is in
        /// seconds, and forcessl moves a non-https URL to TLS on port+1, as there.
        /// </summary>
        public static String web_post(String url, NameValueCollection data, int timeout, out String reason, bool forcessl)
        {
            String line;
            bool timedout = false;
            Uri uri;
            /* default body len: none given, the body runs to the close */
            int clen = -1;

            clib.imsg("web_post: {0}", url);
            try
            {
                uri = new Uri(url);
            }
            catch (Exception ex)
            {
                clib.imsg("get_wb_cmd {0}", ex.Message);
                reason = "-ERR url invalid " + url;
                return null;
            }

            using var link = new Link();
            bool getting_header = true;
            StringBuilder header = new StringBuilder();
            StringBuilder body = new StringBuilder();
            StringBuilder postdata = new StringBuilder();

            string host = uri.Host;

            // Each pair is UTF-8 URL-encoded and followed by "&", so {a:"1", b:"x y"} gives
            // "a=1&b=x+y&"; an empty collection gives an empty body.
            foreach (String key in data)
            {
                postdata.AppendFormat("{0}={1}",
                    HttpUtility.UrlEncode(key, Encoding.UTF8),
                    HttpUtility.UrlEncode(data[key], Encoding.UTF8));
                postdata.AppendFormat("&");
            }

            int port = uri.Port;
            bool ssl = (uri.Scheme == "https");

            if ((forcessl == true) && !ssl)
            {
                ssl = true;
                port++;
            }
            if (!link.open(host, port, out line, ssl))
            {
                reason = "-ERR " + line;
                return null;
            }

            link.netprintf("POST {0} HTTP/1.0\r\n", uri.PathAndQuery);
            link.netprintf("Host: {0}\r\n", uri.Host);
            link.netprintf("Content-Type: application/x-www-form-urlencoded\r\n");
            // UrlEncode output is ASCII, so the character count of postdata equals its byte count.
            link.netprintf("Content-Length: {0}\r\n", postdata.Length);
            link.netprintf("\r\n");
            link.netprintf("{0}\r\n", postdata.ToString());

            if (!link.readline(out line, "get_web_cmd", timeout * 1000, out timedout, out reason))
            {
                reason = "-ERR " + reason;
                return null;
            }

            var ww = line.string_words();

            if (ww.Count() < 2)
            {
                reason = "-ERR NO HTTP RESPONSE";
                return null;
            }

            int retcode = clib.atoi(ww[1]);

            if (retcode >= 300 || retcode < 0)
            {
                reason = "-ERR " + line;
                return null;
            }

            // Same header-then-body loop as get_web_cmd, but without the exit check.
            while (true)
            {
                if (!link.readline(out line, "get_web_cmd", timeout * 1000, out timedout, out reason))
                {
                    if (!timedout)
                    {
                        reason = "-ERR " + reason;
                        return null;
                    }
                    break;
                }

                if (timedout)
                    break;

                if (getting_header)
                {
                    header.Append(line);

                    if (line.StartsWith("Content-Length: "))
                    {
                        clen = clib.atoi(line.Substring(16));
                    }
                }
                else
                {
                    body.Append(line);
                }

                if (getting_header && line == "\r\n")
                {
                    getting_header = false;
                }

                if (!getting_header)
                {
                    clib.imsg("End of header clen={0} ", clen);
                    if (clen == 0)
                    {
                        break;
                    }

                    if (clen < 0)
                    {
                        body.Append(link.read_rest());
                        break;
                    }

                    link.read_exact(out line, clen);
                    body.Append(line);
                    break;
                }
            }

            if (timedout)
            {
                reason = "-ERR timeout occurred\r\n";
                return null;
            }

            clib.imsg("Got header {0}", header.ToString());
            clib.imsg("got body {0}", body.ToString());
            reason = "all good";
            return body.ToString();

        }
    }

    /// <summary>
    /// Posts form data through WebLib.web_post and turns a failed post into an exception instead of
    /// a null return.
    /// </summary>
    public class MyWebClient : IDisposable
    {
        public MyWebClient()
        {
        }

        public string UploadValues(string url, NameValueCollection nv, bool forcessl)
        {
            String failreason;

            // Uses a fixed 10-second read timeout.
            String response = WebLib.web_post(url, nv, 10, out failreason, forcessl);
            
            if (response == null)
            {
                clib.imsg("MyWebClient: post failed {0}", failreason);
                // Logs the failure reason, then throws, so callers get either a non-null body or
                // an ArgumentException.
                throw new System.ArgumentException("UploadValues failed", failreason);
            }
            clib.imsg("MyWebClient: Response from uploadvalues " + response);
            return response;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release here; subclasses can override this to
        /// clean up their own.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
