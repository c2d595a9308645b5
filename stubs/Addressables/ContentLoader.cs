// Stand-in for the Addressables content build: reads every *.json under AppContext.BaseDirectory/Content and
// builds data assets, prefabs and blank sprites from it, lazily and once per key (see Load and Read).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine.AddressableAssets
{
    /// <summary>A content file or asset that cannot be read or built.</summary>
    public class ContentException : Exception
    {
        public ContentException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>
    /// Content format: each file is one JSON object { "key": asset, ... }; keys are unique across files.
    /// An asset is { "$type": "TypeName", fields... } (a data asset, "name" defaults to the key),
    /// { "$prefab": GameObject } with GameObject = { "name", "active", "components":
    /// [ { "$type", fields... } ], "children": [ GameObject... ] }, or { "$sprite": "name" } (a blank sprite).
    /// Any asset may carry "$labels": [ ... ] for LoadAssetsAsync.
    /// </summary>
    internal static class ContentLoader
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static Dictionary<string, JsonElement> entries;
        private static readonly List<string> order = new List<string>();
        private static readonly Dictionary<string, object> built = new Dictionary<string, object>();
        private static readonly Dictionary<string, Sprite> namedSprites = new Dictionary<string, Sprite>();
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        private static bool referencesLoaded;

        public static string KeyOf(object key)
        {
            string text = key is AssetReference reference ? reference.RuntimeKey as string : key as string ?? key?.ToString();
            if (string.IsNullOrEmpty(text)) throw new InvalidKeyException(text, typeof(object));
            return text;
        }

        /// <summary>The asset with this key as type t (a prefab's root GameObject, or its component of type t).</summary>
        public static object Load(string key, Type type)
            => As(Get(key, type), type) ?? throw new InvalidKeyException(key, type);

        /// <summary>The assets with this label (or key) that are of type t, in content order.</summary>
        public static IEnumerable<object> LoadLabel(string label, Type type)
        {
            Index();
            return order.Where(key => key == label || entries[key].TryGetProperty("$labels", out JsonElement labels)
                    && labels.EnumerateArray().Any(l => l.GetString() == label))
                .Select(key => As(Get(key), type)).Where(asset => asset != null).ToList();
        }

        private static void Index()
        {
            if (entries != null) return;
            var found = new Dictionary<string, JsonElement>();
            order.Clear();
            string folder = Path.Combine(AppContext.BaseDirectory, "Content");
            if (!Directory.Exists(folder)) Debug.LogWarning("No content folder at " + folder);
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories) : new string[0];
            foreach (string file in files.OrderBy(f => f, StringComparer.Ordinal)) {
                using JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), options);
                foreach (JsonProperty entry in document.RootElement.EnumerateObject()) {
                    if (!found.TryAdd(entry.Name, entry.Value.Clone()))
                        throw new ContentException(file + ": key '" + entry.Name + "' is defined twice");
                    order.Add(entry.Name);
                }
            }
            entries = found;
        }

        /// <summary>The built asset of a key, building it on first use (again if it was destroyed).</summary>
        private static object Get(string key, Type type = null)
        {
            Index();
            if (built.TryGetValue(key, out object asset) && !(asset is Object o && o == null)) return asset;
            if (!entries.TryGetValue(key, out JsonElement json)) throw new InvalidKeyException(key, type ?? typeof(Object));
            try {
                if (json.TryGetProperty("$prefab", out JsonElement prefab)) return BuildPrefab(key, prefab);
                if (json.TryGetProperty("$sprite", out JsonElement sprite)) return built[key] = NewSprite(sprite.GetString());
                if (!json.TryGetProperty("$type", out JsonElement typeName)) throw new ContentException("no $type, $prefab or $sprite");
                asset = New(FindType(typeName.GetString()));
                if (asset is Object named) named.name = key;
                built[key] = asset;
                SetFields(asset, json, null);
                FillDefaults(asset, 0);
                return asset;
            }
            catch (Exception e) {
                built.Remove(key);
                throw new ContentException("Content '" + key + "': " + Message(e), e);
            }
        }

        private static object As(object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go) {
                if (type.IsInstanceOfType(go.transform)) return go.transform;
                if (type.IsInterface || typeof(Component).IsAssignableFrom(type)) {
                    Component component = go.GetComponent(type);
                    if (component != null) return component;
                }
            }
            return null;
        }

        private static GameObject BuildPrefab(string key, JsonElement json)
        {
            var paths = new Dictionary<string, GameObject>();
            var components = new List<(object component, JsonElement json)>();
            GameObject root = CreateObject(json, key, null, null, paths, components);
            built[key] = root;
            foreach ((object component, JsonElement fields) in components) {
                SetFields(component, fields, paths);
                FillDefaults(component, 0);
            }
            return root;
        }

        /// <summary>Makes one prefab object with its components (fields are set later) and children.</summary>
        private static GameObject CreateObject(JsonElement json, string name, string path, Transform parent,
            Dictionary<string, GameObject> paths, List<(object, JsonElement)> components)
        {
            if (json.TryGetProperty("name", out JsonElement nameJson)) name = nameJson.GetString();
            path = path == null ? "" : path == "" ? name : path + "/" + name;
            GameObject go = EngineHost.CreatePrefabObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            paths.TryAdd(path, go);
            var claimed = new HashSet<Component>();
            if (json.TryGetProperty("components", out JsonElement list))
                foreach (JsonElement entry in list.EnumerateArray()) {
                    Type type = FindType(entry.GetProperty("$type").GetString());
                    Component component = type.IsInstanceOfType(go.transform) ? go.transform : go.GetComponent(type);
                    if (component == null || component.GetType() != type || !claimed.Add(component)) component = go.AddComponent(type);
                    claimed.Add(component);
                    components.Add((component, entry));
                }
            if (json.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray())
                    CreateObject(child, "GameObject", path, go.transform, paths, components);
            if (json.TryGetProperty("active", out JsonElement active) && !active.GetBoolean()) go.SetActive(false);
            return go;
        }

        /// <summary>Sets the object's fields (or settable properties) named in the JSON object, skipping "$..." names.</summary>
        private static void SetFields(object target, JsonElement json, Dictionary<string, GameObject> prefab)
        {
            foreach (JsonProperty member in json.EnumerateObject()) {
                if (member.Name.StartsWith("$")) continue;
                try {
                    FieldInfo field = null;
                    PropertyInfo property = null;
                    for (Type t = target.GetType(); t != null && field == null && property == null; t = t.BaseType) {
                        field = t.GetField(member.Name, Members);
                        property = field == null ? t.GetProperty(member.Name, Members) : null;
                        if (property != null && property.SetMethod == null) property = null;
                    }
                    if (field != null) field.SetValue(target, Read(member.Value, field.FieldType, prefab));
                    else if (property != null) property.SetValue(target, Read(member.Value, property.PropertyType, prefab));
                    else throw new ContentException("no field '" + member.Name + "'");
                }
                catch (Exception e) {
                    throw new ContentException(target.GetType().Name + "." + member.Name + ": " + Message(e), e);
                }
            }
        }

        private static string Message(Exception e) => (e is TargetInvocationException ? e.InnerException : e).Message;

        /// <summary>Reads a JSON value as the given type (the value rules of the content format).</summary>
        private static object Read(JsonElement json, Type type, Dictionary<string, GameObject> prefab)
        {
            if (json.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return json.GetString();
            if (type == typeof(bool)) return json.GetBoolean();
            if (type.IsEnum) return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(json.GetDouble(), type, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(type)) return ReadReference(json.GetString(), type, prefab);
            if (json.ValueKind == JsonValueKind.Array) {
                JsonElement[] items = json.EnumerateArray().ToArray();
                if (type.IsArray) {
                    Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                    for (int i = 0; i < items.Length; i++) array.SetValue(Read(items[i], type.GetElementType(), prefab), i);
                    return array;
                }
                Type element = ListElement(type);
                if (element != null) {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                    foreach (JsonElement item in items) list.Add(Read(item, element, prefab));
                    return list;
                }
                // Vectors, colours, rects...: the constructor taking that many numbers.
                ConstructorInfo ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == items.Length
                    && c.GetParameters().All(p => p.ParameterType.IsPrimitive));
                if (ctor != null)
                    return ctor.Invoke(ctor.GetParameters().Select((p, i) => Read(items[i], p.ParameterType, prefab)).ToArray());
            }
            if (json.ValueKind == JsonValueKind.String && !type.IsAbstract) {
                // AssetReference (the key) and InputAction (the name): new T(string).
                ConstructorInfo ctor = type.GetConstructor(new[] { typeof(string) });
                if (ctor != null) return ctor.Invoke(new object[] { json.GetString() });
            }
            if (json.ValueKind == JsonValueKind.Object) {
                Type actual = json.TryGetProperty("$type", out JsonElement typeName) ? FindType(typeName.GetString()) : type;
                if (!type.IsAssignableFrom(actual)) throw new ContentException(actual.Name + " is not a " + type.Name);
                object value = New(actual);
                SetFields(value, json, prefab);
                FillDefaults(value, 0);
                return value;
            }
            throw new ContentException("cannot read " + json.ValueKind + " " + json.GetRawText() + " as " + type.Name);
        }

        /// <summary>"@key": another asset; "#path": an object of this prefab (or its component); else a blank sprite.</summary>
        private static object ReadReference(string text, Type type, Dictionary<string, GameObject> prefab)
        {
            if (text.StartsWith("#")) {
                if (prefab == null) throw new ContentException("'" + text + "' outside a prefab");
                if (!prefab.TryGetValue(text.Substring(1), out GameObject go)) throw new ContentException("no object at '" + text + "'");
                return As(go, type) ?? throw new ContentException("'" + text + "' has no " + type.Name);
            }
            if (text.StartsWith("@")) return As(Get(text.Substring(1)), type) ?? throw new ContentException("'" + text + "' is not a " + type.Name);
            if (type.IsAssignableFrom(typeof(Sprite))) {
                if (!namedSprites.TryGetValue(text, out Sprite sprite) || sprite == null) namedSprites[text] = sprite = NewSprite(text);
                return sprite;
            }
            throw new ContentException("'" + text + "': expected \"@key\" or \"#path\" for a " + type.Name);
        }

        private static Type ListElement(Type type)
        {
            if (!type.IsGenericType || type.GetGenericArguments().Length != 1) return null;
            Type element = type.GetGenericArguments()[0];
            return type.IsAssignableFrom(typeof(List<>).MakeGenericType(element)) ? element : null;
        }

        /// <summary>
        /// As Unity's deserialization does, gives empty values to the serialized fields (public or [SerializeField],
        /// not static, readonly or [NonSerialized]) that are still null: "" for strings, empty arrays and lists, and
        /// new instances of [Serializable] classes (including asset references with no key), filled the same way.
        /// </summary>
        private static void FillDefaults(object target, int depth)
        {
            for (Type t = target.GetType(); depth <= 7 && t != null && t != typeof(object) && !IsEngine(t); t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(Members)) {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true))) continue;
                    Type type = field.FieldType;
                    object value = field.GetValue(target);
                    bool serializableClass = type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false)
                        && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type) && type.Namespace?.StartsWith("System") != true;
                    if (value == null) {
                        if (type == typeof(string)) value = "";
                        else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = New(type);
                        else if (serializableClass) value = New(type, false);
                        if (value == null) continue;
                        field.SetValue(target, value);
                    }
                    if (serializableClass) FillDefaults(value, depth + 1);
                }
        }

        private static bool IsEngine(Type type) => type.Namespace?.StartsWith("UnityEngine") == true;

        /// <summary>A new instance: the parameterless constructor (any access), else new T(""), else (if required) an uninitialised one.</summary>
        private static object New(Type type, bool required = true)
        {
            if (type.IsValueType || type.GetConstructor(Members & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            ConstructorInfo ctor = type.GetConstructor(new[] { typeof(string) });
            return ctor != null ? ctor.Invoke(new object[] { "" }) : required ? RuntimeHelpers.GetUninitializedObject(type) : null;
        }

        private static Sprite NewSprite(string name)
        {
            // This sprite carries only a name, with no texture or rect, whereas Unity makes
            // sprites from a texture with Sprite.Create.
            var sprite = (Sprite)New(typeof(Sprite));
            sprite.name = name;
            return sprite;
        }

        /// <summary>A type by full name (nested types with '+' or '.') or by unique short name, in the loaded assemblies.</summary>
        private static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type found)) return found;
            for (int pass = 0; pass < 2; pass++) {
                if (pass == 1) {
                    if (referencesLoaded) break;
                    referencesLoaded = true;
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().ToList())
                        foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                            try { Assembly.Load(reference); } catch (Exception) { }
                }
                List<Type> all = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic && !IsFramework(a.GetName().Name)).SelectMany(Types).ToList();
                List<Type> matches = all.Where(t => t.FullName == name || t.FullName?.Replace('+', '.') == name).ToList();
                if (matches.Count == 0) matches = all.Where(t => t.Name == name && !t.IsDefined(typeof(CompilerGeneratedAttribute), false)).ToList();
                if (matches.Count > 1) throw new ContentException("type name '" + name + "' is ambiguous: " + string.Join(", ", matches.Select(t => t.FullName)));
                if (matches.Count == 1) return types[name] = matches[0];
            }
            throw new ContentException("unknown type '" + name + "'");

            static bool IsFramework(string assembly) => assembly.StartsWith("System") || assembly.StartsWith("Microsoft")
                || assembly == "mscorlib" || assembly == "netstandard" || assembly.StartsWith("xunit");
            static IEnumerable<Type> Types(Assembly assembly)
            {
                try { return assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            }
        }
    }
}
