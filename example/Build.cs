using UnityEngine;

namespace Example
{
    /// <summary>
    /// Small helpers the host uses to build scene objects in code (scene files are not written).
    /// </summary>
    public static class Build
    {
        /// <summary>A new object under parent (a root when null) at a local position.</summary>
        public static GameObject Obj(string name, GameObject parent = null, float x = 0f, float y = 0f)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        public static T Add<T>(this GameObject go) where T : Component
        {
            return go.AddComponent<T>();
        }

        /// <summary>An NGUI button: UIButton and the BoxCollider NGUI clicks it through.</summary>
        public static GameObject Button(string name, GameObject parent = null, float x = 0f, float y = 0f)
        {
            GameObject go = Obj(name, parent, x, y);
            go.Add<UIButton>();
            go.Add<BoxCollider>();
            return go;
        }

        /// <summary>A blank clip of the given length.</summary>
        public static AudioClip Clip(string name, float seconds = 0.2f)
        {
            return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
        }

        /// <summary>A sound manager with blank clips: common ones, and as many per language.</summary>
        public static Sc_SoundManager Sounds(GameObject go, int common, int perLanguage = 0)
        {
            Sc_SoundManager sounds = go.Add<Sc_SoundManager>();
            for (int i = 0; i < common; i++)
            {
                sounds.lstAudio.Add(Clip(go.name + "_" + i));
            }
            for (int i = 0; i < perLanguage; i++)
            {
                sounds.lstEnglishAudio.Add(Clip("en_" + i));
                sounds.lstKoreanAudio.Add(Clip("ko_" + i));
                sounds.lstChineseAudio.Add(Clip("zh_" + i));
                sounds.lstJapaneseAudio.Add(Clip("ja_" + i));
                sounds.lstSpanishAudio.Add(Clip("es_" + i));
            }
            return sounds;
        }

        /// <summary>The main camera, orthographic, looking along z from z = -10.</summary>
        public static Camera Camera(float size = 5f)
        {
            GameObject go = Obj("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = go.Add<Camera>();
            camera.orthographicSize = size;
            return camera;
        }

        /// <summary>A 2D box collider of the given size on the object.</summary>
        public static BoxCollider2D Box(GameObject go, float width = 1f, float height = 1f, bool trigger = false)
        {
            BoxCollider2D box = go.Add<BoxCollider2D>();
            box.size = new Vector2(width, height);
            box.isTrigger = trigger;
            return box;
        }

        /// <summary>
        /// The objects every Sc_BaseFW scene holds: the two UI layouts, the scene's sound manager
        /// and the camera; the framework itself is added last by the caller (its Awake looks them up).
        /// </summary>
        public static GameObject BaseScene(string frameworkName, int clips, int languageClips = 0)
        {
            Obj("BaseUI");
            Obj("BaseUI3326");
            Sounds(Obj("SoundManager"), clips, languageClips);
            Camera();
            return Obj(frameworkName);
        }
    }
}
