// Stand-in for the Unity engine: the built-in components the game uses (sound source, camera,
// colliders, animation, GUI texture). They hold their values; nothing is rendered or heard.
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public class AudioSource : Behaviour
    {
        private float _startTime = -1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;

        /// <summary>A clip plays for its length in game time, or until stopped.</summary>
        public bool isPlaying
        {
            get { return _startTime >= 0f && clip != null && (loop || Time.time - _startTime < clip.length); }
        }

        public float time
        {
            get { return isPlaying ? Time.time - _startTime : 0f; }
            set { _startTime = Time.time - value; }
        }

        public void Play()
        {
            _startTime = Time.time;
        }

        public void Stop()
        {
            _startTime = -1f;
        }

        public void Pause()
        {
            _startTime = -1f;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return allCameras.FirstOrDefault(c => c.tag == "MainCamera") ?? allCameras.FirstOrDefault(); }
        }

        public static Camera[] allCameras
        {
            get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
        }

        public int cullingMask { get; set; } = -1;

        public float pixelWidth
        {
            get { return Screen.width; }
        }

        public float pixelHeight
        {
            get { return Screen.height; }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public struct ContactPoint
    {
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        public ContactPoint[] contacts { get; internal set; }
        public GameObject gameObject { get; internal set; }
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }

        public bool Play()
        {
            isPlaying = true;
            return true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class GUITexture : Behaviour
    {
        public Texture texture { get; set; }
        public Rect pixelInset { get; set; }
        public Color color { get; set; } = Color.gray;
    }
}
