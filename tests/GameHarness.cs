using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                server = GameServer.Program.Start(port);
                Environment.SetEnvironmentVariable("GAME_API_HOSTS",
                    "app.game-api.example=http://127.0.0.1:" + port + ",app-beta.game-api.example=http://127.0.0.1:" + port);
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

        public static string Show() { return Run("show"); }
    }
}
