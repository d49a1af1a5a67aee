/*
 * Computes the same pointer-follow drag as syvelinDraggable but stores the target in position
 * instead of moving the transform, so the caller applies it. ParseBegin must run at press time
 * before any ParseDrag, because ParseDrag reads the screen depth, offset and axis projections that
 * ParseBegin captures. ParseEnd does nothing.
 */
using UnityEngine;

public class syvelinDraggableCallbacks {
	private 	bool	_local=false;
	private 	bool	_lockX=false;
	private 	bool	_lockY=false;
	private 	bool	_lockZ=false;
		
	private 	Vector3	_position=Vector3.zero;
				
	private 	Vector3 _screenPoint=Vector3.zero;
	private 	Vector3 _offset=Vector3.zero;
	private 	Vector3 _projection=Vector3.zero;
	
	public 		bool		local
	{
		get {return (_local);}
		set {_local=value;}
	}
	
	public 		bool		lockX
	{
		get {return (_lockX);}
		set {_lockX=value;}
	}
	
	public 		bool		lockY
	{
		get {return (_lockY);}
		set {_lockY=value;}
	}
	
	public 		bool		lockZ
	{
		get {return (_lockZ);}
		set {_lockZ=value;}
	}
	
	public		Vector3		position
	{
		get { return (_position);}
	}
	
	public	void 			ParseBegin (syvelinSelectionManager.SelectionData oData,Transform	transform)
	{
		_projection.x=Vector3.Dot (transform.right,transform.position);
		_projection.y=Vector3.Dot (transform.up,transform.position);
		_projection.z=Vector3.Dot (transform.forward,transform.position);
	
		_screenPoint=oData.camera.WorldToScreenPoint (transform.position);	
		// The offset is the object position minus the pointer's world point at the object's screen
		// depth, so the grabbed point stays under the pointer for the whole drag.
		_offset = transform.position - oData.camera.ScreenToWorldPoint(new Vector3(syvelinHIDManager.position.x,syvelinHIDManager.position.y,_screenPoint.z));		
	}
	
	public	void 			ParseDrag (syvelinSelectionManager.SelectionData oData,Transform	transform)
	{
		Vector3 v3CurrentScreenPosition = new Vector3(syvelinHIDManager.position.x,syvelinHIDManager.position.y,_screenPoint.z);	
		Vector3 v3CurrentWorldPosition = oData.camera.ScreenToWorldPoint(v3CurrentScreenPosition);
		Vector3 v3Result=(v3CurrentWorldPosition+_offset);
				
		// Local locking reads the axes of the transform passed now against projections taken from
		// the transform given to ParseBegin.
		if (_local)
		{
			_position= v3Result ;
				
			// Each term is axis*(projection - Dot(axis, v3Result)), which pins that local
			// component to its ParseBegin value.
			if (_lockX)
				_position+=(v3Result-transform.right*Vector3.Dot (transform.right,v3Result)+
				transform.right*_projection.x)-v3Result;
					
			if (_lockY)
				_position+=(v3Result-transform.up*Vector3.Dot (transform.up,v3Result)+
				transform.up*_projection.y)-v3Result;
					
			if (_lockZ)
				_position+=(v3Result-transform.forward*Vector3.Dot (transform.forward,v3Result)+
				transform.forward*_projection.z)-v3Result;	
		}
		else
		{
			// Global locking copies the locked world coordinates from the transform's current
			// position.
			if (_lockX)
				v3Result.x=transform.position.x;
				
			if (_lockY)
				v3Result.y=transform.position.y;

			if (_lockZ)
				v3Result.z=transform.position.z;
					
			_position=v3Result;
		}		
	}
	
	public	void 			ParseEnd (syvelinSelectionManager.SelectionData oData)
	{
	}
}
