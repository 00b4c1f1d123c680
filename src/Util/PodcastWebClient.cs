/*
 * Adds per-request credentials to WebClient. A credential stored for the exact URL wins and is
 * copied into CurrentFileCredID and CurrentFileCredPW. Otherwise the pair set after a prompt is
 * used, and failing both, the default credentials apply. Every request also carries a fixed
 * browser user agent.
 */
using System;
using System.Net;

namespace Evvinor.Plugin.Podcaster.Util
{
	internal class PodcastWebClient : WebClient
	{
		public string CurrentFileCredID { get; set; }

		public string CurrentFileCredPW { get; set; }

		protected override WebRequest GetWebRequest(Uri address)
		{
			ICredentials credentials = CredentialCache.DefaultCredentials;
			CredManager.CredInfo credInfo;
			if ((credInfo = CredManager.Instance.GetCredInfo(address.ToString())) != null)
			{
				credentials = new NetworkCredential(credInfo.UserID, credInfo.UserPW);
				CurrentFileCredID = credInfo.UserID;
				CurrentFileCredPW = credInfo.UserPW;
			}
			else if (!string.IsNullOrEmpty(CurrentFileCredID) && !string.IsNullOrEmpty(CurrentFileCredPW))
			{
				credentials = new NetworkCredential(CurrentFileCredID, CurrentFileCredPW);
			}
			// The cast requires the base request to be an HttpWebRequest, as for http and https
			// addresses.
			HttpWebRequest httpWebRequest = (HttpWebRequest)base.GetWebRequest(address);
			httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.1; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; .NET4.0C; MS-RTC LM 8; Tablet PC 2.0)";
			httpWebRequest.Credentials = credentials;
			return httpWebRequest;
		}
	}
}
