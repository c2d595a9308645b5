// The host's part of Unity's serializer: sets private [SerializeField] and [Cached] fields, and fills
// the scene references a scene file would hold (a child object per missing view, as a scene would have
// one). Reflection only; no game behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galnefen.Attributes;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BeastBreaker.Example
{
    public static class Wiring
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static FieldInfo Field(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Inst);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }

        /// <summary>Sets a field (public, private or inherited) by name; returns the target for chaining.</summary>
        public static T Set<T>(this T target, string name, object value)
        {
            Field(target.GetType(), name).SetValue(target, value);
            return target;
        }

        public static object Get(this object target, string name) => Field(target.GetType(), name).GetValue(target);

        public static T Get<T>(this object target, string name) => (T)target.Get(name);

        /// <summary>Reads a property (public or private) by name.</summary>
        public static T Prop<T>(this object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, Inst);
                if (p != null) return (T)p.GetValue(target);
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }

        /// <summary>The fields Unity would serialize or [Cached] would fill, base classes included.</summary>
        public static IEnumerable<FieldInfo> SceneFields(Type type)
        {
            for (var t = type; t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
            {
                foreach (var f in t.GetFields(Inst))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.Name.Contains('<')) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(CachedAttribute))) yield return f;
                }
            }
        }

        static bool IsNull(object v) => v == null || (v is Object o && o == null);

        /// <summary>
        /// Fills what a scene file would hold for this component and, recursively, for the objects it
        /// creates: a reference to a shared scene object of the field's type if there is one, else a
        /// component of the same type on this object or an ancestor for [Cached] and group fields,
        /// else a new child object named after the field; serializable classes, lists and arrays
        /// are created empty, null strings become "" (as Unity's serializer does).
        /// </summary>
        public static void Fill(Component c, IDictionary<Type, object> shared, Func<string, Transform, GameObject> newObject)
        {
            foreach (var f in SceneFields(c.GetType()))
            {
                if (!IsNull(f.GetValue(c))) continue;
                var ft = f.FieldType;
                object value = null;
                if (ft == typeof(string)) value = "";
                else if (shared.TryGetValue(ft, out var s)) value = s;
                else if (ft == typeof(GameObject)) value = newObject(f.Name, c.transform);
                else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                {
                    // A view's own button sits on the view's object; a button's group is an ancestor.
                    Component found = null;
                    if (f.Name == "button" || f.Name == "toggleButton")
                        found = Add(c.gameObject, ft, shared, newObject);
                    if (IsNull(found) && f.Name == "group") found = FindInParents(c.transform, ft);
                    value = IsNull(found) ? Add(newObject(f.Name, c.transform), ft, shared, newObject) : found;
                }
                else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                else if (ft == typeof(UnityEngine.InputSystem.InputAction)) value = new UnityEngine.InputSystem.InputAction(f.Name);
                else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute)) && ft.GetConstructor(Type.EmptyTypes) != null)
                    value = Activator.CreateInstance(ft);
                if (value != null) f.SetValue(c, value);
            }
        }

        static Component FindInParents(Transform t, Type type)
        {
            for (var p = t; p != null; p = p.parent)
            {
                var found = p.gameObject.GetComponent(type);
                if (!IsNull(found)) return found;
            }
            return null;
        }

        /// <summary>Adds a component (and what it requires) to an object and fills its fields.</summary>
        public static Component Add(GameObject go, Type type, IDictionary<Type, object> shared, Func<string, Transform, GameObject> newObject)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && IsNull(go.GetComponent(req))) go.AddComponent(req);
            }
            // Views with a tooltip read the ToggleButton on their own object.
            if (typeof(BeastBreaker.UI.ShowTooltipWhenSelected).IsAssignableFrom(type) && IsNull(go.GetComponent(typeof(Galnefen.ToggleButton))))
                Add(go, typeof(Galnefen.ToggleButton), shared, newObject);
            var c = go.GetComponent(type);
            if (IsNull(c)) c = go.AddComponent(type);
            Fill(c, shared, newObject);
            return c;
        }
    }
}
