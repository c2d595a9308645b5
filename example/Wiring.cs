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
        /// view's own button ("button", "toggleButton") on the view's object, else a new child object
        /// named after the field; serializable classes, lists and arrays are created empty, null strings
        /// become "" (as Unity's serializer does). Fields of the engine and framework stand-ins are left
        /// to them.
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
                    // A view's own button sits on the view's object.
                    bool own = f.Name == "button" || f.Name == "toggleButton";
                    value = Add(own ? c.gameObject : newObject(f.Name, c.transform), ft, shared, newObject);
                }
                else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                else if (ft == typeof(UnityEngine.InputSystem.InputAction)) value = new UnityEngine.InputSystem.InputAction(f.Name);
                else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute)) && ft.GetConstructor(Type.EmptyTypes) != null)
                    value = Activator.CreateInstance(ft);
                if (value != null) f.SetValue(c, value);
            }
        }

        /// <summary>Adds a component to an object (unless it has one) and fills its fields.</summary>
        public static Component Add(GameObject go, Type type, IDictionary<Type, object> shared, Func<string, Transform, GameObject> newObject)
        {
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
