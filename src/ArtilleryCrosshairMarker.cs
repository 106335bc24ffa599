/*
 * Singleton marker that shows or hides itself by enabling its Image component, and starts hidden
 * when initialised.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArtilleryCrosshairMarker : MonoSingleton<ArtilleryCrosshairMarker>
{
    protected override void InternalInit()
    {
        SetActive(false);
    }

    protected override void InternalOnDestroy()
    {

    }

    public void SetActive(bool isActive)
    {
        GetComponent<Image>().enabled = isActive;
    }
}
