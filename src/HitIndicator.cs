/*
 * Flashes a hit marker when damage is dealt. This singleton plays its AudioSource if present, and
 * fades its Image from opaque white to transparent over _fadeTime seconds before disabling it.
 */
using System.Collections;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

public class HitIndicator : MonoSingleton<HitIndicator>
{
    [SerializeField]
    private float _fadeTime;

    private AudioSource _audioSource;
    private Image _image;

    public void FlashDamageDone()
    {
        if (_audioSource)
        {             
            _audioSource.Play();
        }
        
        if (_image)
        {
            _image.enabled = true;    
            // Stopping the running fade lets a rapid second hit restart the flash at full opacity
            // instead of two fades fighting over the alpha.
            StopAllCoroutines();
            StartCoroutine(FadeImage());
        }
    }
    
    private IEnumerator FadeImage()
    {
        var color = Color.white;
        yield return FastTween.Tween(1.0f, 0.0f, _fadeTime,
            f =>
            {
                color.a = f;
                _image.color = color;
            });
        
        _image.enabled = false;
    }

    protected override void InternalInit()
    {
        _audioSource = GetComponent<AudioSource>();
        _image = GetComponent<Image>();
    }

    protected override void InternalOnDestroy()
    {
    }
}
