/*
 * Lets its children run only once the scheduled delay time has passed, then schedules the next
 * allowed run a constant or random time later. When the tree pauses, the schedule is shifted by
 * the paused span.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskDescription("The delay decorator will make sure that all child tasks " +
                 "are ran once every specified (constant or random) time.")]
[TaskIcon("{SkinColor}WaitIcon.png")]
public class DelayDecorator : Decorator
{
	[Tooltip("Constant time to delay the decorated children (Only applicable if random delay is false)")]
	public SharedFloat ConstantDelayTime = 0.1f;

	[Tooltip("Should use constant or random delay time")]
	public SharedBool RandomDelay = false;
	[Tooltip("Minimum random delay time")]
	public SharedFloat MinimumRandomDelay = 0.1f;
	[Tooltip("Maximum random delay time")]
	public SharedFloat MaximumRandomDelay = 0.2f;

	/// <summary>
	/// Starts at 0, so the first CanExecute check passes.
	/// </summary>
	private float _delayTime;
	private float _delayDelta;

	public override bool CanExecute()
	{
		if (UnityEngine.Time.time < _delayTime)
		{
			return false;
		}

		SetNewDelayTime();
		return true;
	}

	private void SetNewDelayTime()
	{
		if (RandomDelay.Value)
		{
			_delayTime = UnityEngine.Time.time + UnityEngine.Random.Range(MinimumRandomDelay.Value, MaximumRandomDelay.Value);
		}
		else
		{
			_delayTime = UnityEngine.Time.time + ConstantDelayTime.Value;
		}
	}
	
	public override void OnPause(bool paused)
	{
		if (paused)
		{
			// Example: a deadline of 10.0 paused at 9.7 stores 0.3, and resuming at 20.0 sets the
			// deadline to 20.3. A deadline that has already expired stores a non-positive delta
			// and is left unchanged.
			_delayDelta = _delayTime - UnityEngine.Time.time;
		}
		if (!paused && _delayDelta > 0f)
		{
			_delayTime = UnityEngine.Time.time + _delayDelta;
		}

		base.OnPause(paused);
	}
}
