/*
 * A MonoBehaviour component whose Start and Update hooks do nothing when Unity calls them.
 */
using UnityEngine;

public class SecondaryImageButton : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
