/*
 * Checks the usage-log helpers: the JSON built for a UserAccessRecord carries the hashed client
 * id, the product name and the record under their wire names, and SendDataToServer posts the given
 * JSON to the given URL.
 */
using System;
using System.IO;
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
            // Setting the network card address directly makes the hashed client id the same on
            // every machine.
            SimpleJsonLogHelper._macAddrOfNetworkCard = "001122334455";
            SimpleJsonLogData<UserAccessRecord> data = new SimpleJsonLogData<UserAccessRecord>();
            data.Add(new UserAccessRecord() { ViewID = "VIEW_SUBSCRIBE", Count = "1" });

            string json = SimpleJsonLogHelper.ParseToJson(data);

            // The JSON serializer writes "/" as "\/", so any slash in the hash is escaped the same
            // way in the expected text.
            Assert.Contains("\"clientGUID\":\"" + SimpleJsonLogHelper.EncryptToSHA1("001122334455").Replace("/", "\\/") + "\"", json);
            Assert.Contains("\"clientProduct\":\"Evvinor 2.0\"", json);
            // The record's fields appear in alphabetical order of their wire names, count before
            // viewId.
            Assert.Contains("\"record\":[{\"count\":\"1\",\"viewId\":\"VIEW_SUBSCRIBE\"}]", json);
        }

        [Fact]
        public async Task SendDataToServerPostsTheJson()
        {
            // Filled from the server thread with the method, path, content type and body of the
            // first request.
            TaskCompletionSource<Tuple<string, string, string, string>> received = new TaskCompletionSource<Tuple<string, string, string, string>>();
            using (TestServer server = new TestServer(context =>
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                received.TrySetResult(Tuple.Create(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.ContentType, body));
                return string.Empty;
            }))
            {
                SimpleJsonLogHelper.SendDataToServer(server.Url + "Logger/GB/UserAccess", "{\"record\":[]}");

                // The request is awaited for up to 10 seconds rather than assumed to have arrived
                // when the send call returns.
                Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(10000)));
                Tuple<string, string, string, string> request = await received.Task;
                Assert.Equal("POST", request.Item1);
                Assert.Equal("/Logger/GB/UserAccess", request.Item2);
                Assert.StartsWith("application/json", request.Item3);
                Assert.Equal("{\"record\":[]}", request.Item4);
            }
        }
    }
}
