/*
 * Forwards each OnEnterBurrow call to the EnterBurrow event's subscribers.
 */
using System;
using UnityEngine;

public class CrawlerAnimationListener : UnityEngine.MonoBehaviour
{

	public event System.Action EnterBurrow;

	public void OnEnterBurrow()
	{
		this.EnterBurrow.SafeInvoke(true);
	}
}
