// Stand-in for Unity's asset types: Texture, Texture2D (size from the PNG header, blank PNG encoding),
// Sprite, AudioClip (length from WAV or MP3 headers, WAV samples), TextAsset, Material, AnimationClip,
// Font, AnimationCurve.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; } = 2;
        public int height { get; set; } = 2;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Reads the size from the PNG header; other data leaves Unity's 8x8 error texture and false.
        public bool LoadImage(byte[] data)
        {
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            // JPEG data fails here too, while Unity's LoadImage decodes both PNG and JPEG.
            bool png = data != null && data.Length >= 24 && Encoding.ASCII.GetString(data, 12, 4) == "IHDR";
            for (int i = 0; png && i < 8; i++) png = data[i] == sig[i];
            if (!png) { width = height = 8; return false; }
            width = BigEndian(data, 16);
            height = BigEndian(data, 20);
            return true;
        }

        // A valid PNG of this size, all pixels transparent black.
        public byte[] EncodeToPNG()
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] ihdr = new byte[13];
            PutBigEndian(ihdr, 0, (uint)width);
            PutBigEndian(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(ms, "IHDR", ihdr);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[1 + 4 * width];
                for (int y = 0; y < height; y++) zs.Write(row, 0, row.Length);
            }
            Chunk(ms, "IDAT", z.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        static int BigEndian(byte[] d, int p) { return (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3]; }
        static void PutBigEndian(byte[] d, int p, uint v) { d[p] = (byte)(v >> 24); d[p + 1] = (byte)(v >> 16); d[p + 2] = (byte)(v >> 8); d[p + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            PutBigEndian(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            byte[] tail = new byte[4];
            PutBigEndian(tail, 0, ~crc);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            s.Write(tail, 0, 4);
        }
    }

    public class Sprite : Object
    {
        Vector2 pivotN = new Vector2(0.5f, 0.5f);
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // A blank sprite, as a scene or prefab holds one.
        public Sprite() : this(new Texture2D(100, 100), new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f), 100f) { }
        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            pivotN = pivot;
            this.pixelsPerUnit = pixelsPerUnit;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return new Sprite(texture, rect, pivot, pixelsPerUnit); }

        // In world units, around the pivot.
        public Bounds bounds
        {
            get
            {
                return new Bounds(new Vector3((0.5f - pivotN.x) * rect.width / pixelsPerUnit, (0.5f - pivotN.y) * rect.height / pixelsPerUnit, 0f),
                    new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));
            }
        }
    }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public class AudioClip : Object
    {
        float[] data = new float[0];
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public int samples { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        // WAV (16-bit PCM samples kept) or MP3 (length from the first frame's bitrate); other data gives an empty clip.
        internal static AudioClip FromBytes(byte[] d)
        {
            var clip = new AudioClip();
            if (d == null) return clip;
            if (d.Length >= 12 && Encoding.ASCII.GetString(d, 0, 4) == "RIFF" && Encoding.ASCII.GetString(d, 8, 4) == "WAVE")
            {
                int bits = 16;
                for (int p = 12; p + 8 <= d.Length;)
                {
                    string id = Encoding.ASCII.GetString(d, p, 4);
                    int size = BitConverter.ToInt32(d, p + 4), at = p + 8;
                    if (id == "fmt " && at + 16 <= d.Length) { clip.channels = BitConverter.ToInt16(d, at + 2); clip.frequency = BitConverter.ToInt32(d, at + 4); bits = BitConverter.ToInt16(d, at + 14); }
                    if (id == "data")
                    {
                        size = Math.Min(size, d.Length - at);
                        int bytes = Math.Max(1, bits / 8), n = size / bytes;
                        // Only 16-bit samples are filled in, so other bit depths leave zeros,
                        // while Unity decodes them as well.
                        clip.data = new float[n];
                        if (bits == 16) for (int i = 0; i < n; i++) clip.data[i] = BitConverter.ToInt16(d, at + 2 * i) / 32768f;
                        clip.samples = n / Math.Max(1, clip.channels);
                        break;
                    }
                    p = at + size + (size & 1);
                }
                return clip;
            }
            int q = 0;
            if (d.Length >= 10 && Encoding.ASCII.GetString(d, 0, 3) == "ID3") q = 10 + ((d[6] << 21) | (d[7] << 14) | (d[8] << 7) | d[9]);
            // An MP3 clip gets a length but no sample data here, so GetData leaves the buffer as
            // it was, while Unity decodes the audio.
            for (; q + 4 <= d.Length; q++)
            {
                if (d[q] != 0xFF || (d[q + 1] & 0xE0) != 0xE0 || ((d[q + 1] >> 1) & 3) != 1) continue;
                int version = (d[q + 1] >> 3) & 3, br = d[q + 2] >> 4, sr = (d[q + 2] >> 2) & 3;
                if (version == 1 || br == 0 || br == 15 || sr == 3) continue;
                int[] rates = version == 3 ? new[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 } : new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
                clip.frequency = new[] { 44100, 48000, 32000 }[sr] >> (version == 3 ? 0 : version == 2 ? 1 : 2);
                clip.channels = (d[q + 3] >> 6) == 3 ? 1 : 2;
                clip.samples = (int)((d.Length - q) * 8.0 / (rates[br] * 1000) * clip.frequency);
                break;
            }
            return clip;
        }

        public bool GetData(float[] buffer, int offsetSamples)
        {
            int from = offsetSamples * channels;
            if (from < data.Length) Array.Copy(data, from, buffer, 0, Math.Min(buffer.Length, data.Length - from));
            return true;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class AnimationClip : Object { }

    public class Font : Object { }

    [Serializable]
    public class AnimationCurve { }
}
