// What the client scenes are made of, built in code as the engine's scene files held them: canvases, texts,
// images and buttons, serialized fields set as the inspector set them, and blank placeholder art.
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    internal static class ClientUi
    {
        /// <summary>A root canvas (or a nested one under <paramref name="parent"/>).</summary>
        public static GameObject Canvas(string name, Transform parent = null)
        {
            var canvas = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
            if (parent != null) canvas.transform.SetParent(parent, false);
            return canvas;
        }

        /// <summary>A UI object (with a RectTransform) under <paramref name="parent"/>.</summary>
        public static GameObject Node(Transform parent, string name, params Type[] components)
        {
            var node = new GameObject(name, typeof(RectTransform));
            if (parent != null) node.transform.SetParent(parent, false);
            foreach (Type type in components) node.AddComponent(type);
            return node;
        }

        public static GameObject Node(GameObject parent, string name, params Type[] components) => Node(parent.transform, name, components);

        /// <summary>An object that starts inactive, as scene objects shown later by code do.</summary>
        public static GameObject Hidden(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        public static Text Label(GameObject parent, string name, string text = "") => Label(parent.transform, name, text);

        public static Text Label(Transform parent, string name, string text = "")
        {
            var label = Node(parent, name).AddComponent<Text>();
            label.text = text;
            return label;
        }

        public static TextMeshProUGUI TmpLabel(GameObject parent, string name, string text = "")
        {
            var label = Node(parent, name).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        /// <summary>A text read through the game's TextAdapter (Text underneath).</summary>
        public static Assets.Scripts.UI.TextAdapter AdaptedLabel(GameObject parent, string name, string text = "")
        {
            return Label(parent, name, text).gameObject.AddComponent<Assets.Scripts.UI.TextAdapter>();
        }

        public static Image Image(GameObject parent, string name)
        {
            var image = Node(parent, name).AddComponent<Image>();
            image.sprite = Sprite(name);
            return image;
        }

        /// <summary>A button with an image and, given a label, a child text; <paramref name="click"/> is its persistent onClick target.</summary>
        public static Button Button(GameObject parent, string name, string label, UnityAction click = null)
        {
            GameObject node = Node(parent, name, typeof(Image));
            var button = node.AddComponent<Button>();
            if (label != null) Label(node, "Label", label);
            if (click != null) button.onClick.AddListener(click);
            return button;
        }

        public static Toggle Toggle(GameObject parent, string name, string label)
        {
            GameObject node = Node(parent, name, typeof(Image));
            var toggle = node.AddComponent<Toggle>();
            if (label != null) Label(node, "Label", label);
            return toggle;
        }

        public static InputField Input(GameObject parent, string name)
        {
            return Node(parent, name, typeof(Image)).AddComponent<InputField>();
        }

        /// <summary>A blank placeholder sprite standing in for the missing art of that name.</summary>
        public static Sprite Sprite(string name)
        {
            return new Sprite { name = name };
        }

        /// <summary>Sets a serialized field (private ones too, declared on the type or a base type), as the inspector did.</summary>
        public static T Set<T>(T target, string field, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info == null) continue;
                info.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
