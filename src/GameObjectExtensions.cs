/*
 * Extensions that set a layer on an object and all its descendants depth-first, and give a promise
 * tied to an object becoming active.
 */
using RSG;
using UnityEngine;
using Assets.Scripts.Utils;

public static class GameObjectExtensions
{
    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        if (gameObject == null) return;

        gameObject.layer = layer;
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            gameObject.transform.GetChild(i).gameObject.SetLayerRecursively(layer);
        }
    }

    //Promise that resolves once the GameObject is active
    public static IPromise WaitForGameObjectActive(this GameObject gameObject)
    {
        // A destroyed object fails the Unity null check; activeInHierarchy also needs every parent
        // active.
        return PromiseUtils.WaitForCondition(() => gameObject && gameObject.activeInHierarchy, 5f);
    }
}
