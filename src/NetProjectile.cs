/*
 * A timed projectile subclass that adds no members of its own.
 */
using Assets.Scripts.Networking.V2.Player;
using UnityEngine;

public class NetProjectile : TimedProjectile
{
}
