/*
 * Holds a loading path that is set through SetModelLoadingPath and read back through Path.
 */
using UnityEngine;

public class Model : MonoBehaviour
{
    #region Property Accessors

    public string Path
        { get { return _path; } }

    #endregion

    private string _path;

    #region Public Members

    public void SetModelLoadingPath(string path)
    {
        _path = path;
    }

    #endregion
}
