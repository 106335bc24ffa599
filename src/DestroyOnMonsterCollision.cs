/*
 * MonoBehaviour with no fields or methods, so it has no behaviour of its own.
 */
using Assets.Scripts.Managers;
using UnityEngine;

public class DestroyOnMonsterCollision : MonoBehaviour
{
}
