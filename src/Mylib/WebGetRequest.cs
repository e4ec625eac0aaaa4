/*
 * Sends one web request with a NetworkCredential built from the user and password and a 20-second
 * timeout. GetResponse returns the whole body as a string, or logs the exception and returns an
 * empty string if anything throws.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Mylib {
    class WebGetRequest
    {
        private WebRequest theRequest;
        private HttpWebResponse theResponse;

        public WebGetRequest(string url, string user, string pass)
        {
            theRequest = WebRequest.Create(url);
            var auth = new NetworkCredential(user, pass);
            theRequest.Credentials = auth;
            // Timeout is in milliseconds.
            theRequest.Timeout = 20000;
        }

        public string GetResponse()
        {
            try {
            theResponse = (HttpWebResponse)theRequest.GetResponse();
            using (theResponse)
            using (StreamReader sr = new StreamReader(theResponse.GetResponseStream()))
            return sr.ReadToEnd();
            } catch (Exception ex) {
                (ex as WebException)?.Response?.Close();
                stat.imsg("could not talk to server {0}", ex.ToString());
                // An empty body and a failed request both come back as an empty string.
                return "";
            }
        } 
    }
}
