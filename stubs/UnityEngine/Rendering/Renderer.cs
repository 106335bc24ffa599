// Stand-in for the engine's renderers, written from this project's callers: nothing is drawn; the values set
// are kept. Reading .material (or MeshFilter.mesh) gives the renderer (or a clone of it) its own copy first, as
// the engine does.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[1];
        [System.NonSerialized] private bool _ownsMaterial;

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set => _sharedMaterials = (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set
            {
                if (_sharedMaterials.Length == 0) _sharedMaterials = new Material[1];
                _sharedMaterials[0] = value;
            }
        }

        public Material material
        {
            get
            {
                if (!_ownsMaterial) sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                _ownsMaterial = true;
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                _ownsMaterial = true;
            }
        }

        /// <summary>There is no mesh data here: the bounds are a unit box scaled and placed like the transform.</summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[2];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => _positions.Length;
            set => System.Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }

    public class MeshFilter : Component
    {
        [System.NonSerialized] private bool _ownsMesh;

        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (!_ownsMesh) sharedMesh = sharedMesh != null ? Object.Instantiate(sharedMesh) : new Mesh();
                _ownsMesh = true;
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                _ownsMesh = true;
            }
        }
    }
}
