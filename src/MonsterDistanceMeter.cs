/*
 * Client-side display of how far the monsters have advanced toward the defense point.
 * OnStartClient subscribes to game-state changes. Entering Running starts a loop that runs every
 * _distanceUpdateTime seconds: it refreshes icon visibility, computes each monster's relative
 * distance, sets the lead bar to the largest value and the trailing bar to the smallest, and
 * slides the monster icons and the player icon between the bar's borders. Any other state stops
 * the loop. Distances are measured only along x and scaled by the last segment's length.
 */
using System.Collections;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using MideRel.Extensions;
using UnityEngine;
using UnityEngine.Networking;

public class MonsterDistanceMeter : NetworkBehaviour
{
    [SerializeField]
    [Tooltip("The progress bar displaying the distance the first monster has passed")]
    private ProgressBar _distanceMeterBar;
    [Tooltip("The progress bar displaying the distance the last monster has passed")]
    [SerializeField]
    private ProgressBar _scorchedEarthBar;
    [Tooltip("The transform components of the distance bar monster icons")]
    [SerializeField]
    private Transform[] _monsterIconTransforms;
    [SerializeField]
    [Tooltip("The transform component of the distance bar player icon")]
    private Transform _playerIconTransform;
    [Tooltip("The time between intervals to update the distance of the monster from the defense point")]
    [SerializeField]
    private float _distanceUpdateTime = 1f;

    public override void OnStartClient()
    {
        base.OnStartClient();
        StopAllCoroutines();

        CobraStateMachine.GameStateChanged += OnGameStateChanged;
    }

    private void OnDestroy()
    {
        CobraStateMachine.GameStateChanged -= OnGameStateChanged;
    }

    [Client]
    private void OnGameStateChanged(GameStateType gameStateType)
    {
        // Every state change stops the current loop first, so leaving Running halts updates and
        // re-entering Running never leaves two loops running.
        StopAllCoroutines();

        if(gameStateType != GameStateType.Running)
        {
            return;
        }

        StartCoroutine(UpdateDistanceMeter());
    }

    private IEnumerator UpdateDistanceMeter()
    {
        while (true)
        {
            SetIconVisibilities();
            var monsterDistances = GetMonstersRelativeDistanceToTarget();

            // With no defense point or no monsters the result is null, which empties both bars;
            // icon positions are left unchanged.
            if(monsterDistances.IsNullOrEmpty())
            {
                _distanceMeterBar.Value = 0f;
                _scorchedEarthBar.Value = 0f;
            }
            else
            {
                SetIconVisibilities();

                // Higher values mean closer to the goal, so the maximum belongs to the leading
                // monster and the minimum to the last one.
                _distanceMeterBar.Value = Mathf.Max(monsterDistances);
                _scorchedEarthBar.Value = Mathf.Min(monsterDistances);

                // All icons share the first monster icon's y, so _monsterIconTransforms needs at
                // least one entry.
                var iconPosition = _monsterIconTransforms[0].localPosition;

                var borders = _distanceMeterBar.ProgressBarBorders;

                if(monsterDistances.Length > _monsterIconTransforms.Length)
                {
                    // Extra monsters get no icon, because the loop below stops at the shorter of
                    // the two arrays.
                    Debug.LogWarningFormat("There are more monsters ({0}) then set distance meter icons ({1})", monsterDistances.Length, _monsterIconTransforms.Length);
                }

                for (var i = 0; i < Mathf.Min(monsterDistances.Length, _monsterIconTransforms.Length); i++)
                {
                    // A distance of 0 maps to borders[0] and 1 maps to borders[1]; for example,
                    // borders 0 and 200 with a distance of 0.75 put the icon at x 150.
                    var xpos = borders[0] + (borders[1] - borders[0]) * monsterDistances[i];
                    _monsterIconTransforms[i].localPosition = new Vector3(xpos, iconPosition.y);
                }

                // activeInHierarchy reflects SetIconVisibilities, so the player's position is read
                // only while the local unit is a living army unit.
                if(_playerIconTransform.gameObject.activeInHierarchy)
                {
                    var xpos = borders[0] + (borders[1] - borders[0]) * GetPlayerRelativeDistanceToTarget();
                    _playerIconTransform.localPosition = new Vector3(xpos, iconPosition.y);
                }
            }

            yield return new WaitForSeconds(_distanceUpdateTime);
        }
    }

    private void SetIconVisibilities()
    {
        var monsterUnits = UnitManager.MonsterUnits;

        for (var i = 0; i < _monsterIconTransforms.Length; i++)
        {
            // Hide monster icon if there are fewer monsters than icons
            if(i >= monsterUnits.Count)
            {
                _monsterIconTransforms[i].gameObject.SetActive(false);
                continue;
            }

            var monster = monsterUnits[i];
            // Null or dead monsters hide their icon but still occupy their index, so icon i always
            // tracks monster i.
            var showIcon = monster != null && monster.Damageable.IsAlive;
            _monsterIconTransforms[i].gameObject.SetActive(showIcon);
        }

        // Show player icon only if the player is in control of an army unit
        _playerIconTransform.gameObject.SetActive(PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.IsArmy && PlayerControllerClient.Me.Unit.Damageable.IsAlive);
    }

    /// <summary>
    ///     The returned array holds the relative distances: 1 means reached goal and lower values mean further away
    /// </summary>
    private float[] GetMonstersRelativeDistanceToTarget()
    {
        var monsterUnits = UnitManager.MonsterUnits;
        if(DefensePoint.Instance == null || monsterUnits.IsNullOrEmpty())
        {
            return null;
        }

        var distances = new float[monsterUnits.Count];

        for (var i = 0; i < monsterUnits.Count; i++)
        {
            // Example: a segment length of 100 and a monster 30 units away on x give 0.7. Because
            // of Abs, a monster on either side of the defense point reads the same, and the result
            // is not clamped.
            distances[i] = 1f - Mathf.Abs(monsterUnits[i].transform.position.x - DefensePoint.Instance.transform.position.x) / SegmentLength();
        }

        return distances;
    }

    private float GetPlayerRelativeDistanceToTarget()
    {
        // The sign is kept here: a positive value means the player is at a smaller x than the
        // defense point.
        var distance = DefensePoint.Instance.transform.position.x - PlayerControllerClient.Me.Unit.transform.position.x;

        // Check if the player unit has already passed the target
        if(distance < 0)
        {
            return 1f;
        }

        // Example: a segment length of 100 and a player 40 units short give 0.6; from a full
        // segment away or more, the clamp holds the value at 0.
        return 1f - Mathf.Clamp01(distance / SegmentLength());
    }

    private float SegmentLength()
    {
        return SegmentManager.GetLastSegmentLength();
    }
}
