// A stand-in for the Unity engine, the host that loads the launcher scripts: only the members that the
// scripts and the example host call. It has no renderer; web requests go through HttpClient.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class GameObject
    {
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject()
        {
            transform = new Transform { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            Engine.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Only the flag changes here; in Unity a deactivated object's components stop getting
        /// Update.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// A method that no component has is skipped silently here, while Unity's SendMessage
        /// reports an error when nothing receives it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in components)
                Engine.Call(component, methodName);
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Transform : Component
    {
        public Quaternion rotation = Quaternion.Euler(0, 0, 0);
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Run(routine);
        }
    }

    public struct Quaternion
    {
        System.Numerics.Quaternion value;

        public static Quaternion Euler(float x, float y, float z)
        {
            float radians = MathF.PI / 180;
            return new Quaternion { value = System.Numerics.Quaternion.CreateFromYawPitchRoll(y * radians, x * radians, z * radians) };
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion { value = a.value * b.value };
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Empty body: there is no window, unlike Unity, which resizes the player.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
        }
    }

    public static class Application
    {
        public static string dataPath;

        public static void Quit()
        {
            Engine.Quitting = true;
        }

        /// <summary>
        /// The address is only printed, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { WithoutConstructor } }
        };

        static void WithoutConstructor(JsonTypeInfo info)
        {
            if (info.Kind == JsonTypeInfoKind.Object)
                info.CreateObject = () => RuntimeHelpers.GetUninitializedObject(info.Type);
        }

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException(e.Message);
            }
        }
    }

    // The frame loop that Unity's player runs: Start on a component's first frame, Update, then the coroutines.
    public static class Engine
    {
        static readonly List<Component> added = new List<Component>();
        static readonly List<Component> started = new List<Component>();
        static readonly List<(IEnumerator steps, Func<bool> ready)> routines = new List<(IEnumerator, Func<bool>)>();
        public static bool Quitting;
        public static bool Busy => routines.Count > 0;

        internal static void Add(Component component)
        {
            added.Add(component);
        }

        public static void Frame()
        {
            var waiting = routines.ToArray();
            foreach (Component component in added.ToArray())
            {
                added.Remove(component);
                started.Add(component);
                Call(component, "Start");
            }
            foreach (Component component in started.ToArray())
                Call(component, "Update");
            foreach (var routine in waiting)
            {
                if (routine.ready())
                {
                    routines.Remove(routine);
                    Run(routine.steps);
                }
            }
        }

        internal static void Call(Component component, string methodName)
        {
            MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        internal static void Run(IEnumerator steps)
        {
            try
            {
                if (steps.MoveNext())
                    routines.Add((steps, Until(steps.Current)));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        static Func<bool> Until(object wait)
        {
            if (wait is WaitForSeconds delay)
            {
                // This stub waits on the wall clock, while Unity's WaitForSeconds counts scaled
                // game time.
                DateTime end = DateTime.Now.AddSeconds(delay.seconds);
                return () => DateTime.Now >= end;
            }
            if (wait is UnityWebRequestAsyncOperation operation)
                return () => operation.task.IsCompleted;
            return () => true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Slider : MonoBehaviour
    {
        public float value;
        public float maxValue;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation
    {
        internal Task task;
    }

    public class DownloadHandler
    {
        byte[] body = new byte[0];
        public string text => Encoding.UTF8.GetString(body);

        internal virtual void Receive(byte[] data)
        {
            body = data;
        }
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }

        internal override void Receive(byte[] data)
        {
            File.WriteAllBytes(path, data);
        }
    }

    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();
        readonly string url;
        readonly string method;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandler() };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { task = Send() };
        }

        async Task Send()
        {
            try
            {
                using HttpResponseMessage response = await client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url));
                downloadHandler?.Receive(await response.Content.ReadAsByteArrayAsync());
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
        }
    }
}
