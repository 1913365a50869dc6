/*
 * Plays the intro video with auto-rotation and moves on to the first scenario when the video ends
 * or the screen is tapped. EndVideo restores portrait, fades the audio, stores step Scenario001
 * and requests scenario gen001 from the server. On a successful response the content is handed to
 * StoryManager and the avatar story scene opens; when that story ends, the step becomes Gacha and
 * TutorialManager.GoNextStep opens Home.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TenCount.Story;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public class TutorialMovieController : MonoBehaviour
{
    public VideoPlayer videoPlayer;

    public List<CanvasGroup> Pages;
    public int index;
    private float timer;
    private float changetime = 3.0f;

    ResponseScenarioRead result_ResponseScenarioRead;
    
    // Use this for initialization
    private void Start()
    {
        // Rotation is free only while the video plays; EndVideo forces portrait again.
        Screen.orientation = ScreenOrientation.AutoRotation;
        videoPlayer.loopPointReached += EndVideo;//再生終了時のイベントに登録
        videoPlayer.Play();
    }
    
    // Update is called once per frame
    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // The first tap skips the video; the same handler also runs on natural end.
            EndVideo(videoPlayer);
        }
    }

    private void EndVideo(VideoPlayer v)
    {
        // Runs once: later taps and the natural end after a skip do nothing.
        videoPlayer.loopPointReached -= EndVideo;
        // Disabling the component stops Update, which is how further taps stop reaching EndVideo.
        enabled = false;
        // Needs an AudioSource on the VideoPlayer's GameObject; playback is not stopped here, only
        // its audio fades to 0 over one second.
        videoPlayer.GetComponent<AudioSource>().DOFade(0, 1);
        
        Screen.orientation = ScreenOrientation.Portrait;
        // The step is stored before the network call, so if the request never succeeds the stored
        // step stays Scenario001, whose GoNextStep case opens the tutorial scene.
        TutorialManager.CurrentStep = TutorialManager.Scenario001;
        ShowTutorialScenario();
        
    }
    
    [Serializable]
    public class ResponseScenarioRead : APIManager.ResponseBase
    {
        public Response_ResponseScenarioRead response;
    }

    [Serializable]
    public class Response_ResponseScenarioRead
    {
        public string cond;
        public APIManager.Me me;
        public string content;
    }
    
    public void ShowTutorialScenario()
    {
        string scenario = "gen001";
        // The retry action calls ShowTutorialScenario again, so each retry starts a fresh request
        // coroutine.
        StartCoroutine(
            IShowReadScenario(
                scenario,
                () => { ShowTutorialScenario(); }  
            )
        );
    }
    
    
    private IEnumerator IShowReadScenario(string cd, UnityAction retryAction)
    {
        string _path = "scenario_read.php";
        Dictionary<string, string> _param = new Dictionary<string, string>();
        _param.Add("d",APIManager.GetDeviceID());
        _param.Add("cd",cd);

        // After the nested coroutine finishes, its last yielded value in col.Current is read as
        // the response text; null counts as no result.
        var col = APIManager.GetAPIManager().GetData(_path,_param, null, retryAction);
        yield return StartCoroutine(col);
        if (col.Current != null)
        {
            try
            {
                result_ResponseScenarioRead = JsonUtility.FromJson<ResponseScenarioRead>((string)col.Current);
            }
            catch
            {
                // Unparseable JSON shows the error modal and leaves the result null, so nothing
                // further happens.
                APIManager.ShowJsonErrorModal();
                result_ResponseScenarioRead = null;
            }
        }
        else
        {
            result_ResponseScenarioRead = null;
        }
        
        // Only a Success status continues; any other status or a null result ends the coroutine
        // without changing the step.
        if (result_ResponseScenarioRead != null && result_ResponseScenarioRead.status == (int)APIResponseStatus.Success)
        {
            var content = result_ResponseScenarioRead.response.content;
            ReadScenario(content, () =>
            {
                // Runs when the story finishes: Gacha (4) maps to Home in GoNextStep.
                TutorialManager.CurrentStep = TutorialManager.Gacha;
                TutorialManager.GoNextStep();
            });
        }
    }

    private void ReadScenario(string content, UnityAction endAction)
    {
        Debug.Log(content);
        // The scenario text and end action travel through StoryManager's static fields, which are
        // set before ShowAvatarStory is called.
        StoryManager._scenarioText = content;
        StoryManager._endAction = endAction;
        SceneDirector.ShowAvatarStory();
    }
}
