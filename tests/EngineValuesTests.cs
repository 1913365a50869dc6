using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    // These tests change process-wide settings (GAME_DATA_DIR, GAME_API_HOSTS), so they share the engine's collection.
    [Collection("Engine")]
    public class EngineValuesTests
    {
        [Serializable]
        public class Bag
        {
            public List<PresentController.Present> items;
            public int[] counts;
        }

        [Fact]
        public void JsonUtility_ReadsTheGamesNestedClassesAndArrays_RoundTripsLists_AndRejectsNonJson()
        {
            var gift = JsonUtility.FromJson<PresentController.GiftReceiveAll>(
                "{\"status\":0,\"extra\":[1,{}],\"response\":{\"me\":{\"heart\":7,\"exp_curve\":{}},\"received\":[{\"id\":3,\"name\":\"\\u30cf\\u30fc\\u30c8\"}],\"overflow\":1}}");
            Assert.Equal(7, gift.response.me.heart);
            Assert.Equal("ハート", gift.response.received[0].name);
            Assert.Equal(1, gift.response.overflow);
            Assert.Null(gift.message);

            var bag = new Bag { items = new List<PresentController.Present> { new PresentController.Present { id = 5, name = "a\"b" } }, counts = new[] { 1, 2 } };
            string json = JsonUtility.ToJson(bag);
            Assert.Equal("{\"items\":[{\"id\":5,\"file_id_icon\":0,\"name\":\"a\\\"b\",\"description\":\"\",\"quantity\":0,\"date\":\"\"}],\"counts\":[1,2]}", json);
            Bag back = JsonUtility.FromJson<Bag>(json);
            Assert.Equal("a\"b", back.items[0].name);
            Assert.Equal(new[] { 1, 2 }, back.counts);

            Assert.Throws<ArgumentException>(() => JsonUtility.FromJson<APIManager.ResponseBase>("<html>502 Bad Gateway</html>"));
            Assert.Throws<ArgumentException>(() => JsonUtility.FromJson<APIManager.ResponseBase>("{\"status\":0,"));
        }

        [Fact]
        public void PlayerPrefs_DeviceIdSurvivesARestart_InItsDataFolder()
        {
            string before = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
            string a = Directory.CreateTempSubdirectory("prefs-a").FullName, b = Directory.CreateTempSubdirectory("prefs-b").FullName;
            try
            {
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", a);
                PlayerPrefs.SetString("DEVICE_ID", "dev-123");
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", b);
                Assert.Equal("", APIManager.GetDeviceID());
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", a);   // read back from a's file
                Assert.Equal("dev-123", APIManager.GetDeviceID());
                Assert.StartsWith(a, Application.persistentDataPath);
            }
            finally { Environment.SetEnvironmentVariable("GAME_DATA_DIR", before); }
        }

        [Fact]
        public void Web_SendsTheGamesApiHostToTheMappedLocalServer_AndReadsPngSize()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            string seen = null;
            new Thread(() =>
            {
                for (int n = 0; n < 2; n++)
                {
                    HttpListenerContext c = server.GetContext();
                    string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                    seen += c.Request.HttpMethod + " " + c.Request.Url.PathAndQuery + " " + body + "\n";
                    byte[] reply = c.Request.Url.AbsolutePath.EndsWith("file.php") ? new Texture2D(40, 30).EncodeToPNG() : Encoding.UTF8.GetBytes("{\"status\":0}");
                    c.Response.OutputStream.Write(reply, 0, reply.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            string before = Environment.GetEnvironmentVariable("GAME_API_HOSTS");
            try
            {
                Environment.SetEnvironmentVariable("GAME_API_HOSTS", "app.game-api.example=http://127.0.0.1:" + port);
                var form = new WWWForm();
                form.AddField("d", "x y");
                var www = new WWW(APIManager.GetBaseURL() + "user_add.php?a=1", form);
                UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(APIManager.GetBaseURL() + "file.php?id=2");
                uwr.SendWebRequest();
                for (int i = 0; i < 1000 && (!www.isDone || !uwr.isDone); i++) Thread.Sleep(10);
                Assert.Null(www.error);
                Assert.Equal("{\"status\":0}", www.text);
                Assert.Contains("POST /api/2/user_add.php?a=1 d=x%20y\n", seen);
                Texture2D tex = DownloadHandlerTexture.GetContent(uwr);
                Assert.Equal(new[] { 40, 30 }, new[] { tex.width, tex.height });
            }
            finally { Environment.SetEnvironmentVariable("GAME_API_HOSTS", before); server.Stop(); }
        }
    }
}
