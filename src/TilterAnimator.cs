using UnityEngine;

/// <summary>
/// Rocks its transform forward and back once, as a vehicle does when it stops.
/// </summary>
public class TilterAnimator : MonoBehaviour
{
    [SerializeField]
    private float _maxAngle = 4f;

    private float _duration;
    private float _elapsed;

    public void Play(float duration)
    {
        _duration = duration;
        _elapsed = 0f;
    }

    private void Update()
    {
        if (_elapsed >= _duration)
        {
            return;
        }

        _elapsed = Mathf.Min(_elapsed + Time.deltaTime, _duration);
        transform.localRotation = Quaternion.Euler(_maxAngle * Mathf.Sin(Mathf.PI * _elapsed / _duration), 0f, 0f);
    }
}
