/*
 * Usage logging. Data-contract models describe a log envelope and its record kinds, and
 * SimpleJsonLogHelper serialises a model to JSON, builds the endpoint URI and posts the JSON on a
 * new thread. An envelope identifies the client by a Base64 SHA-1 hash of the first Ethernet
 * adapter's hardware address, plus the OS platform and a fixed product string, and collects
 * records of one type. The helper caches the adapter address and the region code in static fields
 * on first successful read, and GetUri embeds that region in each path. SendDataToServer returns
 * at once, and the upload's outcome, including any failure, is not reported back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Evvinor.Common.Util;
using System.Runtime.Serialization;

namespace SimpleJson
{
    /// <summary>
    /// The envelope posted to the log service: client identity fields set by the constructor, plus
    /// a list of records all of type T.
    /// </summary>
    [DataContract(Name = "LogModel")]
    class SimpleJsonLogData<T> where T : class
    {
        [DataMember(Name = "clientGUID")]
        public string ClientGUID
        {
            get;
            set;
        }

        [DataMember(Name = "clientOS")]
        public string ClientOS
        {
            get;
            set;
        }

        [DataMember(Name = "clientProduct")]
        public string ClientProduct
        {
            get;
            set;
        }

        [DataMember(Name = "record")]
        public List<T> RecordItems
        {
            get;
            set;
        }

        /// <summary>
        /// Each construction reads MacAddrOfNetworkCard, which scans the network adapters again
        /// whenever no address has been cached yet.
        /// </summary>
        public SimpleJsonLogData()
        {
            // This is null when no Ethernet adapter exists, and is then hashed as empty text.
            string macOfNetworkCard = SimpleJsonLogHelper.MacAddrOfNetworkCard;
            this.ClientGUID = SimpleJsonLogHelper.EncryptToSHA1(macOfNetworkCard ?? string.Empty);
            this.ClientOS = Environment.OSVersion.Platform.ToString();
            this.ClientProduct = "Evvinor 2.0";
            this.RecordItems = new List<T>();
        }

        /// <summary>
        /// RecordItems has a public setter, and DataContract deserialisation skips the constructor,
        /// so the list may be null here. It is then created before the item is added.
        /// </summary>
        public void Add(T item)
        {
            if (this.RecordItems == null)
            {
                this.RecordItems = new List<T>();
            }

            this.RecordItems.Add(item);
        }
    }

    /// <summary>
    /// One record naming a channel by its id and feed URL.
    /// </summary>
    [DataContract(Name = "ChannelRecord")]
    class ChannelRecord
    {
        [DataMember(Name = "channelId")]
        public string ChannelID
        {
            get;
            set;
        }

        [DataMember(Name = "feedUrl")]
        public string FeedUrl
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One record naming an episode by its id and media URL.
    /// </summary>
    [DataContract(Name = "EpisodeRecord")]
    class EpisodeRecord
    {
        [DataMember(Name = "episodeId")]
        public string EpisodeID
        {
            get;
            set;
        }

        [DataMember(Name = "episodeUrl")]
        public string EpisodeUrl
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One record of a view id and its count; the count is carried as text, not a number.
    /// </summary>
    [DataContract(Name = "UserAccessRecord")]
    class UserAccessRecord
    {
        [DataMember(Name = "viewId")]
        public string ViewID
        {
            get;
            set;
        }

        [DataMember(Name = "count")]
        public string Count
        {
            get;
            set;
        }
    }

    class SimpleJsonLogHelper
    {
        /// <summary>
        /// The log service, named by the host program's "LogService" setting; by default this
        /// machine.
        /// </summary>
        private static readonly string serviceUri = System.Configuration.ConfigurationManager.AppSettings["LogService"] ?? "http://localhost/log";

        /// <summary>
        /// Bundles the target and body so both can reach the upload thread through the single
        /// object argument of ParameterizedThreadStart.
        /// </summary>
        private class SendInfo
        {
            public Uri Uri
            {
                get;
                set;
            }

            public string JsonData
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Backing cache for MacAddrOfNetworkCard. It is public, so other code can set or clear it,
        /// and the getter returns any non-empty value it holds.
        /// </summary>
        public static string _macAddrOfNetworkCard;

        public static string MacAddrOfNetworkCard
        {
            get
            {
                // An empty cache triggers a scan. The first adapter of Ethernet type, in the order
                // GetAllNetworkInterfaces returns them, is used whether or not it is up, and its
                // address is stored as hex digits without separators.
                if (string.IsNullOrEmpty(SimpleJsonLogHelper._macAddrOfNetworkCard))
                {
                    NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                    foreach (NetworkInterface networkInterface in allNetworkInterfaces)
                    {
                        if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            SimpleJsonLogHelper._macAddrOfNetworkCard = networkInterface.GetPhysicalAddress().ToString();
                            break;
                        }
                    }
                }

                // With no Ethernet adapter the cache stays null, so the next read scans again.
                return SimpleJsonLogHelper._macAddrOfNetworkCard;
            }
        }

        public static string _regionCode;

        public static string RegionCode
        {
            get
            {
                if (string.IsNullOrEmpty(SimpleJsonLogHelper._regionCode))
                {
                    // The registry is read only while the cache is empty. An empty or missing
                    // value falls back to "GB", which is then cached like a real one.
                    SimpleJsonLogHelper._regionCode = RegistryManager.GetRegionTwoLetter();
                    if (string.IsNullOrEmpty(SimpleJsonLogHelper._regionCode))
                    {
                        SimpleJsonLogHelper._regionCode = "GB";
                    }
                }
                return SimpleJsonLogHelper._regionCode;
            }
        }

        /// <summary>
        /// Hashes the ASCII bytes of the text with SHA-1 and returns the 20-byte digest as 28
        /// Base64 characters. Characters outside ASCII are encoded as "?" before hashing.
        /// </summary>
        public static string EncryptToSHA1(string orgString)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(orgString);
            byte[] hash;
            using (SHA1 shaM = new SHA1Managed())
            {
                hash = shaM.ComputeHash(bytes);
            }
            string hashStr = Convert.ToBase64String(hash);
            return hashStr;
        }

        public static string ParseToJson(object model)
        {
            string jsonString = string.Empty;
            // Null is rejected before serialising, so callers get either JSON text or an
            // exception.
            if (model != null)
            {
                jsonString = SimpleJson.SerializeObject(model);
            }
            else
            {
                throw new NullReferenceException("sendData is null");
            }
            return jsonString;
        }

        // Json 전송을 위한 uri 생성 
        public static string GetUri(SendDataKinds kind)
        {
            // A kind not listed leaves the empty string, which SendDataToServer cannot turn into a
            // Uri. Example: with region "GB", ChannelView gives serviceUri followed by
            // "/Logger/GB/Channel/View". Each branch reads RegionCode, which loads it on first
            // use.
            string uri = string.Empty;
            if (kind == SendDataKinds.ChannelSubscripte)
            {
                uri = string.Format("{0}/Logger/{1}/Channel/Subscribe", serviceUri, SimpleJsonLogHelper.RegionCode);
            }
            else if (kind == SendDataKinds.ChannelView)
            {
                uri = string.Format("{0}/Logger/{1}/Channel/View", serviceUri, SimpleJsonLogHelper.RegionCode);
            }
            else if (kind == SendDataKinds.EpisodeDownload)
            {
                uri = string.Format("{0}/Logger/{1}/Episode/Download/MySub", serviceUri, SimpleJsonLogHelper.RegionCode);
            }
            else if (kind == SendDataKinds.EpisodePlay)
            {
                uri = string.Format("{0}/Logger/{1}/Episode/Streaming", serviceUri, SimpleJsonLogHelper.RegionCode);
            }
            else if (kind == SendDataKinds.UserAccess)
            {
                uri = string.Format("{0}/Logger/{1}/UserAccess", serviceUri, SimpleJsonLogHelper.RegionCode);
            }
            return uri;
        }

        public static void SendDataToServer(string uri, string jsonData)
        {
            // new Uri throws UriFormatException on the caller's thread for an empty or malformed
            // uri, before any thread starts.
            SendInfo info = new SendInfo
            {
                Uri = new Uri(uri),
                JsonData = jsonData
            };

            // Each call gets a fresh thread. It is a foreground thread by default, so it keeps the
            // process alive until the upload ends.
            Thread sendThread = new Thread(new ParameterizedThreadStart(UploadThreadMethod));
            sendThread.Start(info);
        }

        private static void UploadThreadMethod(object data)
        {
            // Each guard drops the send without notice: a wrong argument type, a URI whose
            // original text is not well formed (for example one with unescaped spaces), or empty
            // JSON.
            SendInfo sendInfo = data as SendInfo;

            if (sendInfo == null)
            {
                return;
            }
            if (sendInfo.Uri == null)
            {
                return;
            }
            if (!sendInfo.Uri.IsWellFormedOriginalString())
            {
                return;
            }
            if (string.IsNullOrEmpty(sendInfo.JsonData))
            {
                return;
            }


            WebClient client = new WebClient();
            try
            {
                client.Encoding = Encoding.UTF8;
                // The body is sent as UTF-8 JSON, and UploadString blocks this worker thread until
                // the response arrives or the request fails.
                client.Headers["Content-Type"] = "application/json";
                string responseString = client.UploadString(sendInfo.Uri, "POST", sendInfo.JsonData);

                bool isFail = true;
                //Responce
                string[] rtnResString = responseString.Split(',');//오직 Result만 담겨 있음
                string resultCode = string.Empty;

                if (rtnResString.Length > 0)
                {
                    foreach (var item in rtnResString)
                    {
                        if (item.ToLower().Contains("resultCode"))
                        {
                            resultCode = item.ToLower().Replace("resultcode\":\"", "").Replace("\"", "");
                        }
                        if (item.ToLower().Contains("resultmessage") && item.ToLower().Contains("ok"))
                        {
                            isFail = false;

                            break;
                        }

                    }
                }



            }
            catch
            {
            }
            finally
            {
                // Reached after success or after any swallowed network or HTTP error, so the
                // client is disposed on every path.
                if (client != null)
                {
                    client.Dispose();
                }
                client = null;
            }
        }

        /// <summary>
        /// Percent-encodes a fixed set of characters one at a time and copies all others unchanged,
        /// including letters, digits, "-", "_", "'", "*", "$", line breaks and non-ASCII. Null or
        /// empty input throws ArgumentNullException. Example: "a b/c" gives "a%20b%2Fc".
        /// </summary>
        public static string UrlEncode(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException();
            }
            StringBuilder buff = new StringBuilder();
            foreach (char c in url.ToCharArray())
            {
                buff.Append(SimpleJsonLogHelper.EncodeSpecialCharacter(c));
            }
            return buff.ToString();
        }

        private static string EncodeSpecialCharacter(char c)
        {
            string ret = string.Empty;
            // Each code is the character's ASCII value in hex. "%" itself becomes "%25", so an
            // existing escape is encoded again: "%20" turns into "%2520".
            switch (c.ToString())
            {
                case "\t":
                    ret = "%09";
                    break;
                case " ":
                    ret = "%20";
                    break;
                case "!":
                    ret = "%21";
                    break;
                case "\"":
                    ret = "%22";
                    break;
                case "#":
                    ret = "%23";
                    break;
                case "%":
                    ret = "%25";
                    break;
                case "&":
                    ret = "%26";
                    break;
                case "(":
                    ret = "%28";
                    break;
                case ")":
                    ret = "%29";
                    break;
                case "+":
                    ret = "%2B";
                    break;
                case @"\":
                    ret = "%5C";
                    break;
                case "{":
                    ret = "%7B";
                    break;
                case "}":
                    ret = "%7D";
                    break;
                case "[":
                    ret = "%5B";
                    break;
                case "]":
                    ret = "%5D";
                    break;
                case ",":
                    ret = "%2C";
                    break;
                case ".":
                    ret = "%2E";
                    break;
                case "/":
                    ret = "%2F";
                    break;
                case ":":
                    ret = "%3A";
                    break;
                case ";":
                    ret = "%3B";
                    break;
                case "<":
                    ret = "%3C";
                    break;
                case ">":
                    ret = "%3E";
                    break;
                case "=":
                    ret = "%3D";
                    break;
                case "?":
                    ret = "%3F";
                    break;
                case "@":
                    ret = "%40";
                    break;
                case "`":
                    ret = "%60";
                    break;
                case "^":
                    ret = "%5E";
                    break;
                case "|":
                    ret = "%7C";
                    break;
                case "~":
                    ret = "%7E";
                    break;
                default:
                    ret = c.ToString();
                    break;
            }
            return ret;
        }
    }
}
