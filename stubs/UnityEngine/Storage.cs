// A stand-in for the Unity engine: PlayerPrefs (one file per user) and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> store;
        static bool dirty;

        // where Unity keeps a Linux player's preferences
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
            Environment.SpecialFolderOption.Create),
            "unity3d", "DefaultCompany", Player.product, "prefs.json");

        /// <summary>
        /// The stub keeps prefs as JSON in prefs.json under a fixed DefaultCompany folder; Unity
        /// takes that folder name from the project's company name and writes the file in its own
        /// format.
        /// </summary>
        static Dictionary<string, object> Store
        {
            get {
                if (store != null) return store;
                store = new Dictionary<string, object>();
                try {
                    foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
                        store[pair.Key] = pair.Value.ValueKind == JsonValueKind.Number ? pair.Value.GetInt32() : pair.Value.GetString();
                } catch (Exception e) when (e is IOException || e is JsonException) { }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Store.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Store.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) { Store[key] = value; dirty = true; }
        public static void SetString(string key, string value) { Store[key] = value ?? ""; dirty = true; }

        /// <summary>Writes what changed to the file; Unity also does so when the player quits.</summary>
        public static void Save()
        {
            if (!dirty) return;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(store));
            dirty = false;
        }
    }

    /// <summary>Unity's JSON rules: the public fields of plain and [Serializable] classes,
    /// arrays and lists of them; nested classes, arrays and lists are never null after reading.</summary>
    public static class JsonUtility
    {
        static readonly JsonWriterOptions options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, options)) Write(writer, obj, obj.GetType());
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            JsonElement root;
            try {
                using var doc = JsonDocument.Parse(json);
                root = doc.RootElement.Clone();
            } catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            if (root.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            return (T)Read(root, typeof(T), null);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            // Unity also writes and reads non-public fields marked [SerializeField]; this stub
            // takes public fields only.
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType)) yield return f;
        }

        /// <summary>
        /// Only types marked [Serializable] pass here, and the stub's Vector2, Vector3, Color and
        /// Rect are not, so fields of those types are skipped; Unity's JsonUtility writes and reads
        /// them as objects of their fields.
        /// </summary>
        static bool Serializable(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string)
            || (Element(t) is Type e ? Element(e) == null && Serializable(e) : !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false));

        static Type Element(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static void Write(Utf8JsonWriter w, object value, Type type)
        {
            if (type == typeof(string)) w.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) w.WriteBooleanValue((bool)value);
            else if (type == typeof(float)) w.WriteNumberValue((float)value);
            else if (type == typeof(double)) w.WriteNumberValue((double)value);
            else if (type.IsPrimitive || type.IsEnum) w.WriteNumberValue(Convert.ToInt64(value));
            else if (Element(type) is Type element) {
                w.WriteStartArray();
                if (value != null) foreach (var item in (IList)value) Write(w, item, element);
                w.WriteEndArray();
            } else {
                value ??= Activator.CreateInstance(type, true);
                w.WriteStartObject();
                foreach (var f in Fields(type)) {
                    w.WritePropertyName(f.Name);
                    Write(w, f.GetValue(value), f.FieldType);
                }
                w.WriteEndObject();
            }
        }

        // What the text says, read into the field's type; text of another kind leaves the value as it was.
        static object Read(JsonElement e, Type type, object old)
        {
            var kind = e.ValueKind;
            if (type == typeof(string)) return kind == JsonValueKind.String ? e.GetString() : old;
            if (type == typeof(bool)) return kind == JsonValueKind.True || kind == JsonValueKind.False ? e.GetBoolean() : old;
            if (type.IsPrimitive || type.IsEnum) {
                if (kind != JsonValueKind.Number) return old;
                object n = e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                return type.IsEnum ? Enum.ToObject(type, n) : Convert.ChangeType(n, type);
            }
            if (Element(type) is Type element) {
                var items = new List<object>();
                if (kind == JsonValueKind.Array) foreach (var item in e.EnumerateArray()) items.Add(Read(item, element, null));
                else if (old != null) return old;
                if (type.IsArray) {
                    var array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            var obj = old ?? Activator.CreateInstance(type, true);
            foreach (var f in Fields(type)) {
                if (kind == JsonValueKind.Object && e.TryGetProperty(f.Name, out var v)) f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj)));
                else if (f.FieldType != typeof(string) && !f.FieldType.IsValueType && f.GetValue(obj) == null) f.SetValue(obj, Read(default, f.FieldType, null));
            }
            return obj;
        }
    }
}
