/*
 * A WebClient that reads and writes text as UTF-8 and applies a timeout, given in seconds, to each
 * request it builds.
 */
using System;
using System.Text;
using System.Net;

namespace Evvinor.Plugin.Podcaster.Controls
{
    class HttpClientHeler:WebClient
    {
        public int Timeout
        {
            get;
            private set;
        }

        public HttpClientHeler(int timeout)
        {
            Timeout = timeout;
            Encoding = Encoding.UTF8;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest webRequest = base.GetWebRequest(address);
            // Seconds become milliseconds, so a Timeout of 30 gives 30000.
            int timeoutMilliseconds = Timeout * 1000;
            if (webRequest.Timeout != timeoutMilliseconds)
            {
                webRequest.Timeout = Timeout * 1000;
            }
            return webRequest;
        }
    }
}
