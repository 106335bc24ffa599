/*
 * Poolable bullet trail that, when fired, moves its mesh in a straight line from start to target
 * at a set speed, then hides it and returns itself to the pool after a short delay. Awake caches
 * the base scale and the renderer and randomises mesh length and speed once per instance. Each
 * Fire takes the material and scale for local or remote shots from EffectManager.
 */
using System.Collections;
using Assets.Scripts;
using Assets.Scripts.Utils;
using UnityEngine;

/// <summary>
/// Represents a bullet trail fired from the mining laser to a mining target.
/// </summary>
public class BulletTrail : BaseBulletTrail
{
	#region Editor Serialized Fields

	[Tooltip("The renderer for this bullet trail")]
	[SerializeField]
	private Renderer _bulletRenderer;

	/// <summary>
	/// Given in units per second, so flight time is distance divided by this value; for example, 50
	/// units at 25 takes 2 seconds.
	/// </summary>
	[SerializeField]
	private float _animationSpeed = 25f;

	/// <summary>
	/// Random spread applied once in Awake to the mesh's y scale and to the speed; 0.3 picks values
	/// between 70% and 130%.
	/// </summary>
	[SerializeField, Range(0f, 1f)]
	private float _sizeDifference = 0.3f;

	[SerializeField, Range(0.1f, 3f)]
	private float _recycleTime = 0.1f;

	#endregion

	/// <summary>
	/// Captured before any remote multiplier, so each fire scales from the prefab's own size.
	/// </summary>
	private Vector3 _baseScale;

	#region Unity Methods

	private void Awake()
	{
		_baseScale = transform.localScale;
		// The serialized renderer is replaced by the first child MeshRenderer, and without one the
		// object destroys itself.
		_bulletRenderer = GetComponentInChildren<MeshRenderer>();
		if (!_bulletRenderer)
		{
			UnityEngine.Debug.LogError("Failed to find bullet renderer!");
			Destroy(gameObject);
			return;
		}

		TryHandleSizeDifference();
	}

	#endregion

	#region Private Methods

	private void TryHandleSizeDifference()
	{
		// A zero spread leaves the serialized speed and mesh scale unchanged.
		if (_sizeDifference.Equals(0f))
		{
			return;
		}

		var scale = _bulletRenderer.transform.localScale;
		scale.y = Random.Range(scale.y * (1f - _sizeDifference), scale.y * (1f + _sizeDifference));
		_animationSpeed = Random.Range(_animationSpeed * (1f - _sizeDifference), _animationSpeed * (1f + _sizeDifference));
		_bulletRenderer.transform.localScale = scale;
	}

	#endregion

	#region Public Methods

	public override void Fire(Vector3 start, Vector3 target, bool isRemoteProjectile)
	{
		StartCoroutine(FireInternal(start, target, isRemoteProjectile));
	}

	public IEnumerator FireInternal(Vector3 start, Vector3 target, bool isRemoteProjectile)
	{
		_bulletRenderer.enabled = true;
		Material material;

		if (isRemoteProjectile)
		{
			// Scaling is applied to the original scale on each remote fire, so it does not
			// accumulate.
			transform.localScale = _baseScale * EffectManager.Instance.RemoteEffectScaleMultiplier;
			material = EffectManager.Instance.RemoteBulletMaterial;
		}
		else
		{
			transform.localScale = _baseScale;
			material = EffectManager.Instance.LocalBulletMaterial;
		}

		_bulletRenderer.sharedMaterial = material;

		//Setup starting position
		var delta = target - start;
		var direction = delta.normalized;

		// The trail starts half a unit toward the target and faces it before the tween takes over
		// its position.
		transform.position = start + direction * 0.5f;

		//Setup orientation
		transform.forward = direction;

		var distance = delta.magnitude;

		//Setup animation
		yield return FastTween.Tween(start, target, distance / _animationSpeed, (vector3) =>
		{
			transform.position = vector3;
		}, TweenEases.EaseType.linear);
		// The trail is hidden once the tween ends but stays alive for _recycleTime, after which
		// Recycle hands it back to the pool.
		_bulletRenderer.enabled = false;

		yield return new WaitForSeconds(_recycleTime);

		Recycle();
	}

	#endregion

	#region  PoolableMonoBehaviour implementation

	/// <summary>
	/// Nothing to reset, since Fire sets visibility, scale, material and position on every use.
	/// </summary>
	protected override void ResetObject()
	{
		//Nothing here
	}

	#endregion
}
