/*
 * Plays a pooled explosion effect, then puts its collision plane at ground height and fades out an
 * optional ground decal. After the decal has waited its delay and faded its alpha to zero, the
 * explosion recycles itself. ResetObject restores the decal's alpha for the next use.
 */
using System.Collections;
using Assets.Scripts.FX;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using UnityEngine;

public class Explosion : BaseEffect
{
    [SerializeField]
    private MeshRenderer _decal;

    [SerializeField]
    private float _decalDecayTime;

    [SerializeField]
    private float _decalDecayDelay;

    [SerializeField]
    private float _decalInitialAlpha = 0.5f;

    [Tooltip("The transform used by particle system as collision plane - will be set to ground height when the effect plays")]
    [SerializeField]
    private Transform _collisionPlane;

    private float _explosionScale = 1;

    public float ExplosionScale
    {
        get { return _explosionScale; }
        // Scales uniformly, so a value of 2 gives a local scale of (2, 2, 2).
        set
        {
            _explosionScale = value;
            gameObject.transform.localScale = Vector3.one * value;
        }
    }

    public override void Play()
    {
        base.Play();
        
        if (_collisionPlane != null)
        {
            _collisionPlane.SetPositionY(0);
        }

        if (!_decal)
        {
            return;
        }

        _decal.gameObject.SetActive(true);
        var pos = _decal.transform.position;
        // Raises the decal to 0.1, just above the collision plane at height 0.
        pos.y = 0.1f;
        _decal.transform.position = pos;
        StartCoroutine(FadeOutDecal());
    }

    private IEnumerator FadeOutDecal()
    {
        yield return new WaitForSeconds(_decalDecayDelay);
        var mat = _decal.material;
        // The color is read once, and the tween changes only its alpha, so the tint's RGB stays
        // the same.
        var col = mat.GetColor("_TintColor");
        yield return
            FastTween.Tween(_decalInitialAlpha,
                0.0f,
                _decalDecayTime,
                f =>
                {
                    col.a = f;
                    mat.SetColor("_TintColor", col);
                });

        // With a decal, the recycle comes after the decal delay plus the decay time.
        Recycle();
    }

    protected override void ResetObject()
    {
        // Sets the alpha back to its starting value, so a reused explosion's decal starts visible
        // again.
        if (_decal)
        {
            var mat = _decal.material;
            var col = mat.GetColor("_TintColor");
            col.a = _decalInitialAlpha;
            mat.SetColor("_TintColor", col);
        }
    }
}
