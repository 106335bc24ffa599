/*
 * Sets hide flags on its own object, or on it and its children; includeParent matters only with
 * includeChildren. GetComponentsInChildren includes the object's own Transform but skips inactive
 * children.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HideFlagUtil : MonoBehaviour
{
    public void SetHideFlags(HideFlags hideFlags, bool includeChildren = false, bool includeParent = true)
    {
        if (includeChildren)
        {
            var transforms = GetComponentsInChildren<Transform>();
            foreach (var child in transforms)
            {
                if (child == transform && !includeParent)
                {
                    continue;
                }
                child.gameObject.hideFlags = hideFlags;
            }
        }
        else
        {
            gameObject.hideFlags = hideFlags;
        }
    }
}
