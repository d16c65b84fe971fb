// Builder helpers shared by the scene files: objects with components under a parent, boxes,
// materials, animation clips, and the editor's filling of a component's empty reference fields.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class SceneKit
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// A world object under parent at a local position, with the given components.
        /// </summary>
        public static GameObject Obj(string name, Transform parent, Vector3 localPosition, params Type[] types)
        {
            var go = new GameObject(name, types);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>
        /// A UI object (with a RectTransform) under parent, with the given components.
        /// </summary>
        public static GameObject Ui(string name, Transform parent, params Type[] types)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            foreach (Type type in types)
            {
                go.AddComponent(type);
            }
            return go;
        }

        public static T Ui<T>(string name, Transform parent) where T : Component
        {
            return Ui(name, parent, typeof(T)).GetComponent<T>();
        }

        /// <summary>
        /// A button: an image with a fixed caption under it.
        /// </summary>
        public static GameObject Button(string name, Transform parent, string caption)
        {
            GameObject button = Ui(name, parent, typeof(Image));
            Ui<Text>("Caption", button.transform).text = caption;
            return button;
        }

        public static BoxCollider Box(GameObject go, Vector3 size, bool trigger)
        {
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        public static Material Mat(string name)
        {
            return new Material(Shader.Find("Standard")) { name = name };
        }

        /// <summary>
        /// Adds a clip of the given length to the animation, with an event calling endEvent at its end.
        /// </summary>
        public static void Clip(Animation anim, string name, float length, string endEvent = null)
        {
            var clip = new AnimationClip { name = name, length = length };
            if (endEvent != null)
            {
                clip.AddEvent(new AnimationEvent { time = length, functionName = endEvent });
            }
            anim.AddClip(clip, name);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, value);
        }

        /// <summary>
        /// As the editor does when a scene is made: each serialized reference field of an engine type
        /// that is still empty gets a new child object (under `under`, else the component's object)
        /// holding a component of that type; an empty array gets one element under each of
        /// arrayParents (two under the component's object when none are given).
        /// </summary>
        public static T Fill<T>(T component, Transform under = null, Transform[] arrayParents = null) where T : Component
        {
            under = under ?? component.transform;
            arrayParents = arrayParents ?? new[] { component.transform, component.transform };
            for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
                    {
                        continue;
                    }
                    Type type = f.FieldType;
                    if (type.IsArray && Fillable(type.GetElementType()))
                    {
                        var current = (Array)f.GetValue(component);
                        if (current != null && current.Length > 0)
                        {
                            continue;
                        }
                        Array made = Array.CreateInstance(type.GetElementType(), arrayParents.Length);
                        for (int i = 0; i < made.Length; i++)
                        {
                            made.SetValue(Make(type.GetElementType(), f.Name + i, arrayParents[i]), i);
                        }
                        f.SetValue(component, made);
                    }
                    else if (Fillable(type) && (f.GetValue(component) as UnityEngine.Object) == null)
                    {
                        f.SetValue(component, Make(type, f.Name, under));
                    }
                }
            }
            return component;
        }

        static bool Fillable(Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Material))
            {
                return true;
            }
            return typeof(Component).IsAssignableFrom(type) && type.Namespace != null && type.Namespace.StartsWith("UnityEngine")
                && (!type.IsAbstract || type == typeof(Renderer));
        }

        static object Make(Type type, string name, Transform parent)
        {
            if (type == typeof(Material))
            {
                return Mat(name);
            }
            bool ui = parent is RectTransform || type == typeof(RectTransform) || type.Namespace == "UnityEngine.UI";
            GameObject go = ui ? Ui(name, parent) : Obj(name, parent, Vector3.zero);
            if (type == typeof(GameObject))
            {
                return go;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                return go.transform;
            }
            return go.AddComponent(type == typeof(Renderer) ? typeof(MeshRenderer) : type);
        }
    }
}
