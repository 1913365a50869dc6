/*
 * Drives the puzzle scene from a hand-built start response and checks its rules: taps clear
 * connected groups, scoring with bonus and chain ratio, falling cells and refill, the end request
 * once taps run out, skill cut-ins, banners and a random change skill. Play puts the shared
 * PuzzleDataController state in place before it loads the scene, then returns the controller once
 * the game is active. The later tests sign a player up and go through the console instead,
 * covering failed requests and a whole stage from the map to the result screen and back home.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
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
            // Play starts no harness server; only the scene table is registered here, so a request
            // from the scene reaches a server only when a test wraps Play in Answering.
            Program.Register();
            PuzzleDataController pdc = PuzzleDataController.GetController();
            string avatars = string.Join(",", Enumerable.Range(1, 6).Select(c => "{\"avatar_category_id\":" + c + "}"));
            // The puzzle argument is spliced in after cell_combination, so it must be empty or
            // begin with a comma. Cell 1 has weight 10 and cell 2 weight 0, so every drawn cell is
            // kind 1.
            pdc.result_PuzzleStart = JsonUtility.FromJson<PuzzleDataController.PuzzleStartAPI>("{\"status\":0,\"response\":{\"session\":\"s1\",\"puzzle\":{\"tap\":" + tap
                + ",\"cell_variety\":6,\"cell_combination\":3" + puzzle + "},\"puzzle_cell\":[{\"puzzle_cell_id\":1,\"probability\":10,\"score\":10,\"bonus\":" + bonus
                + "},{\"puzzle_cell_id\":2,\"probability\":0,\"score\":10}],\"avatar\":[" + avatars + "],\"serif\":[]}}");
            // The deck is set after parsing so the scene finds an empty deck rather than none.
            pdc.result_PuzzleStart.response.user_deck = new AvatarAPI.UserDeck();
            pdc.result_PuzzlePrepare = JsonUtility.FromJson<PuzzlePreparationController.PuzzlePrepare>("{\"response\":{\"avatar\":[],\"user_avatar\":[],\"avatar_layer\":[],\"avatar_rank\":[]}}");
            // Reset so support items chosen by an earlier test don't change this board.
            PuzzleDataController.supportItem = new PuzzleDataController.AvatarEffect();
            SceneManager.LoadScene("D03PuzzleGameScene");
            EngineLoop.Frame();
            PuzzleGameController gc = GameObject.Find("PuzzleGameController").GetComponent<PuzzleGameController>();
            // Waits at most 300 frames for the game to start; the assert below fails the test if
            // it never does.
            for (int i = 0; i < 300 && !gc.isGameActive; i++) EngineLoop.Frame();
            Assert.True(gc.isGameActive);
            return gc;
        }

        // An emitter set to the board change's start or end kind plays that clip.
        [Fact]
        public void TheBoardChangeSoundKindsPlayTheirClips()
        {
            Play(20, 2, "");
            string output = GameHarness.Output(() =>
            {
                SEController.GetController().PlaySE(SEController.SEType.PuzzleChangeStart);
                SEController.GetController().PlaySE(SEController.SEType.PuzzleChangeEnd);
            });
            // Carriage returns are dropped so the expected lines match on any newline convention.
            Assert.Equal("[Audio] PlayOneShot PuzzleChangeStart\n[Audio] PlayOneShot PuzzleChangeEnd\n", output.Replace("\r", ""));
        }

        [Fact]
        public void TapRemovesTheConnectedGroupScoresItAndRefills()
        {
            PuzzleGameController gc = Play(20, 2, "");
            // With kind 2 never drawn, all 42 cells (7 rows by 6 columns) start as kind 1.
            for (int r = 0; r < gc.maxrow; r++) for (int c = 0; c < gc.maxcol; c++) Assert.Equal(1, gc.GetCell(r, c).attribute_id);
            gc.GetCell(0, 0).ChangeCellAttribute(2);
            // A lone cell is below the group size of 3, so the tap spends nothing and scores
            // nothing.
            gc.OnClickCell(gc.GetCell(0, 0));
            Assert.Equal(20, PuzzleGameController.remainTapCount);
            Assert.Equal(0, gc.score);

            // The tapped group is every kind-1 cell, the 41 that remain around the one changed
            // cell.
            gc.OnClickCell(gc.GetCell(6, 5));
            Assert.Equal(19, PuzzleGameController.remainTapCount);
            Assert.Equal(41, gc.deletecell[1]);
            // Each of the 41 cells scores its base 10 plus the bonus 2 for each of the other 40
            // cells: 41 × 90 = 3690.
            Assert.Equal(41 * (10 + 2 * 40), gc.score);
            // The lone kind-2 cell has fallen from row 0 to row 6, while the refilled (0,0) is
            // kind 1 again.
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
            // Both taps clear the full board of 42 cells at 10 each, 420; the second tap, inside
            // the chain time, is raised by the 0.5 ratio to 630.
            Assert.Equal(420 + 630, gc.score);
            // Runs just over the 5-second chain threshold, so the next tap starts a new chain
            // while maxchain keeps 2.
            for (int i = 0; i < 5.2f / EngineLoop.frameTime; i++) EngineLoop.Frame();
            gc.OnClickCell(gc.GetCell(0, 0));
            Assert.Equal(1, gc.chain);
            Assert.Equal(2, gc.maxchain);
        }

        [Fact]
        public void SpentTapsEndTheGameAndSendPuzzleEndWithTheCounts()
        {
            string query = null;
            GameHarness.Answering(q => { query = q; return "{\"status\":5,\"message\":\"\",\"response\":{}}"; }, () =>
            {
                PuzzleGameController gc = Play(1, 0, "");
                gc.OnClickCell(gc.GetCell(0, 0));
                // The single tap spends the last tap; RunUntilIdle lets the end sequence and its
                // request run.
                EngineLoop.RunUntilIdle(300);
                Assert.False(gc.isGameActive);
                // A tap after the end changes nothing, so the score stays 420.
                gc.OnClickCell(gc.GetCell(0, 0));
                Assert.Equal(420, gc.score);
                Assert.StartsWith("/api/2/puzzle_end.php?", query);
                // Each pair is wrapped in & on both sides so that score=420 cannot match
                // score=4200; the & appended to the query lets the last pair match too.
                foreach (string kv in new[] { "session=s1", "score=420", "treasure=0", "chain=1", "cell=42", "cell_1=42", "cell_2=0", "skill_pt_5=0" }) Assert.Contains("&" + kv + "&", query + "&");
            });
        }

        // A skill started from another's end keeps its cut-in up and ends in turn; a later banner ends the Auto banner's pulse.
        [Fact]
        public void ASkillStartedAsAnotherEndsRunsAndBannersEndTheAutoPulse()
        {
            PuzzleGameController gc = Play(20, 0, "");
            PuzzleGameStagingController st = gc.stagingctrl;
            var effect = new PuzzleDataController.AvatarEffect { avatar_rank_id = 1, avatar_attribute_id = 1, active = new PuzzleDataController.ActiveSkill { name = "S" } };
            int ends = 0;
            bool second = false;
            // The second animation starts from the first one's end callback, so the two run back
            // to back.
            st.ShowSkillAnimation(true, effect, () => { second = true; st.ShowSkillAnimation(true, effect, () => ends++); });
            for (int i = 0; i < 3000 && !second; i++) EngineLoop.Frame();
            EngineLoop.Frame();
            // One frame after the hand-over, the second animation's cut-in is still up.
            Assert.True(st.skillanim != null);
            for (int i = 0; i < 3000 && ends == 0; i++) EngineLoop.Frame();
            Assert.Equal(1, ends);
            // Once the second animation ends, its callback has run exactly once and skill staging
            // is off.
            Assert.False(PuzzleGameStagingController.isSkillStaging);

            // The "Auto" banner pulses; a second banner at 2 s replaces it on the same Image.
            st.ShowBigMessage("Auto", null);
            for (int i = 0; i < 2f / EngineLoop.frameTime; i++) EngineLoop.Frame();
            st.ShowBigMessage("End", null);
            Image banner = st.bigMessage.GetComponent<Image>();
            for (int i = 0; i < 2.5f / EngineLoop.frameTime; i++) EngineLoop.Frame();
            // Checked again one second later so that a pulse coming back would still fail the
            // test.
            Assert.Equal(0f, banner.color.a);
            for (int i = 0; i < 1f / EngineLoop.frameTime; i++) EngineLoop.Frame();
            Assert.Equal(0f, banner.color.a);
        }

        // A random change skill can turn cells into the highest kind the stage has (here 2 of 2).
        [Fact]
        public void ARandomChangeSkillReachesTheHighestCellKind()
        {
            PuzzleGameController gc = Play(20, 0, "");
            // Lowered after the board is built, so only the skill's changes can produce kind 2,
            // which the refill never draws.
            PuzzleDataController.GetController().result_PuzzleStart.response.puzzle.cell_variety = 2;
            var skill = new SkillChange();
            skill.Initialize(new PuzzleDataController.AvatarEffect(), new PuzzleDataController.ActiveSkill { code = "on_changerand", value = 1, description = "" });
            for (int n = 0; n < 30; n++)
            {
                // Thirty rounds of the skill, each given 0.6 s of frames, make it very unlikely
                // that no cell turns into kind 2.
                skill.StartSkill();
                for (int i = 0; i < 0.6f / EngineLoop.frameTime; i++) EngineLoop.Frame();
            }
            int twos = 0;
            for (int r = 0; r < gc.maxrow; r++) for (int c = 0; c < gc.maxcol; c++) if (gc.GetCell(r, c).attribute_id == 2) twos++;
            Assert.NotEqual(0, twos);
        }

        // A stage whose prepare request fails (the server out of reach) shows the network error and no stage detail, with no fault;
        // so does the puzzle screen whose stage list fails.
        [Fact]
        public void AStageWhosePrepareFailsShowsTheNetworkError()
        {
            GameHarness.Start();
            GameHarness.SignUp("パズル", "DPuzzle");
            string screen = null;
            string log = GameHarness.Errors(() => GameHarness.WithApiHost(GameHarness.Unreachable, () =>
            {
                // With the host unreachable, tapping the stage makes its prepare request fail at
                // once.
                screen = GameHarness.Run("click Canvas/D01b/Map/Contents/ゆめの教室/Background/カフェ", "wait", "show");
                // the same for the puzzle screen whose stage list fails
                GameHarness.Load("DPuzzle");
            }));
            Assert.Contains("Canvas/Y02a(Clone)/Modal/Text \"ネットワークエラー", screen);
            Assert.DoesNotContain("StageDetailModal", screen);
            // Lines beginning "Exception: " in the error log would mean an exception escaped.
            Assert.DoesNotMatch("(?m)^Exception: ", log);
            Assert.Contains("Canvas/Y02a(Clone)/Modal/Text \"ネットワークエラー", GameHarness.Show());
        }

        // The puzzle list modal whose list request fails (the server out of reach) closes.
        [Fact]
        public void APuzzleListModalWhoseListFailsCloses()
        {
            GameHarness.Start();
            GameHarness.SignUp("パズル", "DPuzzle");
            var modal = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Common/Prefabs/Modal/PuzzleSelectModal"))).AddComponent<PuzzleSelectModal>();
            GameHarness.Settle();
            GameHarness.WithApiHost(GameHarness.Unreachable, () =>
            {
                modal.Initialize();
                GameHarness.Settle();
            });
            // Unity's == counts a destroyed object as null, so this holds once the modal has
            // destroyed itself.
            Assert.True(modal == null);
        }

        // A new player through the console: a stage's start on DPuzzle, the board, a tap that clears a group, the taps run out, the server's result.
        [Fact]
        public void AStageFromDPuzzleToTheResultThroughTheConsole()
        {
            GameHarness.Start();
            GameHarness.SignUp("パズル", "DPuzzle");
            GameHarness.Run("click Canvas/D01b/Map/Contents/ゆめの教室/Background/カフェ", "wait");
            // Selects the four support item slots of the stage detail before starting.
            for (int i = 0; i < 4; i++) GameHarness.Run("click Canvas/StageDetailModal(Clone)/Modal/SupportItems/Child" + i);
            string screen = GameHarness.Run("call PuzzlePreparationController.OnClickClinicStart", "wait", "wait 3", "show");
            Assert.Contains("== D03PuzzleGameScene", screen);
            Assert.Equal(10, PuzzleDataController.supportItem.cell[7].probability);
            Assert.Matches("PuzzleGameController/board/6, 5 \\[[^\\]]+\\] \\[button\\]", screen);
            int taps = PuzzleGameController.remainTapCount;
            Assert.Contains("remainTapText \"" + taps + "\"", screen);
            Assert.Contains("scoreText \"0\"", screen);

            // Clicks cells in screen order until one tap is spent, since a cell whose group is too
            // small spends no tap.
            foreach (Match m in Regex.Matches(screen, "(PuzzleGameController/board/\\d, \\d) \\[")) if (PuzzleGameController.remainTapCount == taps) GameHarness.Run("click " + m.Groups[1].Value);
            screen = GameHarness.Show();
            Assert.Contains("remainTapText \"" + (taps - 1) + "\"", screen);
            Assert.DoesNotContain("scoreText \"0\"", screen);
            // The board still lists 42 cells after the refill.
            Assert.Equal(42, Regex.Matches(screen, "PuzzleGameController/board/\\d, \\d \\[").Count);
            // a chain of 2 scores the seed's ratio (0.1) on top
            PuzzleGameController gc = GameObject.Find("PuzzleGameController").GetComponent<PuzzleGameController>();
            int before = gc.score;
            gc.AddScore(null, new[] { gc.GetCell(0, 0) }.ToList(), 1);
            // one is a single cell's score at chain 1; the next call at chain 2 must add about 1.1
            // times that, with a tolerance of 1.1 for rounding.
            int one = gc.score - before;
            gc.AddScore(null, new[] { gc.GetCell(0, 0) }.ToList(), 2);
            Assert.Equal(one * 1.1, gc.score - before - one, 1.1);

            // One tap left, so the next cleared group ends the game and shows the server's result.
            PuzzleGameController.remainTapCount = 1;
            foreach (Match m in Regex.Matches(screen, "(PuzzleGameController/board/\\d, \\d) \\[")) if (PuzzleGameController.remainTapCount == 1) GameHarness.Run("click " + m.Groups[1].Value);
            screen = GameHarness.Run("wait", "wait 3", "show");
            var result = PuzzleDataController.GetController().result_PuzzleEnd.response.result;
            Assert.Contains("ResultCanvas/Result [rank " + result.rank + "]", screen);
            // The result score is shown with thousands separators, as the "#,0" format gives.
            Assert.Contains("ResultCanvas/Result/scoreText \"" + result.score.ToString("#,0") + "\"", screen);
            // the panels slid in fill the screen, one screen wide
            foreach (string panel in new[] { "rectTransform_Rank", "rectTransform_Result1" })
            {
                RectTransform rt = GameObject.Find("ResultCanvas/Result/" + panel).GetComponent<RectTransform>();
                // Zero offsets on both corners mean each panel has come to rest exactly on its
                // anchors.
                Assert.Equal(new[] { Vector2.zero, Vector2.zero }, new[] { rt.offsetMin, rt.offsetMax });
            }
            // The result screen's back button leads to the home scene.
            Assert.Contains("== B01HomeScene", GameHarness.Run("click ResultCanvas/Result/rectTransform_Result3/Modal/Button_Back_Result3", "wait", "show"));
        }
    }
}
