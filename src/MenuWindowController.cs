/*
 * Audio settings panel: when shown it loads the saved settings into the BGM, SE and voice sliders;
 * each slider change writes that one volume into the held copy and saves all of it, and the end
 * button asks gamectrl to exit the game.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Modal;

public class MenuWindowController : ModalController
{
    public PuzzleGameController gamectrl;

    public Slider bgm;
    public Slider se;
    public Slider voice;
    SettingController.GameSetting gamesetting;

    void OnEnable()
    {
        gamesetting = SettingController.LoadSetting();
        bgm.value = gamesetting.volumeBGM;
        se.value = gamesetting.volumeSE;
        voice.value = gamesetting.volumeVoice;
    }

    public void OnClickEnd()
    {
        gamectrl.ExitGame();
    }

    public void OnValueChangedBGM()
    {
        gamesetting.volumeBGM = bgm.value;
        SettingController.SaveSetting(gamesetting);
    }
    public void OnValueChangedSE()
    {
        gamesetting.volumeSE = se.value;
        SettingController.SaveSetting(gamesetting);
    }
    public void OnValueChangedVoice()
    {
        gamesetting.volumeVoice = voice.value;
        SettingController.SaveSetting(gamesetting);
    }
}
