/*
 * Places a ring under a unit and arrows around it that point along the ground toward targets. For
 * a bound non-monster unit the targets are the unburrowed monsters, tracked through spawn, burrow
 * and death events. For a bound monster the target is the defense point, kept at index 0.
 * _targetTransforms and _arrowIndicators are matched by index, arrows are created lazily in
 * LateUpdate, and removals go through RemoveTargetIndex to keep both lists aligned. When the unit
 * dies, the indicators and this component are destroyed, and OnDestroy unsubscribes the static
 * events.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.UI;
using Assets.Scripts.UI.World;
using Assets.Scripts.Utils;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Types;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class WorldUIController : MonoBehaviour
{
	#region Constants

	/// <summary>
	/// Added to _height when the ring is placed, lifting it slightly above that height.
	/// </summary>
	private const float WORLD_UI_OFFSET = 0.15f;

	#endregion Constants

	#region Editor Exposed Fields

	[Tooltip("The player World UI ring prefab")]
	[SerializeField]
	private GameObject _ringPrefab;
	[Tooltip("The friend World UI ring prefab")]
	[SerializeField]
	private FriendRingIndicator _friendRingPrefab;
	[Tooltip("The target UI arrow prefab")]
	[SerializeField]
	private ArrowIndicatorUi _arrowPrefab;
	/// <summary>
	/// Used as the ring's uniform scale, and the ring's z scale in turn sets the arrow offset.
	/// </summary>
	[Tooltip("The desired radius of the World UI ring")]
	[JsonProperty]
	[SerializeField]
	private float _radius;
	[Tooltip("The height at which the World UI ring should be located")]
	[SerializeField]
	[JsonProperty]
	private float _height;
	[Tooltip("Arrow indicator scale factor")]
	[SerializeField]
	private float _arrowIndicatorScale = 3f;

	#endregion Editor Exposed Fields

	#region Private Members

	private GameObject _ringGameObject;
	/// <summary>
	/// Index i here matches index i in _arrowIndicators; in the monster path, index 0 is the
	/// defense point.
	/// </summary>
	private List<Transform> _targetTransforms;
	private List<Transform> _arrowIndicators;
	private Quaternion _ringRotation;

	/// <summary>
	/// Set when monsters are being tracked as targets, which happens only for a non-monster unit
	/// with arrows.
	/// </summary>
	private bool _isRegisteredMonster;
	/// <summary>
	/// Set when the bound unit is a monster and the defense point is the target.
	/// </summary>
	private bool _isRegisteredDefense;

	#endregion Private Members

	#region Properties

	public float Height { get { return _height; } }

	#endregion Properties

	public void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(0f, 1f, 0f, 0.25f);
		// The sphere sits with its bottom at _height above the object, matching the ring's height.
		Gizmos.DrawSphere(transform.position + Vector3.up * (_height + _radius), _radius);
	}

	private void Awake()
	{
		_targetTransforms = new List<Transform>();
		_arrowIndicators = new List<Transform>();
	}

	/// <summary>
	/// A friend ring is purely visual: monsters are refused, no arrows are made, and no death event
	/// is subscribed.
	/// </summary>
	public void BindToFriend(BaseUnit unit, InSessionFriendType type)
	{
		if (unit == null || _friendRingPrefab == null || unit.IsMonster)
		{
			return;
		}

		var friendRingPrefabInstance = Instantiate(_friendRingPrefab);
		friendRingPrefabInstance.BindToFriendType(type);
		_ringGameObject = friendRingPrefabInstance.gameObject;
		_ringGameObject.transform.SetParent(transform);
		_ringGameObject.transform.position = Vector3.up * (_height + WORLD_UI_OFFSET) + transform.position;
		_ringGameObject.transform.localScale = Vector3.one * _radius;
	}

	public void BindToLocalUnit(BaseUnit unit, bool createArrows = true)
	{
		if (unit == null)
		{
			return;
		}

		_ringGameObject = Instantiate(_ringPrefab);
		_ringGameObject.transform.SetParent(transform);
		_ringGameObject.transform.position = Vector3.up * (_height + WORLD_UI_OFFSET) + transform.position;
		_ringGameObject.transform.localScale = Vector3.one * _radius;
		// Whatever the unit type, its death clears the ring and arrows through OnUnitDied.
		unit.Damageable.Died += OnUnitDied;

		if (unit.IsMonster)
		{
			_isRegisteredDefense = true;

			// If no defense point exists yet, ClientInstantiated adds it once one appears.
			if (DefensePoint.Instance != null)
			{
				_targetTransforms.Add(DefensePoint.Instance.transform);
			}
			DefensePoint.ClientDestroyed += OnDefensePointDestroyed;
			DefensePoint.ClientInstantiated += OnDefensePointInstantiated;
			// The monster's own death also runs MonsterDied, which removes the defense target and
			// its subscriptions.
			unit.Damageable.Died += MonsterDied;
		}
		else
		{
			// With createArrows false only the ring is kept, and _isRegisteredMonster stays false.
			if (!createArrows)
				return;

			_isRegisteredMonster = true;

			foreach (var monsterUnit in UnitManager.MonsterUnits)
			{
				TryObserveMonster(monsterUnit as BaseMonster);
			}

			BaseMonster.MonsterJoinedClient += OnMonsterSpawned;
		}
	}

	private void OnUnitDied(Damageable damageable)
	{
		DestroyIndicators();
		// Destroys only this component, not the unit's GameObject; OnDestroy then drops the static
		// subscriptions.
		Destroy(this);
	}

	private void DestroyIndicators()
	{
		Destroy(_ringGameObject);
		// Walks backward so RemoveAt does not shift entries still to be visited.
		for (int i = _arrowIndicators.Count - 1; i >= 0; i--)
		{
			var indicator = _arrowIndicators[i].gameObject;
			if (indicator == null)
			{
				continue;
			}

			_arrowIndicators.RemoveAt(i);
			Destroy(indicator);
		}
	}

	private void TryObserveMonster(BaseMonster monster)
	{
		if (monster == null)
		{
			return;
		}

		var trans = monster.transform;
		// Prevents a second arrow for a monster that is already tracked.
		if (_targetTransforms.Contains(trans))
		{
			return;
		}

		_targetTransforms.Add(monster.transform);
		monster.BurrowedStateChanged += MonsterOnBurrowedStateChanged;
		monster.Damageable.Died += MonsterDied;
	}

	/// <summary>
	/// A burrowed monster loses its arrow; on resurfacing it is appended again at the end of the
	/// list.
	/// </summary>
	private void MonsterOnBurrowedStateChanged(BaseMonster monster, bool isBurrowed)
	{
		if (isBurrowed)
		{
			TryRemoveMonster(monster);
		}
		else
		{
			TryObserveMonster(monster);
		}
	}

	private void TryRemoveMonster(BaseMonster monster)
	{
		// Does nothing in the defense path, so a monster owner's death does not remove targets by
		// transform lookup.
		if (monster == null || !_isRegisteredMonster)
		{
			return;
		}

		// IndexOf returns -1 for an untracked monster, and RemoveTargetIndex ignores that value.
		var index = _targetTransforms.IndexOf(monster.transform);
		RemoveTargetIndex(index);
	}

	private void MonsterDied(Damageable damageable)
	{
		// monsters can't be reused in sessions, therefore we are safe to unregister 
		if (_isRegisteredDefense)
		{
			// Assumes the defense point is still at index 0.
			RemoveTargetIndex(0);
			DefensePoint.ClientDestroyed -= OnDefensePointDestroyed;
			DefensePoint.ClientInstantiated -= OnDefensePointInstantiated;
		}

		TryRemoveMonster(damageable.GetComponent<BaseMonster>());
		var monsterUnit = damageable.BaseUnit as BaseMonster;
		if (monsterUnit != null)
		{
			monsterUnit.BurrowedStateChanged -= MonsterOnBurrowedStateChanged;
			monsterUnit.Damageable.Died -= MonsterDied;
		}
	}

	private void RemoveTargetIndex(int index)
	{
		if (index == -1)
		{
			return;
		}

		if (_targetTransforms.Count <= index)
		{
			return;
		}

		_targetTransforms.RemoveAt(index);

		// A target can exist without an arrow when LateUpdate has not yet run since it was added.
		if (_arrowIndicators.Count <= index)
		{
			return;
		}
		// Unity's bool conversion is false for an already destroyed arrow, so only live ones are
		// destroyed, but the entry is removed either way.
		if ((bool)_arrowIndicators[index])
		{
			Destroy(_arrowIndicators[index].gameObject);
		}
		_arrowIndicators.RemoveAt(index);
	}

	private void OnDefensePointDestroyed(DefensePoint defensePoint)
	{
		RemoveTargetIndex(0);
	}

	private void OnDefensePointInstantiated()
	{
		// Appended at the end; in the monster path it is the only target, so it lands at index 0.
		var defensePointTransform = DefensePoint.Instance.transform;
		_targetTransforms.Add(defensePointTransform);
    }

	private void OnMonsterSpawned(BaseMonster monster)
	{
		TryObserveMonster(monster);
	}

	private Transform GetOrCreateIndicator(int index)
	{
		// LateUpdate asks for indices in order, so a missing index equals Count and the new arrow
		// lands there; with 2 arrows, index 2 adds the third.
		if (index >= _arrowIndicators.Count)
		{
			var arrowIndicator = Instantiate(_arrowPrefab);
			_arrowIndicators.Add(arrowIndicator.transform);
			_arrowIndicators[index].SetParent(transform);
			_arrowIndicators[index].localPosition = _ringGameObject.transform.localPosition;

			// Centres the arrow within the ring: a ring z scale of 5 and an arrow scale of 3 give
			// an offset of 1.
			var arrowOffset = (_ringGameObject.transform.localScale.z - _arrowIndicatorScale) / 2f;
			arrowIndicator.Setup(Vector3Util.One * _arrowIndicatorScale, arrowOffset);
		}

		return _arrowIndicators[index];
	}

    private void LateUpdate()
    {
        if (_ringGameObject != null)
        {
            // Forces a fixed world rotation every frame, so the ring does not turn with the unit.
            _ringGameObject.transform.rotation = Quaternion.Euler(270f, 0f, 0f);
        }

        for (int i = 0; i < _targetTransforms.Count; i++)
        {
            var targetTransform = _targetTransforms[i];
            if (targetTransform == null)
            {
                // Destroyed targets are dropped, and i is stepped back so the entry that shifts
                // into slot i is not skipped.
                RemoveTargetIndex(i);
                i--;
                continue;
            }
            var indicatorTransform = GetOrCreateIndicator(i);
            var directionVector = targetTransform.position - transform.position;
            // The y component is zeroed so arrows point horizontally. A zero vector, with the
            // target directly above or below, is skipped because LookRotation needs a non-zero
            // direction.
            directionVector.y = 0;

            if (!directionVector.Equals(Vector3.zero))
            {
                indicatorTransform.transform.rotation = Quaternion.LookRotation(directionVector, Vector3.up);
            }
        }
    }

	private void OnDestroy()
	{
        // Unsubscribing is skipped unless SceneUtil.IsPlaying reports true.
        if (!SceneUtil.IsPlaying)
        {
            return;
        }
		if (_isRegisteredDefense)
		{
			// do not call RemoveTargetIndex since that logic (target destroyed) is handled by the monster died event 

			DefensePoint.ClientDestroyed -= OnDefensePointDestroyed;
			DefensePoint.ClientInstantiated -= OnDefensePointInstantiated;
		}
		if (_isRegisteredMonster)
		{
			foreach (var target in _targetTransforms)
			{
				if (target == null)
				{
					continue;
				}

				// Expects every remaining target to carry a BaseMonster component.
				target.GetComponent<BaseMonster>().Damageable.Died -= MonsterDied;
			}
			BaseMonster.MonsterJoinedClient -= OnMonsterSpawned;
		}
	}
}
