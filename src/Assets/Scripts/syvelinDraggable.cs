/*
 * Moves this object with the pointer while selection events report a drag. On Down it records the
 * offset between the object and the pointer's world point at the object's screen depth, and the
 * object's position along its own axes. Each Drag then places the object at the current
 * syvelinHIDManager.position plus that offset, holding any locked axes.
 */
using UnityEngine;

public class syvelinDraggable : MonoBehaviour {
	public bool 	Local;
	public bool		LockX;
	public bool		LockY;
	public bool		LockZ;
		
	private 	Vector3 	_screenPoint=Vector3.zero;
	private 	Vector3 	_offset=Vector3.zero;
	private 	Vector3 	_projection=Vector3.zero;

	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
		
	public  void syvelinOnSelctionManager  (syvelinSelectionManager.SelectionData oData)
	{
		if (enabled==false)
			return ;
			
		switch (oData.eState)
		{
		default:
			return ;
		case syvelinSelectionManager.EState.Down:
			// These are the press-time position's projections onto the object's right, up and
			// forward axes; Local locking restores these components.
			_projection.x=Vector3.Dot (transform.right,transform.position);
			_projection.y=Vector3.Dot (transform.up,transform.position);
			_projection.z=Vector3.Dot (transform.forward,transform.position);

			_screenPoint=oData.camera.WorldToScreenPoint (transform.position);

			_offset = transform.position - oData.camera.ScreenToWorldPoint(new Vector3(syvelinHIDManager.position.x,syvelinHIDManager.position.y,_screenPoint.z));
			break;

		case syvelinSelectionManager.EState.Up:
		case syvelinSelectionManager.EState.Up|syvelinSelectionManager.EState.LostFocus:
			break;
		case syvelinSelectionManager.EState.Drag:
			Vector3 v3CurrentScreenPosition = new Vector3(syvelinHIDManager.position.x,syvelinHIDManager.position.y,_screenPoint.z);	
			Vector3 v3CurrentWorldPosition = oData.camera.ScreenToWorldPoint(v3CurrentScreenPosition);
			Vector3 v3Result=v3CurrentWorldPosition+_offset;
				
			if (Local)
			{
				Vector3 v3Movement=v3Result;
				
				// Each locked term works out to axis*(projection - Dot(axis, v3Result)), which
				// puts that axis component back to its press-time value. For example, right
				// (1,0,0), projection.x 2 and v3Result (5,3,0) give (2,3,0).
				if (LockX)
					v3Movement+=v3Result-transform.right*Vector3.Dot (transform.right,v3Result)+
					transform.right*_projection.x-v3Result;
					
				if (LockY)
					v3Movement+=v3Result-transform.up*Vector3.Dot (transform.up,v3Result)+
					transform.up*_projection.y-v3Result;
					
				if (LockZ)
					v3Movement+=v3Result-transform.forward*Vector3.Dot (transform.forward,v3Result)+
					transform.forward*_projection.z-v3Result;	
					
				transform.position=v3Movement;
			}
			else
			{
				// World-space locking keeps the current world coordinate instead of a press-time
				// projection.
				if (LockX)
					v3Result.x=transform.position.x;
				
				if (LockY)
					v3Result.y=transform.position.y;

				if (LockZ)
					v3Result.z=transform.position.z;
					
				transform.position =v3Result;
			}		
			break ;
		}
	}
}
