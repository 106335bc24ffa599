/*
 * Holds the object with all character meshes so callers can show or hide them together; does
 * nothing when it is unassigned.
 */
using UnityEngine;

namespace Assets.Scripts.Units
{
	public class MonsterModel : BaseUnitModel
	{
		[UnityEngine.Tooltip("The gameobject containing all of the character meshes")]
		[UnityEngine.SerializeField]
		protected UnityEngine.GameObject _meshesContainer;

		public void SetMeshVisibility(bool show)
		{
			if (this._meshesContainer == null)
			{
				return;
			}
			this._meshesContainer.SetActive(show);
		}
	}
}
