using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
namespace Tests {
[Collection("Engine")]
public class TmpPuzzleScratch {
  [Fact] public void Scratch() {
    var sw = Stopwatch.StartNew(); string s = "";
    var m = typeof(PuzzleGameTests).GetMethod("Play", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
    var gc = (PuzzleGameController)m.Invoke(null, new object[] { 20, 0, "", 0 });
    s += "play=" + sw.ElapsedMilliseconds + " frame=" + Time.frameCount;
    sw.Restart(); for (int i = 0; i < 30; i++) EngineLoop.Frame(); s += " 30frames=" + sw.ElapsedMilliseconds;
    sw.Restart(); gc.OnClickCell(gc.GetCell(0, 0)); s += " tap=" + sw.ElapsedMilliseconds;
    sw.Restart(); for (int i = 0; i < 30; i++) EngineLoop.Frame(); s += " 30frames=" + sw.ElapsedMilliseconds;
    sw.Restart(); for (int i = 0; i < 42; i++) PuzzleDataController.GetCellProbabilities(); s += " probs=" + sw.ElapsedMilliseconds;
    sw.Restart(); for (int i = 0; i < 42; i++) PuzzleDataController.GetCellHP(); s += " hp=" + sw.ElapsedMilliseconds;
    sw.Restart(); for (int i = 0; i < 42; i++) UnityEngine.Object.Instantiate(gc.prefabCell); s += " inst=" + sw.ElapsedMilliseconds;
    sw.Restart(); for (int i = 0; i < 42; i++) GameObject.Find("Canvas/Main/StagingOverlay"); s += " find=" + sw.ElapsedMilliseconds;
    sw.Restart(); for (int i = 0; i < 42; i++) { var g = UnityEngine.Object.Instantiate(gc.prefabCell); g.GetComponent<CellController>().Initialize(gc, 0, 0, 1); } s += " init=" + sw.ElapsedMilliseconds;
    throw new Exception(s);
  }
}}
