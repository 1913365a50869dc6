using System;
using System.IO;
using System.Net.Http;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
namespace Tests {
[Collection("Engine")]
public class TmpPuzzleScratch {
  [Fact] public void Flow() {
    Type.GetType("Program, Player").GetMethod("Register").Invoke(null, null);
    GameServer.Program.Start(18791);
    Environment.SetEnvironmentVariable("GAME_API_HOSTS", "app.game-api.example=http://127.0.0.1:18791");
    var http = new HttpClient();
    string dj = http.GetStringAsync("http://127.0.0.1:18791/api/2/device_add.php").Result;
    string d = dj.Substring(dj.IndexOf("\"d\":\"") + 5, 32);
    http.GetStringAsync("http://127.0.0.1:18791/api/2/user_add.php?d=" + d + "&nickname=tester").Wait();
    PlayerPrefs.SetString("DEVICE_ID", d); PlayerPrefs.SetInt("IsPlayingTutorial", 0); PlayerPrefs.SetInt("HowToReadPuzzle", 1);
    var o = new StringWriter(); PuzzleDataController.GetController().GetComponent<DontDestoryGameobjectInDebug>();
    var err = new StringWriter(); Console.SetError(err);
    SceneManager.LoadScene("DPuzzle");
    foreach (string cmd in File.ReadAllLines("/tmp/pcmds.txt")) { o.WriteLine("> " + cmd); ConsoleRunner.Execute(cmd, o); }
    var gc = GameObject.Find("PuzzleGameController").GetComponent<PuzzleGameController>();
    o.WriteLine("active=" + gc.isGameActive + " staging=" + PuzzleGameStagingController.isSkillStaging + " taps=" + PuzzleGameController.remainTapCount + " score=" + gc.score + " terms=" + PuzzleDataController.GetTermsOfCellDestory());
    for (int r = 0; r < gc.maxrow; r++) { string row = ""; for (int c = 0; c < gc.maxcol; c++) row += gc.GetCell(r, c).attribute_id + "(" + gc.GetCell(r, c).hp + ") "; o.WriteLine(row); }
    File.WriteAllText("/tmp/pout.txt", o.ToString()); File.WriteAllText("/tmp/perr.txt", err.ToString());
  }
}}
