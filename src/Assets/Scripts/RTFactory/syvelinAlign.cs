/*
 * Static helpers that place or scale GameObjects relative to another object's BoxCollider or to an
 * orthographic camera's viewport. The camera methods turn viewport points such as (0,0) and (1,1)
 * into world points, and they treat the object's pivot as its top-left corner, as the quads built
 * from a width and height have it. With a perspective camera they only log an error and leave the
 * object unchanged.
 */
using UnityEngine;

public class syvelinAlign 
{
	public enum EMode
	{
		None,
		Horizontal,
		Vertical,
		HorizontalVertical
	}

	/// <summary>
	/// Returns a new position for alignThis, not an offset. Horizontal puts its collider's left
	/// edge on toThis's right edge, Vertical puts its top edge on toThis's bottom edge, and None
	/// returns the current position. Both objects need a BoxCollider for any mode but None.
	/// Example: toThis max.x 5, with alignThis at x 2 and min.x 1, gives x 6.
	/// </summary>
	public static Vector3 DeltaAlignByBoxCollider(GameObject alignThis, GameObject toThis, EMode eMode)
	{
		Vector3 delta = alignThis.transform.position;
		BoxCollider boxColliderMe = alignThis.collider as BoxCollider;
		BoxCollider boxColliderUs = toThis.collider as BoxCollider;

		switch(eMode)
		{
		case EMode.Horizontal:
			delta = alignThis.transform.position;
			delta.x = boxColliderUs.bounds.max.x + (alignThis.transform.position.x - boxColliderMe.bounds.min.x);
			break;

		case EMode.Vertical:
			delta = alignThis.transform.position;
			delta.y = boxColliderUs.bounds.min.y + (alignThis.transform.position.y - boxColliderMe.bounds.max.y);
			break;

		case EMode.HorizontalVertical:
			delta.x = boxColliderUs.bounds.max.x + (alignThis.transform.position.x - boxColliderMe.bounds.min.x);
			delta.y = boxColliderUs.bounds.min.y + (alignThis.transform.position.y - boxColliderMe.bounds.max.y);
			break;
		}

		return delta;
	}
	
	public static void FitBackgroundToViewport(Camera oCam, GameObject oObj)
	{
		if (oCam.orthographic)
		{
			Vector3 a = oCam.ViewportToWorldPoint(new Vector3(0,0,0));
			Vector3 b = oCam.ViewportToWorldPoint(new Vector3(1,1,0));
			Bounds c = oObj.renderer.bounds;
			// Adds the gap between the viewport size and the current rendered size to the scale,
			// which fits exactly only when one unit of scale equals one world unit of bounds; e.g.
			// a viewport 10 wide with bounds 4 at scale 4 gives scale 10.
			oObj.transform.localScale += (b-a)-c.size;
		}
		else
		{
			Debug.LogError("Not implemented for perspective camera");
		}
	}

	public static void FitBackgroundToViewportAndMove(Camera oCam, GameObject oObj)
	{
		if (oCam.orthographic)
		{
			Vector3 pa = oCam.ViewportToWorldPoint(new Vector3(0,0,0));
			Vector3 pb = oCam.ViewportToWorldPoint(new Vector3(1,1,0));
			Vector3 pc = oCam.ViewportToWorldPoint(new Vector3(0,1,0));
			Bounds d = oObj.renderer.bounds;
			oObj.transform.localScale += (pb-pa)-d.size;
			oObj.transform.position = pc;
		}
		else
		{
			Debug.LogError("Not implemented for perspective camera");
		}
	}

	public static void RightCenterViewport(Camera oCam, GameObject oObj, Bounds bounds, float viewportX = 0, float viewportY = 0)
	{
		if (oCam.orthographic)
		{
			Vector3 c = oCam.ViewportToWorldPoint(new Vector3(1 + viewportX, 0.5f + viewportY, 0));
			// Subtracting the width puts the right edge on the viewport edge, and adding half the
			// height centers a top-left-pivot object on it; viewportX and viewportY shift the
			// anchor in viewport fractions.
			oObj.transform.position = new Vector3(c.x - bounds.size.x, (c.y + bounds.size.y * 0.5f), oObj.transform.position.z);
		}
		else
		{
			Debug.LogError("Not implemented for perspective camera");
		}
	}

	public static void LeftTopViewport(Camera oCam, GameObject oObj, float viewportX = 0, float viewportY = 0)
	{
		if (oCam.orthographic)
		{
			Vector3 c = oCam.ViewportToWorldPoint(new Vector3(0.0f + viewportX, 1 + viewportY, 0));
			oObj.transform.position = new Vector3(c.x, c.y, oObj.transform.position.z);
		}
		else
		{
			Debug.LogError("Not implemented for perspective camera");
		}
	}

	public static void CenterToViewportWidth(Camera oCam, GameObject oObj, Bounds bounds, float viewportX = 0, float viewportY = 0)
	{
		if (oCam.orthographic)
		{
			Vector3 c = oCam.ViewportToWorldPoint(new Vector3(0.5f + viewportX, 1 + viewportY, 0));
			oObj.transform.position = new Vector3(c.x - bounds.size.x * 0.5f, c.y, oObj.transform.position.z);
		}
		else
		{
			Debug.LogError("Not implemented for perspective camera");
		}
	}
}
