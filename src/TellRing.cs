/*
 * A one-shot ring marker. Animate places it just above a point at five times unit scale. After an
 * optional delay the ring shrinks to nothing while its tint fades in, and then it destroys itself.
 */
using System.Collections;
using Assets.Scripts.Utils;
using UnityEngine;

public class TellRing : MonoBehaviour
{
    private MeshRenderer _meshRenderer;

    private void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
    }

    public void Animate(Vector3 target, float duration, float delay= 0)
    {
        transform.position = target + Vector3.up * 0.1f;
        transform.localScale = Vector3.one * 5;
        // Hidden until the delay passes, so the ring doesn't show at full size while waiting.
        _meshRenderer.enabled = false;
        StartCoroutine(DecreaseRingSize(duration, delay));
    }

    private IEnumerator DecreaseRingSize(float time, float delay)
    {
        yield return new WaitForSeconds(delay);
        _meshRenderer.enabled = true;
        Vector3 initialScale = transform.localScale;
        var mat = _meshRenderer.material;
        var color = mat.GetColor("_TintColor");
        yield return FastTween.Tween(1f, 0f, time, f =>
        {
            transform.localScale = initialScale * f;
            // Alpha rises as the scale falls: f = 0.25 gives scale 5 × 0.25 = 1.25 and alpha 0.75.
            color.a = 1- f;
            mat.SetColor("_TintColor",color);
        });
        Destroy(gameObject);
    }
}
