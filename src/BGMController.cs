/*
 * Plays background music through one AudioSource on a prefab instance found or created by the name
 * BGMController. On each scene load it switches to the main theme, or to silence for scenes in
 * SceneNamesNotPlayMainTheme; a request for a different clip while one plays fades it out over a
 * second before the new one starts. The AudioSource and volume are static, so all instances and
 * calls share them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class BGMController : MonoBehaviour
{
  #region フィールド/プロパティ

  [Header("全体")]
  /// <summary>メインメニュー画面のBGM</summary>
  public AudioClip                  BGMMainTheme;
  /// <summary>
  /// Compared with the loaded scene's name; matching scenes get BGMType.None, which maps to no
  /// clip.
  /// </summary>
  public List<string>               SceneNamesNotPlayMainTheme = new List<string>
  {
    "A00Opening",
    "D03PuzzleGameScene",
    "G02MiniGameScene",
    "StoryPreviewScene",
    "StoryScene",
    "TutorialMovie",
  };

  [Header("ガチャ演出中")]
  public AudioClip                  BGMGacha;

  [Header("D パズル")]
  public AudioClip                  PuzzleGame;
  public AudioClip                  PuzzleGameOnSlillActive;
  #endregion

  #region メンバ変数
  public static AudioSource audiosource;
  public static AudioSource audiosourceSpecial;
  /// <summary>
  /// Applied on every Play, so a value set by SetVolume carries over to later tracks, also after a
  /// fade has lowered the source volume.
  /// </summary>
  public static float volume = 1.0f;
  #endregion

  #region 列挙型

  public enum BGMType
  {
    None,
    MainTheme, // メインメニュー画面など
    Gacha,
    PuzzleGame,
    PuzzleGameOnSlillActive, 
  }

  #endregion

  #region 標準メソッド
  void Start()
  {
    SceneManager.sceneLoaded += OnSceneLoaded;
    audiosource = GetComponent<AudioSource>();
  }

  void OnSceneLoaded(Scene scene, LoadSceneMode mode)
  {
    // 再生しないシーン設定に入ってるなら再生を止める
    if (SceneNamesNotPlayMainTheme.Contains(scene.name))
    {
      BGMController.GetController().PlayBGM(BGMController.BGMType.None);
    }
    else
    {
      BGMController.GetController().PlayBGM(BGMController.BGMType.MainTheme);
    }
  }
  #endregion

  #region メソッド

  /// <summary>
  /// BGMControllerの取得
  /// </summary>
  public static BGMController GetController()
  {
    // Instantiate names the copy with a "(Clone)" suffix, so the name is reset for later Find
    // calls to locate it.
    if (GameObject.Find("BGMController") == null)
    {
      BGMController bgmctrl = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Common/Prefabs/Sound/BGMController")).GetComponent<BGMController>();
      bgmctrl.name = "BGMController";
      return bgmctrl;
    }
    else
    {
      return GameObject.Find("BGMController").GetComponent<BGMController>();
    }
  }

  /// <summary>
  /// BGM再生
  /// </summary>
  public void PlayBGM(BGMType bgmtype)
  {
    PlayBGM(GetAudioClip(bgmtype));
  }

  /// <summary>
  /// BGM再生
  /// </summary>
  public void PlayBGM(AudioClip clip)
  {
    if (audiosource == null)
    {
      audiosource = GetController().gameObject.GetComponent<AudioSource>();
    }

    if (audiosource.isPlaying)
    {
      //  AudioClipの情報まで判断しないと、曲が異なっても再生していると判断してしまう。
      if (clip != null && clip.name.Equals(audiosource.clip.name))
      {
        return;
      }

      //BGMをフェードアウトさせる
      audiosource.DOFade(0, 1).OnComplete(() =>
      {
        audiosource.Stop();
        Play(clip);

      });

      return;
    }

    Play(clip);
  }

  private void Play(AudioClip clip)
  {
    audiosource.clip = clip;
    audiosource.volume = volume;
    audiosource.Play();
    // Sets the start offset after Play, using the position SEController gives for the clip.
    audiosource.time = SEController.GetClipStartTime(clip);
  }

  /// <summary>
  /// ボリューム設定
  /// </summary>
  public void SetVolume(float value)
  {
    if (audiosource == null)
    {
      audiosource = GetController().gameObject.GetComponent<AudioSource>();
    }

    volume = value;  
    audiosource.volume = volume;
  }

  /// <summary>
  /// クリップを取得
  /// </summary>
  public AudioClip GetAudioClip(BGMType bgmtype)
  {
    switch (bgmtype)
    {
      case BGMType.MainTheme: return BGMMainTheme;
      case BGMType.Gacha: return BGMGacha;
      case BGMType.PuzzleGame: return PuzzleGame;
      case BGMType.PuzzleGameOnSlillActive: return PuzzleGameOnSlillActive;
    }

    return null;
  }
  #endregion
}
