// Stand-in for Unity's Application, Screen, SystemInfo, QualitySettings, GUIUtility (clipboard),
// ScreenCapture, the platform enums and the graphics API enum. Device calls print one line to stdout.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum NPOTSupport { None, Restricted, Full }
    [Flags] public enum CopyTextureSupport { None = 0, Basic = 1, Copy3D = 2, DifferentTypes = 4, TextureToRT = 8, RTToTexture = 16 }

    public static class Application
    {
        // The data folder: env GAME_DATA_DIR, else ~/.local/share/unity-game-client.
        internal static string DataFolder
        {
            get
            {
                string d = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(d))
                    d = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity-game-client");
                Directory.CreateDirectory(d);
                return d;
            }
        }
        /// <summary>
        /// Platform, version, screen size and the other values in this file are fixed here, while
        /// Unity reports the real device.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string version { get { return "1.0.0"; } }
        public static string unityVersion { get { return "2018.4.0f1"; } }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string persistentDataPath { get { return DataFolder; } }
        public static string temporaryCachePath { get { string d = Path.Combine(DataFolder, "cache"); Directory.CreateDirectory(d); return d; } }
        /// <summary>
        /// Stored only, with no effect on any frame rate, unlike Unity.
        /// </summary>
        public static int targetFrameRate { get; set; }
        public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
    }

    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        // the device's safe area: the whole screen unless a test gives one with insets
        public static Rect safeArea { get; set; } = new Rect(0f, 0f, 1080, 1920);
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public static class SystemInfo
    {
        public static readonly string deviceModel = "PC", deviceName = Environment.MachineName, operatingSystem = RuntimeInformation.OSDescription,
            processorType = RuntimeInformation.ProcessArchitecture.ToString(), graphicsDeviceName = "Null Device", graphicsDeviceVendor = "Unity Technologies",
            graphicsDeviceVersion = "NULL 1.0 [1.0]";
        public static readonly DeviceType deviceType = DeviceType.Desktop;
        public static readonly Rendering.GraphicsDeviceType graphicsDeviceType = Rendering.GraphicsDeviceType.Null;
        public static readonly int processorCount = Environment.ProcessorCount, processorFrequency = 0, systemMemorySize = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20),
            graphicsDeviceID = 0, graphicsDeviceVendorID = 0, graphicsMemorySize = 0, graphicsShaderLevel = 0, maxTextureSize = 16384, supportedRenderTargetCount = 8;
        public static readonly bool graphicsMultiThreaded = false, supports2DArrayTextures = false, supports3DTextures = false, supportsAccelerometer = false,
            supportsAudio = true, supportsComputeShaders = false, supportsGyroscope = false, supportsImageEffects = false, supportsInstancing = false,
            supportsLocationService = false, supportsMotionVectors = false, supportsRawShadowDepthSampling = false, supportsRenderTextures = false,
            supportsRenderToCubemap = false, supportsShadows = false, supportsSparseTextures = false, supportsStencil = false, supportsVibration = false;
        public static readonly NPOTSupport npotSupport = NPOTSupport.Full;
        public static readonly CopyTextureSupport copyTextureSupport = CopyTextureSupport.None;
    }

    public static class QualitySettings
    {
        public static readonly string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        /// <summary>
        /// Does nothing here, while Unity switches the active quality level.
        /// </summary>
        public static void SetQualityLevel(int index) { }
    }

    public static class GUIUtility
    {
        static string buffer = "";
        public static string systemCopyBuffer
        {
            get { return buffer; }
            // Kept in process memory, while Unity writes to the system clipboard.
            set { buffer = value; Console.WriteLine("[Clipboard] " + value); }
        }
    }

    public static class ScreenCapture
    {
        // A relative name is written under persistentDataPath, as on a phone.
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(Application.persistentDataPath, filename);
            // Writes a blank PNG of the screen size, while Unity saves the rendered frame.
            File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
            Console.WriteLine("[Screenshot] " + path);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Vulkan = 21 }
}
