using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Marks a static method that builds what the named level's scene holds.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SceneAttribute : Attribute
    {
        public readonly string Name;

        public SceneAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>Helpers that build scene objects the way the scene files would hold them.</summary>
    public static class Kit
    {
        /// <summary>The [Scene] builder for a level, if the tests have one.</summary>
        public static MethodInfo Builder(string level)
        {
            return typeof(Kit).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.GetCustomAttribute<SceneAttribute>()?.Name == level);
        }

        /// <summary>
        /// Gives every empty inspector field of the component that holds a scene object (a component
        /// or a GameObject) a child object named after the field, as the scene would have linked it.
        /// </summary>
        public static T Wire<T>(T component) where T : Component
        {
            for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
                    if (!serialized || f.GetValue(component) as UnityEngine.Object || f.FieldType == typeof(Avatar))
                        continue;
                    if (f.FieldType == typeof(GameObject))
                        f.SetValue(component, Scenes.Child(component.transform, f.Name));
                    else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                        f.SetValue(component, Scenes.Child(component.transform, f.Name).AddComponent(f.FieldType));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)
                        && typeof(Component).IsAssignableFrom(f.FieldType.GetGenericArguments()[0]) && !(f.GetValue(component) is IList list && list.Count > 0))
                    {
                        var items = (IList)Activator.CreateInstance(f.FieldType);
                        items.Add(Scenes.Child(component.transform, f.Name).AddComponent(f.FieldType.GetGenericArguments()[0]));
                        f.SetValue(component, items);
                    }
                }
            }
            return component;
        }

        /// <summary>A popup under the anchor, with its inspector fields wired.</summary>
        public static T Popup<T>(Transform anchor) where T : BasePopup
        {
            return Wire(Scenes.Popup<T>(anchor, typeof(T).Name));
        }

        /// <summary>
        /// The top bar every menu screen holds: help and achievements buttons, the token widget and
        /// the profile widget.
        /// </summary>
        public static TopHUD TopHud()
        {
            var hud = new GameObject("TopHUD");
            hud.SetActive(false);
            TopHUD top = hud.AddComponent<TopHUD>();
            top.tokenWidget = Wire(Scenes.Add<TokenWidget>(hud.transform, "Token Widget"));
            Scenes.Add<TweenScale>(top.tokenWidget.transform, "Token");
            GameObject gain = Scenes.Add<UILabel>(top.tokenWidget.transform, "TokenGain").gameObject;
            gain.AddComponent<TweenScale>();
            gain.AddComponent<TweenAlpha>();
            top.profileWidget = Wire(Scenes.Add<ProfileWidget>(hud.transform, "Profile Widget"));
            top.profileWidget.PlayerName.gameObject.AddComponent<LimitedText>();
            Wire(top);
            hud.SetActive(true);
            return top;
        }
    }
}
