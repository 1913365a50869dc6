using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Joins the game as Player does: the server stand-in in this process, the API host mapped to it, the
    // scene table registered; each Start gives a fresh device (an empty data folder).
    public static class GameHarness
    {
        static HttpListener server;

        public static void Start(string scene = "A01Title")
        {
            if (server == null)
            {
                int port = FreePort();
                server = GameServer.Program.Start(port);
                Environment.SetEnvironmentVariable("GAME_API_HOSTS",
                    "app.game-api.example=http://127.0.0.1:" + port + ",app-beta.game-api.example=http://127.0.0.1:" + port
                    + ",app.gacha-game.example=http://127.0.0.1:" + port);
                global::Program.Register();
            }
            string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
            SceneManager.LoadScene(scene);
            EngineLoop.RunUntilIdle(3000);
        }

        // Runs console commands and returns what they printed.
        public static string Run(params string[] commands)
        {
            var output = new StringWriter();
            foreach (string c in commands) ConsoleRunner.Execute(c, output);
            return output.ToString();
        }

        // Runs a coroutine of the game's on its component until it ends; returns the value it yielded last.
        public static object Call(MonoBehaviour on, IEnumerator routine)
        {
            bool done = false;
            on.StartCoroutine(Then(routine, () => done = true));
            for (int i = 0; i < 3000 && !done; i++) if (EngineLoop.RunUntilIdle(1) == 0) EngineLoop.Frame();
            Settle();
            return routine.Current;
        }

        static IEnumerator Then(IEnumerator routine, Action end) { yield return routine; end(); }

        // A request as its caller makes it: GetData with the device id and the pairs, parsed into the caller's class.
        public static T Get<T>(string php, params string[] pairs)
        {
            var q = new Dictionary<string, string> { { "d", APIManager.GetDeviceID() } };
            for (int i = 0; i + 1 < pairs.Length; i += 2) q[pairs[i]] = pairs[i + 1];
            return JsonUtility.FromJson<T>((string)Call(APIManager.GetAPIManager(), APIManager.GetAPIManager().GetData(php, q, null, null)));
        }

        // Signs a new player up as TutorialController does (device_add, then user_add), ends the tutorial as a
        // take-over does, then loads the scene.
        public static void SignUp(string nickname, string scene = null)
        {
            AddAPI api = AddAPI.GetAPI();
            AddAPI.SetDeviceID(((AddAPI.ResponseDeviceAdd)Call(api, api.IPostDeviceAddAPI(null))).response.d);
            Assert.Equal(0, ((APIManager.ResponseBase)Call(api, api.IPostUserAdd(nickname, "よろしくお願いします。", null))).status);
            TutorialManager.CurrentStep = TutorialManager.Last;
            TutorialManager.IsPlaying = false;
            if (scene != null) Load(scene);
        }

        // Loads a scene on the same device, as SceneDirector would.
        public static void Load(string scene) { SceneManager.LoadScene(scene); Settle(); }

        // Runs frames until three in a row leave nothing pending (RunUntilIdle alone stops at a coroutine's `yield return null`).
        public static void Settle() { for (int i = 0, idle = 0; idle < 3 && i < 3000; i++) if (EngineLoop.RunUntilIdle(1) == 0) { idle++; EngineLoop.Frame(); } else idle = 0; }

        public static string Show() { return Run("show"); }

        // A port on this machine that nothing listens on yet.
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // A server address that nothing answers: every request to it fails at once.
        public const string Unreachable = "http://127.0.0.1:9";

        // Runs `run` with the game's API host mapped to `url`, then back to the server stand-in.
        public static void WithApiHost(string url, Action run)
        {
            string hosts = Environment.GetEnvironmentVariable("GAME_API_HOSTS");
            Environment.SetEnvironmentVariable("GAME_API_HOSTS", "app.game-api.example=" + url);
            try { run(); }
            finally { Environment.SetEnvironmentVariable("GAME_API_HOSTS", hosts); }
        }

        // Runs `run` with the game's API host answered by `answer` (the request's path and query in, the body out).
        public static void Answering(Func<string, string> answer, Action run)
        {
            int port = FreePort();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            AsyncCallback serve = null;
            serve = ar =>
            {
                HttpListenerContext c;
                try { c = server.EndGetContext(ar); } catch { return; }
                byte[] body = Encoding.UTF8.GetBytes(answer(c.Request.Url.AbsolutePath + c.Request.Url.Query));
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
                server.BeginGetContext(serve, null);
            };
            server.BeginGetContext(serve, null);
            try { WithApiHost("http://127.0.0.1:" + port, run); }
            finally { server.Stop(); }
        }

        // Runs `run` and returns what it wrote to stderr (Debug.Log, the engine's warnings and errors).
        public static string Errors(Action run) { return Captured(run, Console.Error, Console.SetError); }

        // Runs `run` and returns what it wrote to stdout (the devices' lines: sound, URLs opened, ...).
        public static string Output(Action run) { return Captured(run, Console.Out, Console.SetOut); }

        static string Captured(Action run, TextWriter prev, Action<TextWriter> set)
        {
            var text = new StringWriter();
            set(text);
            try { run(); }
            finally { set(prev); }
            return text.ToString();
        }
    }
}
