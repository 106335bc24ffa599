/*
 * Sets a quad's texture coordinates so the texture spans the object's world scale times a
 * multiplier. In the editor this runs every frame; in play mode it applies once in Start and then
 * disables itself.
 */
using UnityEngine;

[ExecuteInEditMode]
public class QuadTile : MonoBehaviour
{
    #region Private Members

    private Mesh _mesh;

    #endregion

    #region Editor Settings

    [Tooltip("The tiling multiplier factor")]
    [Range(0.0f, 10.0f)]
    [SerializeField]
    private float _multiplier = 1.0f;

    #endregion

    #region Unity

    private void Awake()
    {
        _mesh = GetMesh();
    }

    private void Start()
    {
        UpdateQuadTile();
    }

    private void Update()
    {
        if (Application.isPlaying)
        {
            enabled = false;
            return;
        }

        UpdateQuadTile();
    }

    private void UpdateQuadTile()
    {
        // Writing the array back through uv is what applies the change to the mesh.
        _mesh.uv = SetupUvMap(_mesh.uv);
    }

    #endregion

    #region Helper Methods

    private Mesh GetMesh()
    {
        if (Application.isPlaying)
        {
            return GetComponent<MeshFilter>().mesh;
        }

        // Warning, this will create assets not in use. They need to be cleaned up to
        // reduce file footprint.
        var meshFilter = GetComponent<MeshFilter>();
        // Outside play mode, the mesh is cloned so UV edits touch only this object's copy and not
        // the shared asset.
        var newMesh = Instantiate(meshFilter.sharedMesh);
        meshFilter.mesh = newMesh;
        return newMesh;
    }

    private Vector2[] SetupUvMap(Vector2[] meshUVs)
    {
        // With lossyScale (4, 2) and multiplier 1, coordinates span 0 to 4 across and 0 to 2 up.
        // The mesh needs at least four UV entries, which are assigned to corners by vertex index.
        float xs = transform.lossyScale.x * _multiplier;
        float ys = transform.lossyScale.y * _multiplier;
        meshUVs[0] = new Vector2(0, 0);
        meshUVs[1] = new Vector2(xs, ys);
        meshUVs[2] = new Vector2(xs, 0);
        meshUVs[3] = new Vector2(0, ys);
        return meshUVs;
    }

    #endregion
}
