// Stand-in for the Unity engine's built-in components and assets: camera (orthographic screen to
// world mapping), animator (state time that grows with time, never clamped), audio source and clip
// (playback time from the clip's length), renderers, sprites and textures (sizes read from PNG
// headers), 2D and 3D colliders with point and ray tests, and the trigger and collision messages
// of overlapping 2D colliders. Nothing is drawn or simulated beyond that.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.objects.ToArray())
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera c = go.GetComponent<Camera>();
                        if (c != null && c.enabled)
                        {
                            return c;
                        }
                    }
                }
                return null;
            }
        }

        private Vector2 ViewSize
        {
            get
            {
                float h = orthographicSize * 2f;
                return new Vector2(h * Screen.width / Screen.height, h);
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            Vector2 size = ViewSize;
            // The camera's rotation is ignored here and only its position is used, unlike Unity,
            // which maps the point through the camera's full transform.
            return new Vector3(c.x + (position.x / Screen.width - 0.5f) * size.x, c.y + (position.y / Screen.height - 0.5f) * size.y, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            Vector2 size = ViewSize;
            return new Vector3(((position.x - c.x) / size.x + 0.5f) * Screen.width, ((position.y - c.y) / size.y + 0.5f) * Screen.height, position.z - c.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0f));
            // The direction is always +z here, whatever way the camera faces, unlike Unity, which
            // casts along the camera's forward axis.
            return new Ray(origin, new Vector3(0f, 0f, 1f));
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float length;
        internal float stateTime;

        public float normalizedTime { get { return stateTime / length; } }
        public bool IsName(string name) { return state == name; }
    }

    public class Animator : Behaviour
    {
        /// <summary>State lengths in seconds set by the scene; a state not listed lasts 1 s.</summary>
        public Dictionary<string, float> stateLengths = new Dictionary<string, float>();
        [NonSerialized] private string state;
        [NonSerialized] private float stateTime;
        [NonSerialized] private Dictionary<string, int> integers = new Dictionary<string, int>();

        public float speed { get; set; } = 1f;

        private string State { get { return state ?? string.Empty; } }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float length;
            if (!stateLengths.TryGetValue(State, out length))
            {
                length = 1f;
            }
            return new AnimatorStateInfo { state = State, length = length, stateTime = stateTime };
        }

        public void Play(string stateName)
        {
            state = stateName;
            stateTime = 0f;
        }

        public void Rebind()
        {
            state = null;
            stateTime = 0f;
        }

        /// <summary>
        /// Parameters are only stored here and never drive transitions, unlike an Animator with a
        /// controller in Unity; a state changes only through Play or Rebind.
        /// </summary>
        public void SetInteger(string name, int value) { integers[name] = value; }

        internal override void OnEngineFrame()
        {
            if (enabled)
            {
                stateTime += Time.deltaTime * speed;
            }
        }
    }

    public sealed class AudioClip : Object
    {
        internal float clipLength;

        public float length { get { return clipLength; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, clipLength = (float)lengthSamples / frequency };
        }

        /// <summary>Reads the length of a WAV file from its header.</summary>
        internal static AudioClip FromWav(string name, byte[] data)
        {
            int channels = 1;
            int rate = 44100;
            int bits = 16;
            int dataSize = 0;
            for (int i = 12; i + 8 <= data.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(data, i, 4);
                int size = BitConverter.ToInt32(data, i + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(data, i + 10);
                    rate = BitConverter.ToInt32(data, i + 12);
                    bits = BitConverter.ToInt16(data, i + 22);
                }
                else if (id == "data")
                {
                    dataSize = size;
                }
                i += 8 + size + (size & 1);
            }
            return new AudioClip { name = name, clipLength = (float)dataSize / (rate * channels * bits / 8) };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] private bool playing;
        [NonSerialized] private bool paused;
        [NonSerialized] private float playTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get { return playing && !paused; } }
        public float time { get { return playTime; } }

        /// <summary>Plays from the start, or goes on with a paused sound from where it stopped.</summary>
        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            if (!paused)
            {
                playTime = 0f;
            }
            playing = true;
            paused = false;
        }

        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }

        public void Stop()
        {
            playing = false;
            paused = false;
            playTime = 0f;
        }

        internal override void OnEngineAwake()
        {
            if (playOnAwake && enabled)
            {
                Play();
            }
        }

        internal override void OnEngineFrame()
        {
            if (!playing || paused || !enabled)
            {
                return;
            }
            playTime += Engine.step;
            if (clip == null || playTime >= clip.length)
            {
                if (loop && clip != null && clip.length > 0f)
                {
                    playTime -= clip.length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }

    public sealed class ParticleSystem : Component
    {
        [NonSerialized] private bool playing;

        public bool isPlaying { get { return playing; } }

        /// <summary>
        /// Nothing ever stops the system here, so isPlaying stays true after Play; in Unity a
        /// system that does not loop stops once its duration ends and its particles die.
        /// </summary>
        public void Play() { playing = true; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class LineRenderer : Renderer
    {
        private List<Vector3> positions = new List<Vector3>();

        public int positionCount
        {
            get { return positions.Count; }
            set
            {
                while (positions.Count < value)
                {
                    positions.Add(Vector3.zero);
                }
                if (positions.Count > value)
                {
                    positions.RemoveRange(value, positions.Count - value);
                }
            }
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class Texture : Object
    {
        internal int texWidth;
        internal int texHeight;

        public int width { get { return texWidth; } }
        public int height { get { return texHeight; } }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            texWidth = width;
            texHeight = height;
        }

        /// <summary>Nothing is rendered, so a screen read leaves the texture blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        /// <summary>Reads the size from a PNG header; other data is refused.</summary>
        internal bool LoadPng(byte[] data)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            texWidth = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            texHeight = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Only PNG data is accepted here, and only its size is read; Unity's LoadImage also takes
        /// JPG data and decodes the pixels.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data) { return tex.LoadPng(data); }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot is dropped here, and the overload below drops pixelsPerUnit as well,
            // whereas Unity keeps both on the sprite.
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot);
        }
    }

    public class TextAsset : Object
    {
        internal byte[] data;

        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    #region Physics

    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        /// <summary>
        /// A collider type with no override here has no shape, so Colliders() leaves it out and it
        /// never hits or touches anything.
        /// </summary>
        internal virtual bool Contains(Vector2 p) { return false; }
        internal virtual void Bounds(out Vector2 min, out Vector2 max) { min = max = Vector2.zero; }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override void Bounds(out Vector2 min, out Vector2 max)
        {
            Vector3 s = transform.lossyScale;
            Vector2 center = transform.position;
            // The box ignores rotation and has no offset here, unlike Unity's BoxCollider2D, which
            // turns with the transform and can be moved off its centre.
            Vector2 half = new Vector2(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f);
            min = center - half;
            max = center + half;
        }

        internal override bool Contains(Vector2 p)
        {
            Bounds(out Vector2 min, out Vector2 max);
            return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
        public Collider2D collider { get; internal set; }
    }

    public class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static List<Collider2D> Colliders()
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (c is Collider2D col && col.enabled && !col.destroyed)
                    {
                        // A collider scaled to nothing has no shape, so it neither hits nor touches.
                        col.Bounds(out Vector2 min, out Vector2 max);
                        if (max.x > min.x && max.y > min.y)
                        {
                            list.Add(col);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>A zero direction (the only kind the scripts use) is a point test; hits nearest the camera first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            // The direction and distance are ignored entirely here, so even a nonzero direction
            // tests only the origin point, unlike Unity, which casts along the ray.
            List<Collider2D> hits = Colliders().FindAll(c => ((1 << c.gameObject.layer) & layerMask) != 0 && c.Contains(origin));
            hits.Sort((a, b) =>
            {
                int byZ = a.transform.position.z.CompareTo(b.transform.position.z);
                return byZ != 0 ? byZ : b.gameObject.order.CompareTo(a.gameObject.order);
            });
            return hits.ConvertAll(c => new RaycastHit2D { collider = c }).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }

        private static bool Overlap(Collider2D a, Collider2D b)
        {
            a.Bounds(out Vector2 amin, out Vector2 amax);
            b.Bounds(out Vector2 min, out Vector2 max);
            return amin.x <= max.x && amax.x >= min.x && amin.y <= max.y && amax.y >= min.y;
        }

        /// <summary>Sends enter, stay and exit messages for every pair of overlapping colliders.</summary>
        internal static void Step()
        {
            List<Collider2D> all = Colliders();
            HashSet<long> now = new HashSet<long>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i];
                    Collider2D b = all[j];
                    // Any two overlapping colliders on different objects exchange messages here,
                    // even when neither object has a Rigidbody2D, which Unity requires before it
                    // sends them.
                    if (a.gameObject == b.gameObject || !Overlap(a, b))
                    {
                        continue;
                    }
                    if (a.gameObject.order > b.gameObject.order || (a.gameObject.order == b.gameObject.order && a.GetHashCode() > b.GetHashCode()))
                    {
                        Collider2D t = a;
                        a = b;
                        b = t;
                    }
                    long key = ((long)a.GetHashCode() << 32) ^ (uint)b.GetHashCode();
                    now.Add(key);
                    Engine.contactPairs[key] = new[] { a, b };
                    Send(a, b, Engine.contacts.Contains(key) ? "Stay" : "Enter");
                }
            }
            foreach (long key in Engine.contacts)
            {
                if (!now.Contains(key) && Engine.contactPairs.TryGetValue(key, out Collider2D[] pair))
                {
                    Send(pair[0], pair[1], "Exit");
                    Engine.contactPairs.Remove(key);
                }
            }
            Engine.contacts = now;
        }

        private static void Send(Collider2D a, Collider2D b, string phase)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            Deliver(a.gameObject, b, trigger, phase);
            Deliver(b.gameObject, a, trigger, phase);
        }

        /// <summary>Disabled behaviours receive these messages too, as in Unity.</summary>
        private static void Deliver(GameObject target, Collider2D other, bool trigger, string phase)
        {
            if (target.destroyed)
            {
                return;
            }
            foreach (Component c in target.components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    if (trigger)
                    {
                        Engine.Call(c, "OnTrigger" + phase + "2D", other);
                    }
                    else
                    {
                        Engine.Call(c, "OnCollision" + phase + "2D", new Collision2D { gameObject = other.gameObject, collider = other });
                    }
                }
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, Physics2D.DefaultRaycastLayers);
        }

        /// <summary>Box colliders hit by the ray, nearest first (a camera's ray runs along z).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (!(c is BoxCollider box) || !box.enabled)
                    {
                        continue;
                    }
                    Vector3 s = box.transform.lossyScale;
                    Vector3 mid = box.transform.TransformPoint(box.center);
                    Vector3 half = new Vector3(Math.Abs(box.size.x * s.x), Math.Abs(box.size.y * s.y), Math.Abs(box.size.z * s.z)) / 2f;
                    // The box's rotation is ignored for its extent, and the ray's direction is
                    // never read, so the box is always tested as if the ray ran along +z.
                    if (Math.Abs(ray.origin.x - mid.x) > half.x || Math.Abs(ray.origin.y - mid.y) > half.y)
                    {
                        continue;
                    }
                    float d = mid.z - half.z - ray.origin.z;
                    if (d < 0f && ray.origin.z > mid.z + half.z)
                    {
                        continue;
                    }
                    // A ray that starts inside a box hits it here at distance 0, whereas Unity's
                    // Physics.Raycast does not detect a collider that contains its origin.
                    d = Math.Max(0f, d);
                    if (d <= maxDistance && d < best)
                    {
                        best = d;
                        hitInfo = new RaycastHit { collider = box };
                    }
                }
            }
            return hitInfo.collider != null;
        }
    }

    #endregion
}
