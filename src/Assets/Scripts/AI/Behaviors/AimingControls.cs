/*
 * Five aiming control schemes, from automatic aiming to no aiming.
 */
namespace Assets.Scripts.AI.Behaviors
{
	public enum AimingControls
	{
		AutoAim,
		Movement,
		DualStick,
		Tap,
		NoAiming
	}
}
