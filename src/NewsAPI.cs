/*
 * Fetches the news topic list by passing the device ID to topic.php through the shared GetData
 * coroutine, parses the text into ResponseNews and keeps it in result for looking up topic tags by
 * id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewsAPI : APIManager
{
  public NewsAPI.ResponseNews result;

  private static string url = "topic.php";

  public IEnumerator GetData(UnityEngine.Events.UnityAction retryAction)
  {
    Dictionary<string, string> param = new Dictionary<string, string>();
    param.Add("d", APIManager.GetDeviceID());
    IEnumerator col = APIManager.GetAPIManager().GetData(url, param, null, retryAction, null);
    // Runs GetData to completion; its Current is then the response text, or null after a network
    // error.
    yield return StartCoroutine(col);
    if (col.Current != null)
    {
      try
      {
        this.result = JsonUtility.FromJson<NewsAPI.ResponseNews>((string)col.Current);
      }
      catch
      {
        // A body that does not parse into ResponseNews shows the JSON error modal and clears
        // result.
        APIManager.ShowJsonErrorModal();
        this.result = null;
      }
    }
    else
    {
      this.result = null;
    }
    // Yields result as the final value so a caller can read it from Current, as with GetData's
    // text.
    yield return this.result;
    yield break;
  }

  public static NewsAPI GetAPI()
  {
    NewsAPI api = APIManager.GetAPIManager().GetComponent<NewsAPI>();
    if (api == null)
    {
      api = APIManager.GetAPIManager().gameObject.AddComponent<NewsAPI>();
    }

    return api;
  }

  /// <summary>
  /// Linear search of the loaded tags; null when nothing has been loaded or no tag has the id.
  /// </summary>
  public NewsTopicTag GetTopicTagByID(int id)
  {
    if (this.result == null)
    {
      return null;
    }

    foreach (NewsTopicTag tag in this.result.response.topic_tag)
    {
      if (id.Equals(tag.id))
      {
        return tag;
      }
    }

    return null;
  }

  [Serializable]
  public class ResponseNews : APIManager.ResponseBase
  {
    public Response response;
  }

  [Serializable]
  public class Response
  {
    public NewsTopic[] topic;
    public NewsTopicTag[] topic_tag;
  }

  [Serializable]
  public class NewsTopic
  {
    public int id;

    public int topic_category_id;
    public int[] topic_tags;

    public string date;
    public string title;
    public string body;
  }

  [Serializable]
  public class NewsTopicTag
  {
    public int id;
    public string name;
    public string color;
  }
}
