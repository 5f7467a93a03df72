// Stand-in for the Unity engine (not on these machines): audio, animation, particles, renderers, camera and
// art assets. Nothing is heard or drawn: the state is kept so that the host can print what would be on screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A silent clip of lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        internal static readonly List<AudioClip> clipsAtPoint = new List<AudioClip>();
        readonly List<AudioClip> played = new List<AudioClip>();
        AudioClip _clip;

        public AudioClip clip { get => _clip; set { _clip = value; time = 0f; } }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }
        public float time { get; set; }

        /// <summary>The clips this source has started, by Play or PlayOneShot, in order.</summary>
        public IReadOnlyList<AudioClip> Played => played;
        /// <summary>The clips played through PlayClipAtPoint, in order.</summary>
        public static IReadOnlyList<AudioClip> ClipsPlayedAtPoint => clipsAtPoint;

        public void Play()
        {
            if (_clip == null) return;
            isPlaying = true;
            played.Add(_clip);
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { if (clip != null) played.Add(clip); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { if (clip != null) clipsAtPoint.Add(clip); }

        /// <summary>Plays on in unscaled time; stops at the clip's end unless it loops.</summary>
        internal void Advance(float dt)
        {
            if (!isPlaying || !enabled || _clip == null) return;
            time += dt;
            if (time < _clip.length) return;
            if (loop) time -= _clip.length;
            else Stop();
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly List<string> triggers = new List<string>();

        /// <summary>The triggers set so far, in order.</summary>
        public IReadOnlyList<string> TriggersSet => triggers;

        public void SetTrigger(string name) => triggers.Add(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public class Animation : Behaviour { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public Color color { get; set; } = Color.white;
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float v) ? v : 0f;
    }

    public class Renderer : Component
    {
        Material _material;
        public bool enabled { get; set; } = true;
        /// <summary>The renderer's own material, made at first use.</summary>
        public Material material { get => _material ?? (_material = new Material { name = name + " (Instance)" }); set => _material = value; }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour { }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }

    public class Font : Object { }
}
