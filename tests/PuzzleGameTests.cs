using System;
using System.Linq;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    // The puzzle scene as Player's table builds it, on a start response that the preparation screen would have fetched.
    [Collection("Engine")]
    public class PuzzleGameTests
    {
        // 7x6 board, groups of 3; cell 1 scores 10 (+bonus per extra cell); cell 2 has weight 0.
        static PuzzleGameController Play(int tap, int bonus, string puzzle)
        {
            Program.Register();
            PuzzleDataController pdc = PuzzleDataController.GetController();
            string avatars = string.Join(",", Enumerable.Range(1, 6).Select(c => "{\"avatar_category_id\":" + c + "}"));
            pdc.result_PuzzleStart = JsonUtility.FromJson<PuzzleDataController.PuzzleStartAPI>("{\"status\":0,\"response\":{\"session\":\"s1\",\"puzzle\":{\"tap\":" + tap
                + ",\"cell_variety\":6,\"cell_combination\":3" + puzzle + "},\"puzzle_cell\":[{\"puzzle_cell_id\":1,\"probability\":10,\"score\":10,\"bonus\":" + bonus
                + "},{\"puzzle_cell_id\":2,\"probability\":0,\"score\":10}],\"avatar\":[" + avatars + "],\"serif\":[]}}");
            pdc.result_PuzzleStart.response.user_deck = new AvatarAPI.UserDeck();
            pdc.result_PuzzlePrepare = JsonUtility.FromJson<PuzzlePreparationController.PuzzlePrepare>("{\"response\":{\"avatar\":[],\"user_avatar\":[],\"avatar_layer\":[],\"avatar_rank\":[]}}");
            PuzzleDataController.supportItem = new PuzzleDataController.AvatarEffect();
            SceneManager.LoadScene("D03PuzzleGameScene");
            EngineLoop.Frame();
            PuzzleGameController gc = GameObject.Find("PuzzleGameController").GetComponent<PuzzleGameController>();
            for (int i = 0; i < 300 && !gc.isGameActive; i++) EngineLoop.Frame();
            Assert.True(gc.isGameActive);
            return gc;
        }

        [Fact]
        public void TapRemovesTheConnectedGroupScoresItAndRefills()
        {
            PuzzleGameController gc = Play(20, 2, "");
            for (int r = 0; r < gc.maxrow; r++) for (int c = 0; c < gc.maxcol; c++) Assert.Equal(1, gc.GetCell(r, c).attribute_id);
            gc.GetCell(0, 0).ChangeCellAttribute(2);
            gc.OnClickCell(gc.GetCell(0, 0));
            Assert.Equal(20, PuzzleGameController.remainTapCount);
            Assert.Equal(0, gc.score);

            gc.OnClickCell(gc.GetCell(6, 5));
            Assert.Equal(19, PuzzleGameController.remainTapCount);
            Assert.Equal(41, gc.deletecell[1]);
            Assert.Equal(41 * (10 + 2 * 40), gc.score);
            Assert.Equal(2, gc.GetCell(6, 0).attribute_id);
            Assert.Equal(1, gc.GetCell(0, 0).attribute_id);
        }

        [Fact]
        public void ATapWithinTheChainTimeRaisesTheChainAndItsRatio()
        {
            PuzzleGameController gc = Play(20, 0, ",\"chain_threshold\":5,\"chain_ratio_low\":0.5");
            gc.OnClickCell(gc.GetCell(0, 0));
            gc.OnClickCell(gc.GetCell(0, 0));
            Assert.Equal(2, gc.chain);
            Assert.Equal(420 + 630, gc.score);
            for (int i = 0; i < 5.2f / EngineLoop.frameTime; i++) EngineLoop.Frame();
            gc.OnClickCell(gc.GetCell(0, 0));
            Assert.Equal(1, gc.chain);
            Assert.Equal(2, gc.maxchain);
        }

        [Fact]
        public void SpentTapsEndTheGameAndSendPuzzleEndWithTheCounts()
        {
            string query = null, hosts = Environment.GetEnvironmentVariable("GAME_API_HOSTS");
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:18731/");
            server.Start();
            server.BeginGetContext(ar =>
            {
                HttpListenerContext c = server.EndGetContext(ar);
                query = c.Request.Url.AbsolutePath + c.Request.Url.Query;
                byte[] body = Encoding.UTF8.GetBytes("{\"status\":5,\"message\":\"\",\"response\":{}}");
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }, null);
            Environment.SetEnvironmentVariable("GAME_API_HOSTS", "app.game-api.example=http://127.0.0.1:18731");
            try
            {
                PuzzleGameController gc = Play(1, 0, "");
                gc.OnClickCell(gc.GetCell(0, 0));
                EngineLoop.RunUntilIdle(300);
                Assert.False(gc.isGameActive);
                gc.OnClickCell(gc.GetCell(0, 0));
                Assert.Equal(420, gc.score);
                Assert.StartsWith("/api/2/puzzle_end.php?", query);
                foreach (string kv in new[] { "session=s1", "score=420", "treasure=0", "chain=1", "cell=42", "cell_1=42", "cell_2=0", "skill_pt_5=0" }) Assert.Contains("&" + kv + "&", query + "&");
            }
            finally
            {
                server.Stop();
                Environment.SetEnvironmentVariable("GAME_API_HOSTS", hosts);
            }
        }

        [Fact]
        public void ScratchPe()
        {
            var err = new System.IO.StreamWriter("/tmp/pe-err.txt") { AutoFlush = true }; Console.SetError(err);
            GameHarness.Start();
            GameHarness.SignUp("pe", "DPuzzle");
            var o = new System.Text.StringBuilder();
            Action<string> R = l => { o.AppendLine("> " + l); o.Append(GameHarness.Run(l)); System.IO.File.WriteAllText("/tmp/pe-out.txt", o.ToString()); };
            R("click Canvas/D01b/Map/Contents/ゆめの教室/Background/はじめてのパズル");
            R("call PuzzlePreparationController.OnClickClinicStart");
            R("wait");
            R("show");
            var gc = GameObject.Find("PuzzleGameController").GetComponent<PuzzleGameController>();
            int lone = 0, groups = 0;
            for (int k = 0; k < 200 && PuzzleGameController.remainTapCount > 0; k++)
            {
                var cell = gc.GetCell(UnityEngine.Random.Range(0, 7), UnityEngine.Random.Range(0, 6));
                int before = PuzzleGameController.remainTapCount;
                string name = cell.name;
                o.AppendLine("# skills " + gc.skillcount + " staging " + PuzzleGameStagingController.isSkillStaging + " tap " + name + " attr " + cell.attribute_id + " score " + gc.score + " taps " + before + " gauges " + string.Join(",", gc.skillGauges.Select(g => g.value.ToString("0.00"))));
                if (before == PuzzleGameController.remainTapCount) { }
                GameHarness.Run("click PuzzleGameController/board/" + name);
                if (before == PuzzleGameController.remainTapCount) { if (lone++ < 2) R("show"); }
                else if (groups++ < 2) R("show");
            }
            R("wait");
            R("show");
            R("call PuzzleResultCanvasController.OnClickResult1End");
            R("call PuzzleResultCanvasController.OnClickResult2End");
            R("wait");
            R("show");
            R("click ResultCanvas/Result/rectTransform_Result3/Modal/Button_Retry");
            R("wait");
            R("show");
            R("click Canvas/D01b/Map/Contents/ゆめの教室/Background/はじめてのパズル");
            R("call PuzzlePreparationController.OnClickClinicStart");
            R("wait");
            R("call MenuWindowController.OnClickEnd");
            R("wait");
            R("show");
        }
    }
}
