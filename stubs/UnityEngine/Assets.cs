// Stand-in for the Unity engine: assets (text, textures, sounds, materials) and Resources.Load,
// which reads the files copied beside the build under Resources/. Art and sound are blank
// placeholders: nothing is drawn or played.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            _bytes = bytes;
        }

        public string text
        {
            get { return new UTF8Encoding(false).GetString(_bytes).TrimStart('\uFEFF'); }
        }

        public byte[] bytes
        {
            get { return _bytes; }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the size from a PNG header; other data leaves a blank 8x8 texture.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            width = 8;
            height = 8;
            return false;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public class Sprite : Object
    {
    }

    public static class Resources
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
        private static readonly string[] SoundExtensions = { ".wav", ".ogg", ".mp3" };

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>Finds Resources/path.* beside the build; a missing file gives null, as in Unity.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(EngineSettings.ResourcesPath, path);
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(dir))
                return null;
            string file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
            if (file == null)
                return null;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object asset;
            if (ImageExtensions.Contains(ext))
            {
                var texture = new Texture2D(8, 8);
                texture.LoadImage(File.ReadAllBytes(file));
                asset = texture;
            }
            else if (SoundExtensions.Contains(ext))
            {
                asset = new AudioClip { length = 1f };
            }
            else
            {
                asset = new TextAsset(name, File.ReadAllBytes(file));
            }
            asset.name = name;
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static void UnloadUnusedAssets()
        {
        }
    }
}
