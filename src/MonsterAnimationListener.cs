/*
 * Plays the step clip at this object's position on clients only, with a random factor between 0.8
 * and 1.2 and the sound manager's fire multiplier.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using UnityEngine;

public class MonsterAnimationListener : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private UnityEngine.AudioClip _stepSound;

	[UnityEngine.SerializeField]
	private UnityEngine.AudioClip _deathSound;

	public void Step()
	{
		if (!WelrenexNetworkManager.IsClient)
		{
			return;
		}
		float p = 1f + UnityEngine.Random.Range(-0.2f, 0.2f);
		MonoSingleton<SoundManager>.instance.PlayClipAtPoint(this._stepSound, base.transform.position, MonoSingleton<SoundManager>.instance.FireSoundMultiplier, p);
	}
}
