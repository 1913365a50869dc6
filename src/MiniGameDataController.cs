/*
 * Fetches the mini-game list, start data and end result from the server, and keeps each parsed
 * response in static fields that other code reads. Each API coroutine sends the device id plus
 * call-specific fields through the APIManager, parses the returned JSON with JsonUtility, sets the
 * matching result to null on failure, and yields that result last. The start call must succeed
 * before the end call and the character helpers run, since they read the session and character
 * list it stores. The nested serializable classes mirror the JSON shapes of these responses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MiniGameDataController : MonoBehaviour
{
    /// <summary>
    /// Must be set before IPeepStartAPI runs, which sends it as the id field;
    /// MiniGameReadyController sets it to 0 or to a clicked entry's id.
    /// </summary>
    public static int minigameID;
    /// <summary>
    /// Sent as the consume field of the start request, with null sent as an empty string.
    /// </summary>
    public static string consume;

    /// <summary>
    /// Picks one character of the started game at random, weighted by probability. The weights are
    /// summed, a value is drawn in [0, sum], and the list is walked until the running total reaches
    /// it. With weights 1 and 3 the sum is 4; a draw of 2.5 fails against 1, then passes against 4,
    /// so the second character is returned, while any draw up to 1 returns the first.
    /// </summary>
    public static MiniGameDataController.Chara GetCharacterMovePattern()
    {
        float max = 0;
        foreach (var c in MiniGameDataController.result_PeepStart.response.peep.chara)
        {
            max += c.probability;
        }
        float value = UnityEngine.Random.Range(0f, max);

        float count = 0;
        foreach (var c in MiniGameDataController.result_PeepStart.response.peep.chara)
        {
            if (value <= count + c.probability)
            {
                return c;
            }
            count += c.probability;
        }

        // Reached only if the draw exceeds every running total; the first character is then
        // returned as a fallback.
        Debug.LogError("CharacterPattern can't get.\n" + max + ", " + count);
        return MiniGameDataController.result_PeepStart.response.peep.chara[0];
    }

    /// <summary>
    /// Linear search of the started game's characters; returns the first whose avatar_attribute_id
    /// matches, or null when none does.
    /// </summary>
    public static MiniGameDataController.Chara GetCharacter(int attribute_id)
    {
        foreach (var c in MiniGameDataController.result_PeepStart.response.peep.chara)
        {
            if (c.avatar_attribute_id == attribute_id)
            {
                return c;
            }
        }
        return null;
    }

    [System.Serializable]
    public class PeepList : APIManager.ResponseBase
    {
        public ResponsePeepList response;
    }

    [System.Serializable]
    public class ResponsePeepList
    {
        public APIManager.Me me;
        public Peep[] peep;
    }

    [System.Serializable]
    public class Peep
    {
        public int id;
        public string name;
        public int file_id_banner;
        public int time_limit;

        public float excellent_cond;
        public int excellent_bonus_score;
        public int excellent_treasure_prob;

        public float success_cond;
        public int success_bonus_score;
        public float success_treasure_prob;

        public float start_serif1_time = 2;
        public float end_serif1_time = 4;
        public float end_serif2_time = 4;
        public float bonus_cond_min;
        public float bonus_cond_max;
        public float bonus_time;

        public float fov_speed;
        public float parallax_chara;
        public float parallax_bg;

        public int bg_random_flag;
        public int bg_fade_flag;

        public string created;
        public string updated;

        public BG[] bg;
        public Block[] block;
        public Chara[] chara;
        public Serif[] serif;
    }

    [System.Serializable]
    public class PeepStart : APIManager.ResponseBase
    {
        public ResponsePeepStart response;
    }

    [System.Serializable]
    public class ResponsePeepStart
    {
        public APIManager.Me me;
        public Peep peep;
        public string session;
    }

    [System.Serializable]
    public class Chara
    {
        public int peep_id;
        public int number;
        public int avatar_attribute_id;

        /// <summary>
        /// Relative weight used by GetCharacterMovePattern; only its ratio to the other characters'
        /// weights matters.
        /// </summary>
        public float probability = 1;

        public string file_id_base;
        public string file_id_mask;
        public string file_id_emotion_1;
        public string file_id_emotion_2;
        public string file_id_emotion_3;
        public string file_id_emotion_4;

        public float speed;

        public float x;
        public float y;
        public float z;

        [System.NonSerialized]
        public Sprite spriteBase;
        public Sprite spriteMask;
        public Sprite[] spriteEmotions = new Sprite[5];

        [System.NonSerialized]
        public SpriteRenderer spriteBaseRenderer;
        public SpriteRenderer spriteMaskRenderer;
        public SpriteRenderer spriteEmotionRenderer;
    }

    [System.Serializable]
    public class BG
    {
        public float peep_id;
        public float number;
        public float file_id;

        public float time;

        [System.NonSerialized]
        public Sprite sprite;
        public SpriteRenderer spriteRenderer;
    }

    [System.Serializable]
    public class Block
    {
        public int peep_id;
        public int number;
        public int file_id;

        public int x;
        public int y;
        public int z;
        public float speed;

        public int peep_motion_id;
        public float scale;

        [System.NonSerialized]
        public Sprite sprite;
        public SpriteRenderer spriteRenderer;
    }

    [System.Serializable]
    public class Serif
    {
        public int peep_id;

        public int serif1_avatar_attribute_id;
        public int serif1_emotion;
        public string serif1_text;
        public string serif1_voice_file_id;

        public int serif2_avatar_attribute_id;
        public int serif2_emotion;
        public string serif2_text;
        public string serif2_voice_file_id;

        public int id = -1;
        public int weight = 100;
        public int reward = 999;
        [System.NonSerialized]
        public SerifData[] data;

        /// <summary>
        /// Builds a line set in code rather than from JSON; the serif1 and serif2 fields keep their
        /// defaults.
        /// </summary>
        public Serif(int id, int weight, int reward, SerifData[] data)
        {
            this.id = id;
            this.weight = weight;
            this.reward = reward;
            this.data = data;
        }
    }

    [System.Serializable]
    public class SerifData
    {
        public int serif_face;
        public string serif_voice;
        public int serif_chara = 1;
        public string serif_text = "この表示が見えるのはおかしいよ。";
        /// <summary>
        /// Fills every field, replacing the default speaker and text.
        /// </summary>
        public SerifData(int chara, string text, int face, string voice)
        {
            serif_chara = chara;
            serif_text = text;
            serif_face = face;
            serif_voice = voice;
        }
    }


    [System.Serializable]
    public class PeepEnd : APIManager.ResponseBase
    {
        public ResponsePeepEnd response;
    }

    [System.Serializable]
    public class ResponsePeepEnd
    {
        public APIManager.Me me;
        public PuzzleDataController.Treasure[] treasure;

        public string session;
    }


    /// <summary>
    /// Latest parsed response of each call, or null after a failed request or an unparsable reply;
    /// peep is a shortcut to result_PeepStart.response.peep.
    /// </summary>
    public static MiniGameDataController.PeepList result_PeepList;
    public static MiniGameDataController.PeepStart result_PeepStart;
    public static MiniGameDataController.Peep peep;
    public static MiniGameDataController.PeepEnd result_PeepEnd;

    public void PeepListAPI(UnityAction retryAction)
    {
        StartCoroutine(IPeepListAPI(retryAction));
    }

    public IEnumerator IPeepListAPI(UnityAction retryAction)
    {
        string url = "peep_list.php";
        WWWForm form = new WWWForm();
        Dictionary<string, string> dict = new Dictionary<string, string>();

        dict.Add("d", APIManager.GetDeviceID());

        // GetData returns an enumerator; running it through StartCoroutine and yielding waits for
        // it, after which Current holds its last yielded value, read here as the response JSON
        // string or null.
        var col = APIManager.GetAPIManager().GetData(url, dict, null, retryAction);
        yield return StartCoroutine(col);
        if (col.Current != null)
        {
            try
            {
                // An exception from parsing or from the header update lands in the catch, which
                // shows the JSON error modal and clears the result.
                result_PeepList = JsonUtility.FromJson<PeepList>((string)col.Current);
                HeaderController.UpdateValues(result_PeepList.response.me);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_PeepList = null;
            }
        }
        else
        {
            result_PeepList = null;
        }
        // Yielded last so a caller that ran this enumerator through StartCoroutine can read the
        // result from its Current.
        yield return result_PeepList;
    }

    public void PeepStartAPI()
    {
        StartCoroutine(IPeepStartAPI());
    }

    public IEnumerator IPeepStartAPI()
    {
        string url = "peep_start.php";
        WWWForm form = new WWWForm();
        Dictionary<string, string> dict = new Dictionary<string, string>();

        dict.Add("d", APIManager.GetDeviceID());
        dict.Add("id", minigameID + "");
        dict.Add("consume", consume ?? "");

        // The retry callback restarts the whole start request through PeepStartAPI, so minigameID
        // and consume are read again.
        var col = APIManager.GetAPIManager().GetData(url, dict, null, () => PeepStartAPI());
        yield return StartCoroutine(col);
        if (col.Current != null)
        {
            try
            {
                result_PeepStart = JsonUtility.FromJson<PeepStart>((string)col.Current);
                // peep is set together with result_PeepStart and cleared with it in both failure
                // branches, so the two stay in step.
                peep = result_PeepStart.response.peep;
                HeaderController.UpdateValues(result_PeepStart.response.me);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_PeepStart = null;
                peep = null;
            }
        }
        else
        {
            result_PeepStart = null;
            peep = null;
        }


        yield return result_PeepStart;
    }

    public IEnumerator IPeepEndAPI(int score, int treasure, UnityAction retryAction)
    {
        string url = "peep_end.php";
        WWWForm form = new WWWForm();
        Dictionary<string, string> dict = new Dictionary<string, string>();

        dict.Add("d", APIManager.GetDeviceID());
        // Requires a successful IPeepStartAPI, since the session issued by the start call is read
        // here; a null session is sent as an empty string.
        dict.Add("session", MiniGameDataController.result_PeepStart.response.session ?? "");
        dict.Add("score", score + "");
        dict.Add("treasure", treasure + "");

        var col = APIManager.GetAPIManager().GetData(url, dict, null, () => retryAction());
        yield return StartCoroutine(col);
        if (col.Current != null)
        {
            try
            {
                // Only the parse is guarded here; the treasure list is left for the caller to read
                // from result_PeepEnd.
                result_PeepEnd = JsonUtility.FromJson<PeepEnd>((string)col.Current);
            }
            catch
            {
                APIManager.ShowJsonErrorModal();
                result_PeepEnd = null;
            }
        }
        else
        {
            result_PeepEnd = null;
        }


        yield return result_PeepEnd;
    }

    /// <summary>
    /// Looks up the controller by GameObject name; when none exists it instantiates the prefab from
    /// Resources and renames it to that exact name, so later lookups find it instead of creating
    /// another.
    /// </summary>
    public static MiniGameDataController GetController()
    {
        if (GameObject.Find("MinigameDataController") == null)
        {
            MiniGameDataController controller = Instantiate(Resources.Load<GameObject>("Common/Prefabs/Manager/MiniGameDataController")).GetComponent<MiniGameDataController>();
            controller.name = "MinigameDataController";
            return controller;
        }
        else
        {
            return GameObject.Find("MinigameDataController").GetComponent<MiniGameDataController>();
        }
    }
}
