// Stand-in for the engine's box collider and ray casts: plain axis-aligned boxes, so a flat ground is a box of no height.
using System.Linq;

namespace UnityEngine
{
	/// <summary>An axis-aligned box of the given size around its transform's position plus center (no rotation or scale).</summary>
	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;
	}

	public static partial class Physics
	{
		/// <summary>The nearest box of the mask's layers the ray enters within maxDistance; a ray starting inside a box does not hit it.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			bool hit = false;
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0))
			{
				Vector3 min = box.transform.position + box.center - box.size * 0.5f;
				Vector3 max = min + box.size;
				float enter = Entry(ray.origin.x, ray.direction.x, min.x, max.x, out float exitX);
				float enterY = Entry(ray.origin.y, ray.direction.y, min.y, max.y, out float exitY);
				float enterZ = Entry(ray.origin.z, ray.direction.z, min.z, max.z, out float exitZ);
				enter = Mathf.Max(enter, Mathf.Max(enterY, enterZ));
				float exit = Mathf.Min(exitX, Mathf.Min(exitY, exitZ));
				if (enter >= 0f && enter <= exit && enter <= maxDistance && (!hit || enter < hitInfo.distance))
				{
					hit = true;
					hitInfo = new RaycastHit { point = ray.GetPoint(enter), distance = enter, collider = box };
				}
			}
			return hit;
		}

		/// <summary>Along one axis: the ray's distances into and out of the slab [min, max] (none when it runs parallel outside it).</summary>
		private static float Entry(float origin, float direction, float min, float max, out float exit)
		{
			if (Mathf.Abs(direction) < 1e-7f)
			{
				bool inside = origin >= min && origin <= max;
				exit = inside ? float.PositiveInfinity : float.NegativeInfinity;
				return inside ? float.NegativeInfinity : float.PositiveInfinity;
			}
			float a = (min - origin) / direction;
			float b = (max - origin) / direction;
			exit = Mathf.Max(a, b);
			return Mathf.Min(a, b);
		}
	}
}
