// Stand-in for the Unity engine (UnityEngine), which is not rebuilt: only the members that the
// project, the example and the tests call, under Unity's names. It renders and plays nothing.
// Time.Frame plays one frame; nothing else moves time.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    /// <summary>
    /// No Transform is added here, unlike Unity, where every GameObject has one.
    /// </summary>
    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>The stand-in has no child objects, so this looks at the object itself.</summary>
        public T GetComponentInChildren<T>()
        {
            return GetComponent<T>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            return component;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    public static class Time
    {
        private static List<Action> nextFrame = new List<Action>();

        public static float deltaTime { get; private set; }
        public static float time { get; private set; }

        /// <summary>Stand-in only: plays one frame of deltaTime seconds, running what was registered for it.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            time += deltaTime;
            var due = nextFrame;
            nextFrame = new List<Action>();
            due.ForEach(action => action());
        }

        internal static void OnNextFrame(Action action)
        {
            nextFrame.Add(action);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android
    }

    public static class Application
    {
        /// <summary>
        /// Settable here so a test can choose the platform; in Unity it is read-only and reports
        /// the running player.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Both paths are settable here and default under the program's base directory, unlike
        /// Unity, where they are read-only and set by the player.
        /// </summary>
        public static string dataPath { get; set; } = AppContext.BaseDirectory;
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    /// <summary>Reads a jar:file://archive!/entry URL from that zip archive, done when constructed.</summary>
    public class WWW : IDisposable
    {
        public WWW(string url)
        {
            string[] parts = url.Substring("jar:file://".Length).Split("!/", 2);
            using (ZipArchive archive = ZipFile.OpenRead(parts[0]))
            {
                ZipArchiveEntry entry = archive.GetEntry(parts[1]);
                if (entry != null)
                {
                    using (var reader = new StreamReader(entry.Open()))
                    {
                        text = reader.ReadToEnd();
                    }
                }
            }
            isDone = true;
        }

        public bool isDone { get; }
        public string text { get; } = "";

        /// <summary>The archive is read and closed in the constructor, so nothing is left to release.</summary>
        public void Dispose()
        {
        }
    }

    public class AudioClip : Object
    {
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public class AnimationClip : Object
    {
        internal AnimationClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    /// <summary>Plays until Stop, or until clip.length seconds of frames have passed when not looping.</summary>
    public class AudioSource : Behaviour
    {
        private bool played;
        private float startTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying => played && clip != null && (loop || Time.time - startTime < clip.length);

        public void Play()
        {
            played = true;
            startTime = Time.time;
        }

        public void Stop()
        {
            played = false;
        }
    }

    /// <summary>Each state plays the clip of the same name.</summary>
    public class RuntimeAnimatorController : Object
    {
        private readonly AnimationClip[] clips;

        protected RuntimeAnimatorController() { }

        internal RuntimeAnimatorController(params AnimationClip[] clips)
        {
            this.clips = clips;
        }

        internal virtual AnimationClip ClipOfState(string state)
        {
            return Array.Find(clips, clip => clip.name == state);
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>Sets the clip that plays in place of the original clip of that name; null restores it.</summary>
        public AnimationClip this[string name]
        {
            // Only a setter exists here, while Unity's indexer can also be read.
            set { overrides[name] = value; }
        }

        internal override AnimationClip ClipOfState(string state)
        {
            AnimationClip original = runtimeAnimatorController.ClipOfState(state);
            return original != null && overrides.TryGetValue(original.name, out AnimationClip clip) && clip != null ? clip : original;
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, string> layerStates = new Dictionary<int, string>();
        private readonly Dictionary<int, float> layerTimes = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>
        /// The state and time take effect at once here, so the getters reflect them immediately; in
        /// Unity, Play applies on the Animator's next update.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            layerStates[layer] = stateName;
            layerTimes[layer] = normalizedTime;
        }

        /// <summary>Advances every playing layer by deltaTime seconds of its clip.</summary>
        public void Update(float deltaTime)
        {
            foreach (int layer in layerStates.Keys)
            {
                AnimationClip clip = ClipOfLayer(layer);
                if (clip != null && clip.length > 0f)
                {
                    layerTimes[layer] += deltaTime / clip.length;
                }
            }
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = ClipOfLayer(layerIndex);
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = clip } };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            layerTimes.TryGetValue(layerIndex, out float normalizedTime);
            return new AnimatorStateInfo { normalizedTime = normalizedTime };
        }

        private AnimationClip ClipOfLayer(int layer)
        {
            return layerStates.TryGetValue(layer, out string state) ? runtimeAnimatorController?.ClipOfState(state) : null;
        }
    }
}
