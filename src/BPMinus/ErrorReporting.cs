/*
 * Sends an error report to a fixed web endpoint as a URL-encoded form POST and returns whether the
 * server acknowledged it. The message is prefixed with the executing assembly's version and
 * escaped into a single ErrorMessage field. The reply body is then compared with an exact
 * acknowledgement string. Any exception along the way yields false instead of propagating.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Reflection;

namespace BPMinus{

    public static class ErrorReporting
    {
        private static readonly string webReportUrl = @"http://errorreports.example/reportError.php";

        public static bool PostErrorData(string errorMessage)
        {
            errorMessage = string.Format("Version: {0}\r\n{1}", Assembly.GetExecutingAssembly().GetName().Version, errorMessage);

            bool success = false;
            try
            {

                // The system proxy carries the current user's default credentials.
                IWebProxy proxy = WebRequest.GetSystemWebProxy();
                proxy.Credentials = CredentialCache.DefaultCredentials;

                string postData = string.Format(@"&ErrorMessage={0}", Uri.EscapeDataString(errorMessage));

                WebRequest req = WebRequest.Create(webReportUrl);
                req.Proxy = proxy;
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";

                byte[] bytes = Encoding.UTF8.GetBytes(postData);
                // The length is the UTF-8 byte count, not the string length, and must be set
                // before the request stream is opened.
                req.ContentLength = bytes.Length;
                Stream reqStream = req.GetRequestStream();
                reqStream.Write(bytes, 0, bytes.Length);
                reqStream.Close();

                WebResponse response = req.GetResponse();
                Stream responseStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(responseStream);
                string reply = reader.ReadToEnd();

                // The match is exact and case-sensitive, so any other reply, even with trailing
                // whitespace, leaves success false.
                if (reply == "Success")
                {
                    success = true;
                }
                reader.Close();

                responseStream.Close();
                response.Close();

            }
            catch
            {
                return false;
            }
            return success;
        }
    }
}
