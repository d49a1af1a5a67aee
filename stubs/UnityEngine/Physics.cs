// Stand-in for the Unity engine (UnityEngine): Collider, BoxCollider, Physics.Raycast, RaycastHit.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public sealed class BoxCollider : Collider
	{
		bool _fitted;
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return Bounds.OfBox(transform, center, size); } }

		// Added beside a mesh, the box fits the mesh's bounds, as in Unity.
		internal override void OnAttached()
		{
			if (_fitted) return;
			_fitted = true;
			MeshFilter mf = GetComponent<MeshFilter>();
			if (mf != null && mf.mesh != null) { center = mf.mesh.bounds.center; size = mf.mesh.bounds.size; }
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		// The nearest collider (triggers too) whose world bounds the ray enters; none where the ray starts inside.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			float best = float.PositiveInfinity;
			// Tests each collider's axis-aligned world bounds, so a rotated box is hit anywhere in
			// its enclosing box, whereas Unity tests the box's own shape.
			foreach (GameObject go in GameObject.scene)
				foreach (Component c in go.components)
					if (c is Collider col && Enter(col.bounds, ray, out float d) && d < best)
					{
						best = d;
						hitInfo = new RaycastHit { collider = col };
					}
			return hitInfo.collider != null;
		}

		static bool Enter(Bounds b, Ray r, out float t)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 o = r.origin, d = r.direction, lo = b.min, hi = b.max;
			for (int a = 0; a < 3; ++a)
			{
				float oa = a == 0 ? o.x : a == 1 ? o.y : o.z, da = a == 0 ? d.x : a == 1 ? d.y : d.z;
				float la = a == 0 ? lo.x : a == 1 ? lo.y : lo.z, ha = a == 0 ? hi.x : a == 1 ? hi.y : hi.z;
				if (Math.Abs(da) < 1e-9f)
				{
					if (oa < la || oa > ha) { t = 0; return false; }
					continue;
				}
				float t1 = (la - oa) / da, t2 = (ha - oa) / da;
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			t = tmin;
			return tmin <= tmax && tmin >= 0;
		}
	}
}
