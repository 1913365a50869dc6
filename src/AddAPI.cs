/*
 * Posts device and user registration forms through the shared APIManager's GetData coroutine and
 * turns the reply text into response objects. Each I-prefixed method builds a WWWForm, runs the
 * GetData enumerator as a nested coroutine, and reads the last value it yielded as a JSON string.
 * It then yields the parsed object, or null, as its own last value, so a caller that runs it with
 * StartCoroutine can read that result from Current. IPostDeviceAddAPI also keeps its parsed reply
 * in result. GetAPI finds or attaches the AddAPI component on the APIManager's GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 追加でAPIリストを作って、MonobehaviourがアタッチされたObjectにコンポーネントとして追加する。
/// 汎用性はないのでゲームごとにAPIリストは作る必要がある。
/// </summary>
public class AddAPI : APIManager
{
    /// <summary>
    /// Set only by IPostDeviceAddAPI and overwritten on each call: the parsed reply, or null when
    /// GetData yielded nothing or parsing failed.
    /// </summary>
    public ResponseDeviceAdd result;

    /// <summary>
    /// Stores the id in PlayerPrefs under the DEVICE_ID key, replacing any earlier value, and logs
    /// it.
    /// </summary>
    public static void SetDeviceID(string id)
    {
        Debug.Log("SetDeviceID: " + id);
        PlayerPrefs.SetString("DEVICE_ID", id);
    }


    /// <summary>
    /// デバイス登録
    /// </summary>
    /// <returns>The device add.</returns>
    public IEnumerator IPostDeviceAddAPI(UnityAction retryAction)
    {

        string path = "device_add.php";
        // Constructing DeviceAdd samples the screen size and SystemInfo at this moment, so the
        // values describe the device as it is when the request is built.
        DeviceAdd deviceInfo = new DeviceAdd();
        WWWForm form = new WWWForm();

        //解像度
        form.AddField("resolution_width", deviceInfo.resolution_width);
        form.AddField("resolution_height", deviceInfo.resolution_height);
        //情報
        foreach (KeyValuePair<string, string> item in deviceInfo.info)
        {
            // Each info entry becomes a bracketed field, e.g. key device_model is sent as
            // device_info[device_model], so the form carries the whole dictionary under the one
            // device_info name.
            form.AddField("device_info[" + item.Key + "]", item.Value);
        }

        // The retry lambda defers to retryAction only when GetData invokes it, so a null
        // retryAction fails at that point rather than here.
        var col = GetAPIManager().GetData(
            path,
            null,
            form,
            () => { retryAction.Invoke(); },
            null);


        //HTTP　POST　送信
        yield return StartCoroutine(col);
        // After the nested coroutine finishes, Current holds the last value GetData yielded; null
        // is treated as no response.
        if (col.Current != null)
        {
            try
            {
                // Both the cast and FromJson sit inside the try, so a non-string value or
                // malformed JSON ends up in the catch instead of escaping the coroutine.
                result = JsonUtility.FromJson<ResponseDeviceAdd>((string)col.Current);
            }
            catch
            {
                // Clearing result on failure keeps a reply from an earlier call from being left
                // behind.
                ShowJsonErrorModal();
                result = null;
            }
        }
        else
        {
            result = null;
        }
        // Yielding result last makes it this coroutine's Current for the caller, in addition to
        // the field.
        yield return result;
    }


    /// <summary>
    /// ユーザー登録
    /// </summary>
    /// <returns>The user add.</returns>
    public IEnumerator IPostUserAdd(string nickname, string description, UnityAction retryAction)
    {
        string path = "user_add.php";
        WWWForm form = new WWWForm();
        //デバイスID
        form.AddField("d", GetDeviceID());
        //ニックネーム
        form.AddField("nickname", nickname);
        //自己紹介
        form.AddField("introduction", description);

        //HTTP　POST　送信
        var col = GetAPIManager().GetData(path, null, form, () => { retryAction.Invoke(); }, null);

        yield return StartCoroutine(col);

        // Only the ResponseBase fields are parsed. Unlike device registration, the reply is not
        // stored on the component and is available only as the final yielded value.
        ResponseBase _res;
        if (col.Current != null)
        {
            try
            {
                //json to class.
                _res = JsonUtility.FromJson<ResponseBase>((string)col.Current);
            }
            catch
            {
                ShowJsonErrorModal();
                _res = null;
            }
        }
        else
        {
            _res = null;
        }
        yield return _res;
    }

    //リクエストクラス
    public class DeviceAdd
    {
        public int resolution_width;
        public int resolution_height;
        public Dictionary<string, string> info;

        /// <summary>
        /// Every key is a distinct literal, so Dictionary.Add never meets a duplicate. Null string
        /// properties are replaced with empty strings before they are added.
        /// </summary>
        public DeviceAdd()
        {
            resolution_width = Screen.width;
            resolution_height = Screen.height;
            info = new Dictionary<string, string>();
            info.Add("device_model", SystemInfo.deviceModel);
            info.Add("device_name", SystemInfo.deviceName);
            info.Add("device_type", SystemInfo.deviceType.ToString());
            info.Add("graphics_device_id", SystemInfo.graphicsDeviceID.ToString());
            info.Add("graphics_device_name", SystemInfo.graphicsDeviceName ?? "");
            info.Add("graphics_device_type", SystemInfo.graphicsDeviceType.ToString());
            info.Add("graphics_device_vendor", SystemInfo.graphicsDeviceVendor ?? "");
            info.Add("graphics_device_vendor_id", SystemInfo.graphicsDeviceVendorID.ToString());
            info.Add("graphics_device_version", SystemInfo.graphicsDeviceVersion ?? "");
            info.Add("graphics_memory_size", SystemInfo.graphicsMemorySize.ToString());
            info.Add("graphics_multi_threaded", SystemInfo.graphicsMultiThreaded.ToString() ?? "");
            info.Add("graphics_shader_level", SystemInfo.graphicsShaderLevel.ToString());
            info.Add("max_texture_size", SystemInfo.maxTextureSize.ToString());
            info.Add("npot_support", SystemInfo.npotSupport.ToString());
            info.Add("operating_system", SystemInfo.operatingSystem ?? "");
            info.Add("processor_count", SystemInfo.processorCount.ToString());
            info.Add("processor_frequency", SystemInfo.processorFrequency.ToString());
            info.Add("processor_type", SystemInfo.processorType ?? "");
            info.Add("supported_render_target_count", SystemInfo.supportedRenderTargetCount.ToString());
            info.Add("supports_2darray_textures", SystemInfo.supports2DArrayTextures.ToString() ?? "");
            info.Add("supports_3dtextures", SystemInfo.supports3DTextures.ToString() ?? "");
            info.Add("supports_accelerometer", SystemInfo.supportsAccelerometer.ToString() ?? "");
            info.Add("supports_audio", SystemInfo.supportsAudio.ToString() ?? "");
            info.Add("supports_compute_shaders", SystemInfo.supportsComputeShaders.ToString() ?? "");
            info.Add("supports_gyroscope", SystemInfo.supportsGyroscope.ToString() ?? "");
            info.Add("supports_image_effects", SystemInfo.supportsImageEffects.ToString() ?? "");
            info.Add("supports_instancing", SystemInfo.supportsInstancing.ToString() ?? "");
            info.Add("supports_location_service", SystemInfo.supportsLocationService.ToString() ?? "");
            info.Add("supports_motion_vectors", SystemInfo.supportsMotionVectors.ToString() ?? "");
            info.Add("supports_raw_shadow_depth_sampling", SystemInfo.supportsRawShadowDepthSampling.ToString() ?? "");
            info.Add("supports_render_textures", SystemInfo.supportsRenderTextures.ToString() ?? "");
            info.Add("supports_render_to_cubemap", SystemInfo.supportsRenderToCubemap.ToString() ?? "");
            info.Add("supports_shadows", SystemInfo.supportsShadows.ToString() ?? "");
            info.Add("supports_sparse_textures", SystemInfo.supportsSparseTextures.ToString() ?? "");
            info.Add("supports_stencil", SystemInfo.supportsStencil.ToString());
            info.Add("supports_vibration", SystemInfo.supportsVibration.ToString() ?? "");
            info.Add("system_memory_size", SystemInfo.systemMemorySize.ToString());
        }
    }
    [Serializable]
    public class ResponseDeviceAdd : ResponseBase
    {
        /// <summary>
        /// Filled from the nested response object of the JSON; JsonUtility can do this only because
        /// Response is Serializable.
        /// </summary>
        public Response response;
    }

    [Serializable]
    public class Response
    {
        public string d;
    }

    /// <summary>
    /// APIをGameObjectからゲットする
    /// </summary>
    /// <returns></returns>
    public static AddAPI GetAPI()
    {
        // Looks on the APIManager's own GameObject first, so repeated GetAPI calls reuse one
        // component instead of adding another each time.
        AddAPI api = APIManager.GetAPIManager().GetComponent<AddAPI>();

        if (api == null)
        {
            api = APIManager.GetAPIManager().gameObject.AddComponent<AddAPI>();
        }

        return api;
    }

}
