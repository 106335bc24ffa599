/*
 * Perception action that every CheckInterval seconds rebuilds two shared lists of enemies, one for
 * those in view and one for those not in view. Each list includes monsters, and minions too unless
 * DontDetectMinions is set, with each entry carrying its flat distance and sorted nearest first.
 * It also keeps LastNearestEnemyDistance, which is set to the nearest hidden distance when hidden
 * enemies first appear and reset to -1 once none remain. The task always returns Running.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class MonsterDetectorAction : Action
{
    public SharedUnitData UnitData;
    public SharedUnitData HiddenUnitData;
    public SharedFloat LastNearestEnemyDistance;
    public SharedBool DontDetectMinions;
    
    public SharedFloat CheckInterval;

    private const float DEFAULT = -1;

    private float _lastTimeChecked;
    private readonly List<UnitData> _data = new List<UnitData>();
    private readonly List<UnitData> hiddenData = new List<UnitData>();


    public override void OnAwake()
    {
        _lastTimeChecked = Time.time;
    }

    public override TaskStatus OnUpdate()
    {
        if (Time.time - _lastTimeChecked < CheckInterval.Value)
        {
            return TaskStatus.Running; 
        }
        _lastTimeChecked = Time.time;

        var monsters = MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true);

        _data.Clear();
        // The same two list objects are cleared and published on every check, so readers see the
        // new contents through the shared variables.
        UnitData.SetValue(_data);

        hiddenData.Clear();
        HiddenUnitData.SetValue(hiddenData);

        if (monsters == null || monsters.Count == 0)
        {
            return TaskStatus.Running;
        }

        var unitsInView = !DontDetectMinions.Value ? AiTools.GetAllMonstersAndMinions(monsters, true) : AiTools.GetAllMonsters(monsters, true);

        for (int i = 0; i < unitsInView.Count; i++)
        {
            var monster = unitsInView[i];
            var vectorToTarget = monster.transform.position - transform.position;
            // Zeroing y measures horizontal distance only. Example: an offset of (3, 5, 4) gives a
            // distance of 5.
            vectorToTarget.y = 0;
            _data.Add(new UnitData(vectorToTarget.magnitude, monster.Damageable));
        }

        var unitsNotInView = !DontDetectMinions.Value ? AiTools.GetAllMonstersAndMinions(monsters, false) : AiTools.GetAllMonsters(monsters, false);

        for (int i = 0; i < unitsNotInView.Count; i++)
        {
            var monster = unitsNotInView[i];
            var vectorToTarget = monster.transform.position - transform.position;
            vectorToTarget.y = 0;
            hiddenData.Add(new UnitData(vectorToTarget.magnitude, monster.Damageable));
        }

        if (hiddenData.Count != 0)
        {
            hiddenData.Sort(Comparison);
            // Only the first sighting is recorded, and later checks keep that value until the
            // hidden enemies are gone.
            if (LastNearestEnemyDistance.Value == DEFAULT)
            {
                LastNearestEnemyDistance.SetValue(hiddenData[0].Distance);
            }
        }
        else if (LastNearestEnemyDistance.Value != DEFAULT)
        {
            LastNearestEnemyDistance.SetValue(DEFAULT);
        }

        if (_data.Count == 0)
        {
            return TaskStatus.Running; 
        }

        _data.Sort(Comparison);

        return TaskStatus.Running;
    }

    /// <summary>
    /// Sorting by ascending distance puts the nearest enemy at index 0.
    /// </summary>
    private int Comparison(UnitData unitData, UnitData data)
    {
        return unitData.Distance.CompareTo(data.Distance);
    }
}
