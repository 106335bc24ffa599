/*
 * Each time it is enabled on a client, shows one randomly chosen child of the model container and
 * hides the rest.
 */
using Assets.Scripts.Networking;
using JetBrains.Annotations;
using UnityEngine;

[UsedImplicitly]
public class PavementProjectileVisual : MonoBehaviour
{
    [SerializeField]
    private Transform _modelContainer;

    private void OnEnable()
    {
        if (_modelContainer == null || _modelContainer.childCount == 0 || !WelrenexNetworkManager.IsClient)
        {
            return;
        }

        // Integer Random.Range excludes its upper bound, so every child index from 0 to count
        // minus one can be chosen.
        var randomModelIndex = Random.Range(0, _modelContainer.childCount);

        for (int i = 0; i < _modelContainer.childCount; i++)
        {
            _modelContainer.GetChild(i).gameObject.SetActive(i == randomModelIndex);
        }
    }
}
