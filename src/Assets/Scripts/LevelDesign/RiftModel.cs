/*
 * Model component that exposes its inspector-set rift type as the read-only Type required by
 * IResource<RiftType>, and inherits everything else from BaseElementModel.
 */
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
	public class RiftModel : BaseElementModel, IResource<RiftType>
	{
		#region SerializeFields

		[Tooltip("The cell type of this model")]
		[SerializeField]
		private RiftType _type;

		#endregion

		#region PublicProperties

		public RiftType Type
		{
			get { return _type; }
		}

		#endregion
	}
}
