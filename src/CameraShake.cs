using Assets.Scripts.Player.Controller;
using UnityEngine;

/// <summary>
/// Shakes the camera it sits on. A shake is felt by the local player's unit: full at the source,
/// fading to nothing at maxDistance; the strongest shake wins and then decays every frame.
/// </summary>
public class CameraShake : MonoSingleton<CameraShake>
{
    public const float DefaultDecay = 0.002f;

    private float _intensity;
    private float _decay;
    private Vector3 _offset;

    public void ShakeByDistance(Transform source, float intensity, float maxDistance, float decay = DefaultDecay)
    {
        if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || maxDistance <= 0f)
        {
            return;
        }

        float distance = Vector3.Distance(source.position, PlayerControllerClient.Me.Unit.transform.position);
        float felt = intensity * (1f - Mathf.Clamp01(distance / maxDistance));
        if (felt > _intensity)
        {
            _intensity = felt;
            _decay = decay;
        }
    }

    private void LateUpdate()
    {
        transform.localPosition -= _offset;
        _offset = _intensity > 0f ? Random.insideUnitSphere * _intensity : Vector3.zero;
        transform.localPosition += _offset;
        _intensity = Mathf.Max(0f, _intensity - _decay);
    }
}
