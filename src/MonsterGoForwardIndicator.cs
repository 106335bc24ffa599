/*
 * Flashes a hint image to prompt the local monster player to move. The indicator turns on when the
 * local unit spawns, but only if that unit is not an army unit. After BindToMonster supplies a
 * transform, Update compares the monster's x each frame with the previous frame's x. A move the
 * wrong way for the configured direction, or standing still longer than _idleShowTime, starts a
 * coroutine. The coroutine fades the image in and out _flashAmount times, then waits _cooldownTime
 * before another flash can begin.
 */
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class MonsterGoForwardIndicator : MonoBehaviour
{
    public enum TravelDirectionType
    {
        Left = 0,
        Right = 1
    }
    [SerializeField]
    private TravelDirectionType _travelDirection;
    [SerializeField]
    private TweenEases.EaseType _easeType;
    [SerializeField]
    private int _flashAmount = 5;
    [SerializeField]
    private float _flashingTime = 0.37f;
    [SerializeField]
    [Range(0, 10f)]
    private float _cooldownTime = 5f;
    [Range(1, 10f)]
    [SerializeField]
    private float _idleShowTime = 3f;

    /// <summary>
    /// Despite its name, _maxTravel holds the previous frame's x and is overwritten every frame.
    /// </summary>
    private float _maxTravel;
    private Image _image;
    private Transform _monsterTransform;
    public Transform MonsterTransform
    {
        get { return _monsterTransform; }
    }

    private bool _isTweening;
    private bool _isActive;
    private float _previousMonsterPosition;
    private float _timeInSamePosition;

    private void Awake()
    {
        _image = GetComponent<Image>();
        _image.enabled = false;

        PlayerControllerClient.LocalUnitSpawned += Activate;
    }

    private void OnDestroy()
    {
        PlayerControllerClient.LocalUnitSpawned -= Activate;
    }

    private void OnDisable()
    {
        // Deactivation stops the flash coroutine, so its state is reset here.
        _isTweening = false;
        _image.enabled = false;
    }

    private void Activate()
    {
        // A missing player or unit, or an army unit, turns the whole GameObject off, which also
        // stops Update.
        if(PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || PlayerControllerClient.Me.Unit.IsArmy)
        {
            _isActive = false;
            gameObject.SetActive(false);

            return;
        }

        _isActive = true;
        gameObject.SetActive(true);
    }

    public void BindToMonster(BaseMonster monster)
    {
        _monsterTransform = monster.transform;
        // Seeding the previous x here keeps the first Update from comparing against zero.
        _maxTravel = _monsterTransform.position.x;
    }

    private void Update()
    {
        TryActivateTween();
    }

    private void TryActivateTween()
    {
        if(!_isActive || _monsterTransform == null)
        {
            return;
        }

        var shouldAnimate = false;
        var newPosition = _monsterTransform.position.x;

        switch(_travelDirection)
        {
            case TravelDirectionType.Left:
                // For Left, x rising from 10 to 12 triggers a flash, while x falling from 10 to 8
                // does not; Right is the reverse.
                if(newPosition > _maxTravel)
                {
                    shouldAnimate = true;
                }
                break;
            case TravelDirectionType.Right:
                if(newPosition < _maxTravel)
                {
                    shouldAnimate = true;
                }
                break;
        }

        // Check if monster has been waiting for some time.
        if (Mathf.Approximately(_previousMonsterPosition, newPosition))
        {
            _timeInSamePosition += Time.deltaTime;

            // With _idleShowTime at 3, a flash starts after just over three seconds without an x
            // change. The timer is not reset when the flash starts, so a monster that stays still
            // flashes again after every cooldown.
            if(_timeInSamePosition > _idleShowTime)
            {
                shouldAnimate = true;
            }
        }
        else
        {
            _timeInSamePosition = 0f;
        }

        _maxTravel = newPosition;
        _previousMonsterPosition = newPosition;

        // While a flash or its cooldown is running, triggers are dropped rather than queued.
        if(_isTweening || !shouldAnimate)
        {
            return;
        }

        StartCoroutine(ActivateFlashTween());
    }

    private IEnumerator ActivateFlashTween()
    {
        _isTweening = true;

        _image.enabled = true;

        for(var flashIndex = 0; flashIndex < _flashAmount; flashIndex++)
        {
            // Each cycle fades in and then out, so 5 flashes at 0.37 s take 3.7 s before the
            // cooldown starts.
            yield return FastTween.Tween(0f, 1f, _flashingTime, Fade, _easeType);
            yield return FastTween.Tween(1f, 0f, _flashingTime, Fade, _easeType);
        }

        _image.enabled = false;

        yield return new WaitForSeconds(_cooldownTime);

        _isTweening = false;
    }

    private void Fade(float alpha)
    {
        // Fade replaces the whole colour with white, so any tint set on the Image is lost.
        _image.color = new Color(1, 1, 1, alpha);
    }
}
