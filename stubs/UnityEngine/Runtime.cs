// Stand-in for UnityEngine's runtime services: time, logging, application, screen, saved
// preferences, audio and particle components, inspector attributes, scene loading and mixers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => Host.FrameTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>
        /// Not a web build, so there is no page address.
        /// </summary>
        public static string absoluteURL => "";

        public static void Quit() => Host.HasQuit = true;

        public static void OpenURL(string url) => Host.OpenedUrls.Add(url);
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        Windowed = 3,
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    /// <summary>
    /// Starts fullscreen at 1920 x 1080; SetResolution sets both the mode and the resolution.
    /// </summary>
    public static class Screen
    {
        public static bool fullScreen = true;
        public static Resolution currentResolution = new Resolution { width = 1920, height = 1080 };

        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            currentResolution = new Resolution { width = width, height = height };
            fullScreen = mode != FullScreenMode.Windowed;
        }
    }

    /// <summary>
    /// Kept in the file at Host.PlayerPrefsPath, one "key<TAB>value" a line, written on every change.
    /// </summary>
    public static class PlayerPrefs
    {
        public static bool HasKey(string key) => Load().ContainsKey(key);

        public static int GetInt(string key) => Load().TryGetValue(key, out string value) && int.TryParse(value, out int number) ? number : 0;

        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> values = Load();
            values[key] = value;
            Save(values);
        }

        public static void DeleteKey(string key)
        {
            Dictionary<string, string> values = Load();
            values.Remove(key);
            Save(values);
        }

        private static Dictionary<string, string> Load()
            => File.Exists(Host.PlayerPrefsPath)
                ? File.ReadAllLines(Host.PlayerPrefsPath).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
                : new Dictionary<string, string>();

        private static void Save(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Host.PlayerPrefsPath)));
            File.WriteAllLines(Host.PlayerPrefsPath, values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    /// <summary>
    /// Plays nothing: the host records each Play with its source's name and mute state.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public bool mute;

        public void Play() => Host.Sounds.Add(name + (mute ? " (muted)" : ""));
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public class SpriteRenderer : Component
    {
        public bool enabled = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        /// <summary>
        /// Acts at the next frame: every scene object is destroyed and the scene's builder runs again.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => Host.PendingScene = sceneBuildIndex;

        public static Scene GetActiveScene() => new Scene { buildIndex = Host.ActiveScene };
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
