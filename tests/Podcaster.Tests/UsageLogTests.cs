using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using SimpleJson;
using Xunit;

namespace Podcaster.Tests
{
    public class UsageLogTests
    {
        [Fact]
        public void UserAccessRecordIsWrittenWithTheServiceNames()
        {
            SimpleJsonLogHelper._macAddrOfNetworkCard = "001122334455";
            SimpleJsonLogData<UserAccessRecord> data = new SimpleJsonLogData<UserAccessRecord>();
            data.Add(new UserAccessRecord() { ViewID = "VIEW_SUBSCRIBE", Count = "1" });

            string json = SimpleJsonLogHelper.ParseToJson(data);

            Assert.Contains("\"clientGUID\":\"" + SimpleJsonLogHelper.EncryptToSHA1("001122334455").Replace("/", "\\/") + "\"", json);
            Assert.Contains("\"clientProduct\":\"Evvinor 2.0\"", json);
            Assert.Contains("\"record\":[{\"count\":\"1\",\"viewId\":\"VIEW_SUBSCRIBE\"}]", json);
        }

        [Fact]
        public async Task SendDataToServerPostsTheJson()
        {
            int port = FreePort();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Task<HttpListenerContext> received = listener.GetContextAsync();

                SimpleJsonLogHelper.SendDataToServer("http://127.0.0.1:" + port + "/Logger/GB/UserAccess", "{\"record\":[]}");

                Assert.Same(received, await Task.WhenAny(received, Task.Delay(10000)));
                HttpListenerContext context = await received;
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();

                Assert.Equal("POST", context.Request.HttpMethod);
                Assert.Equal("/Logger/GB/UserAccess", context.Request.Url.AbsolutePath);
                Assert.StartsWith("application/json", context.Request.ContentType);
                Assert.Equal("{\"record\":[]}", body);
            }
        }

        internal static int FreePort()
        {
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
