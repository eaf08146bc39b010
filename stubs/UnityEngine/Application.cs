// Stand-in for UnityEngine written for this project: Application, Debug (one line per message on
// standard output) and JsonUtility (Unity's rules, Newtonsoft.Json doing the work).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    // The host may set the paths and the platform.
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        /// <summary>
        /// Here only Debug's own calls raise it; Unity also raises it for engine messages and
        /// uncaught exceptions.
        /// </summary>
        public static event LogCallback logMessageReceived;
        internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        static string persistent, streaming;
        /// <summary>
        /// Settable here and defaulting to the program's directory; Unity's dataPath is read-only
        /// and set by the player.
        /// </summary>
        public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath { get => streaming ?? dataPath + "/StreamingAssets"; set => streaming = value; }
        /// <summary>
        /// Unless set, a .configurateur folder in the user's home, created on every read; Unity's
        /// is read-only and chosen per platform and application.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistent != null) return persistent;
                var p = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/.configurateur";
                Directory.CreateDirectory(p);
                return p;
            }
            set => persistent = value;
        }
        /// <summary>
        /// Settable here and the Linux player by default; Unity's platform is read-only and names
        /// the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, "Log", message);
        public static void LogWarning(object message) => Write(LogType.Warning, "Warning", message);
        public static void LogError(object message) => Write(LogType.Error, "Error", message);
        public static void LogException(Exception exception) => Write(LogType.Exception, "Exception", exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        static void Write(LogType type, string level, object message, string stackTrace = null)
        {
            var s = message?.ToString() ?? "Null";
            Console.WriteLine("[" + level + "] " + s);
            Application.Log(s, stackTrace ?? "", type);
        }
        /// <summary>
        /// Both draw nothing here; in Unity they draw lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0, bool depthTest = true) { }
    }

    // Serialized: public fields and [SerializeField] ones (no properties) of serializable types: primitives,
    // strings, enums (as numbers), UnityEngine value types, [Serializable] classes and structs, and arrays
    // and List<T> of these. Objects are made without running constructors. Like Unity, null strings are
    // written as "", null lists and arrays as [], null objects as objects with default fields.
    public static class JsonUtility
    {
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new Resolver(), ObjectCreationHandling = ObjectCreationHandling.Replace });

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var w = new StringWriter();
            using (var j = new JsonTextWriter(w) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 }) serializer.Serialize(j, obj);
            return w.ToString();
        }
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : (T)serializer.Deserialize(new StringReader(json), typeof(T));

        class Resolver : DefaultContractResolver
        {
            public Resolver() { IgnoreSerializableInterface = true; }

            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var l = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    l.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && Serializable(f.FieldType)));
                return l;
            }

            static bool Serializable(Type t) =>
                t.IsArray ? t.GetArrayRank() == 1 && Single(t.GetElementType())
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Single(t.GetGenericArguments()[0]) : Single(t);
            static bool Single(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || !t.IsArray && !t.IsGenericType
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && (t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false));

            protected override JsonObjectContract CreateObjectContract(Type type)
            {
                var c = base.CreateObjectContract(type);
                c.CreatorParameters.Clear();
                c.OverrideCreator = _ => RuntimeHelpers.GetUninitializedObject(type);
                return c;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.ValueProvider = new NotNull(p.ValueProvider, ((FieldInfo)member).FieldType);
                return p;
            }
        }

        class NotNull : IValueProvider
        {
            readonly IValueProvider inner; readonly Type type;
            public NotNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target) => inner.GetValue(target) ?? (type == typeof(string) ? ""
                : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0)
                : type.IsGenericType ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type));
        }
    }
}
