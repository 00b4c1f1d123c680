/*
 * Extends WebClient so every request it creates gets a timeout given in seconds and so string
 * transfers use UTF-8.
 */
using System;
using System.Net;
using System.Text;

namespace Evvinor.Plugin.Podcaster.ViewModel
{
    /// <summary>
    ///    WebClient with Timeout Setting
    /// </summary>
    class HttpClientHeler : WebClient
    {
        /// <summary>
        /// Held in seconds and converted to milliseconds for each request.
        /// </summary>
        public int Timeout { get; private set; }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="timeout">Timeout 시간(단위:초)</param>
        public HttpClientHeler(int timeout)
        {
            Timeout = timeout;
            Encoding = Encoding.UTF8;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // WebRequest.Timeout is in milliseconds, so a timeout of 30 becomes 30000.
            int timeoutMilliseconds = Timeout * 1000;
            if (request.Timeout != timeoutMilliseconds)
            {
                request.Timeout = Timeout * 1000;
            }
            return request;
        }
    }
}
