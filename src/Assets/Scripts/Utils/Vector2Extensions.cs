/*
 * Maps between Vector2 and the XZ ground plane of Vector3, and encodes a direction as signed whole
 * degrees in a short.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
	public static class Vector2Extensions
	{
		public static Vector3 AsVector3(this Vector2 vector2)
		{
			return new Vector3(vector2.x, 0, vector2.y);
		}

		/// <summary>
		/// Caps only the upper end, so (5, -3) with max 2 gives (2, -3).
		/// </summary>
		public static Vector2 ClampValues(this Vector2 vector2, float max)
		{
			return new Vector2(Mathf.Min(vector2.x, max), Mathf.Min(vector2.y, max));
		}

		public static Vector2 ToVector2(this Vector3 vector3)
		{
			return new Vector2(vector3.x, vector3.z);
		}

		/// <summary>
		/// Measures from +Z, rounds to 0..180, then negates when x &lt; 0: (1,0,1) gives 45 and
		/// (-1,0,0) gives -90. A zero vector returns short.MaxValue, which no real angle reaches.
		/// </summary>
		public static short AsShortAngle(this Vector3 directionVector)
		{
			if (directionVector.sqrMagnitude == 0f)
			{
				return short.MaxValue;
			}

			var angle = (short)Mathf.RoundToInt(Vector3.Angle(Vector3.forward, directionVector));
			if (directionVector.x < 0f)
			{
				angle = (short)-angle;
			}

			return angle;
		}

		/// <summary>
		/// Same as the Vector3 overload, but measured from Vector2.up with x deciding the sign.
		/// </summary>
		public static short AsShortAngle(this Vector2 directionVector)
		{
			if (directionVector.sqrMagnitude == 0f)
			{
				return short.MaxValue;
			}

			var angle = (short)Mathf.RoundToInt(Vector2.Angle(Vector2.up, directionVector));
			if (directionVector.x < 0f)
			{
				angle = (short)-angle;
			}

			return angle;
		}
	}
}
