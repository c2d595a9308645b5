// Stand-in for the Unity engine: UnityEngine.Object (destroyed-equals-null, Instantiate, Destroy) and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => (object)o == null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null) return IsNull(b);
            if ((object)b == null) return a.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Clone(original, parent, worldPositionStays);

        /// <summary>Scene objects' components of type T, in hierarchy order (roots in creation order).</summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            var found = new List<T>();
            foreach (var go in EngineHost.sceneObjects.ToArray())
                if (go.transform.parent == null && !go.isAsset) found.AddRange(go.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        /// <summary>Immediate (Unity defers to the end of the frame): OnDisable, OnDestroy, children too.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: go.DestroyNow(); break;
                case Transform: Debug.LogError($"Can't destroy Transform component of '{obj.name}'."); break;
                case Component c: c.gameObject.RemoveComponent(c); break;
                default: obj.destroyed = true; break;
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only runs the type's constructor, non-public ones included; Unity's CreateInstance also
        /// calls Awake and OnEnable on the new object, which this stub never does.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    /// <summary>
    /// Object.Instantiate: deep clone of a hierarchy. Fields are copied memberwise (private and inherited too);
    /// references into the cloned hierarchy are remapped; arrays, lists and [Serializable] project classes are
    /// copied; delegates, [NonSerialized] fields and other non-serializable classes keep the clone's own value.
    /// </summary>
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Create(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var pairs = new List<(Component, Component)>();
            GameObject root = Structure(src, map, pairs, null);
            foreach (var (s, d) in pairs)
            {
                CopyFields(s, d, map);
                if (s is Behaviour sb) ((Behaviour)d)._enabled = sb._enabled;
            }
            root.name = src.name + "(Clone)";
            root.transform.SetParent(parent, false);
            if (parent != null && worldStays)
            {
                root.transform.position = src.transform.position;
                root.transform.rotation = src.transform.rotation;
            }
            root.assetRoot = false;
            root.Refresh();
            return (Object)map[original];
        }

        static GameObject Structure(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs, Transform parent)
        {
            var dst = new GameObject(src.name, false, src.transform is RectTransform);
            if (parent == null) dst.assetRoot = true; // no lifecycle until the whole clone is wired
            dst._activeSelf = src._activeSelf;
            dst.tag = src.tag;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.CopyFrom(src.transform);
            if (parent != null) dst.transform.Attach(parent);
            foreach (var c in src.components)
                if (!(c is Transform)) pairs.Add((c, (Component)(map[c] = dst.AddComponentRaw(c.GetType()))));
            foreach (var child in src.transform.children.ToArray()) Structure(child.gameObject, map, pairs, dst.transform);
            return dst;
        }

        static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static bool IsBookkeeping(Type t) =>
            t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

        /// <summary>
        /// Copies every instance field these flags reach, private ones included, down to the
        /// bookkeeping base types. Unity's Instantiate copies only serialized fields, so there a
        /// private field without SerializeField keeps the clone's constructed value, while here it
        /// is copied.
        /// </summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && !IsBookkeeping(t); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (Copy(f.GetValue(src), map, out object v)) f.SetValue(dst, v);
                }
        }

        /// <summary>False means "not copied": the clone keeps its own (constructed) value.</summary>
        static bool Copy(object v, Dictionary<object, object> map, out object result)
        {
            result = v;
            if (v == null) return true;
            if (v is Object uo)
            {
                if (map.TryGetValue(uo, out var m)) result = m;
                return true;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return true;
            if (v is Delegate) return false;
            if (t.IsValueType)
            {
                if (t.Assembly == typeof(object).Assembly || t.Assembly == typeof(Object).Assembly) return true;
                result = RuntimeHelpers.GetObjectValue(v); // boxed copy
                CopyFields(v, result, map);
                return true;
            }
            if (map.TryGetValue(v, out var done))
            {
                result = done;
                return true;
            }
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = result = na;
                for (int i = 0; i < a.Length; i++)
                    if (Copy(a.GetValue(i), map, out var e)) na.SetValue(e, i);
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = result = nl;
                foreach (var item in (IList)v) nl.Add(Copy(item, map, out var e) ? e : null);
                return true;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                map[v] = result = Create(t);
                CopyFields(v, result, map);
                return true;
            }
            return false;
        }
    }
}
