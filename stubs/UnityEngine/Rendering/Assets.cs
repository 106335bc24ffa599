// Stand-in for the engine's rendering assets (Material, Shader, Texture, Sprite, Mesh), written from this
// project's callers: nothing is drawn; they hold the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            _properties = new Dictionary<int, object>(source._properties);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Vector2 mainTextureOffset
        {
            get => (Vector2)Get(Shader.PropertyToID("_MainTex_ST_Offset"), Vector2.zero);
            set => _properties[Shader.PropertyToID("_MainTex_ST_Offset")] = value;
        }

        /// <summary>True once the property has a value (there is no shader to declare it).</summary>
        public bool HasProperty(int nameID) => _properties.ContainsKey(nameID);

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => (Color)Get(nameID, Color.white);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _properties[nameID] = value;
        public float GetFloat(int nameID) => (float)Get(nameID, 0f);
        public void SetFloat(int nameID, float value) => _properties[nameID] = value;
        public void SetTexture(string name, Texture value) => _properties[Shader.PropertyToID(name)] = value;
        public void SetTextureOffset(string name, Vector2 value) => _properties[Shader.PropertyToID(name + "_ST_Offset")] = value;
        public void SetTextureScale(string name, Vector2 value) => _properties[Shader.PropertyToID(name + "_ST_Scale")] = value;

        private object Get(int nameID, object fallback) => _properties.TryGetValue(nameID, out object value) ? value : fallback;
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        /// <summary>A number per property name, the same for the same name.</summary>
        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
            return id;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        internal Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect, name = texture.name };
    }

    public class Mesh : Object
    {
        /// <summary>
        /// The getter returns the stored array itself, so changing its elements changes the mesh in
        /// this stub, while Unity's Mesh.uv returns a copy that must be assigned back.
        /// </summary>
        public Vector2[] uv { get; set; } = new Vector2[0];
    }
}
