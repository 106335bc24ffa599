/*
 * Waits one second after Start begins, then applies the serialized initial force once to the
 * required SimplifiedVehicleRigidbody.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(SimplifiedVehicleRigidbody))]
public class CustomRigidbodyDebugger : MonoBehaviour {
	private SimplifiedVehicleRigidbody rb;
	[SerializeField]
	private Vector3 _initialForceToAdd = Vector3.zero;

	IEnumerator Start ()
	{
		yield return new WaitForSeconds(1);
		rb = GetComponent<SimplifiedVehicleRigidbody>();
		rb.AddForce(_initialForceToAdd);
	}
}
