/*
 * Lets a selection drag move an object inside a BoxCollider's bounds, with inertia after release.
 * Selection events compute a drag target into _dragResult and record recent positions. While held,
 * Update eases the object toward that target. After release it keeps translating by a decaying
 * velocity taken from the recorded positions, and pulls the object back whenever it lies outside
 * Range on an unlocked axis.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class syvelinScrollable : MonoBehaviour {
	public 		BoxCollider Range;
	public 	bool Local;
	public	bool LockX;
	public	bool LockY;
	public	bool LockZ;
		
	private Queue <Vector3>	_cachePositions;
	private Vector3 _deltaPosition=Vector3.zero;
		
	private bool _hidInteract=false;
	/// <summary>
	/// This is the number of recent positions kept for the release velocity.
	/// </summary>
	private byte _cacheSize=3;
		
	private 	Vector3 	_screenPoint=Vector3.zero;
	private 	Vector3 	_offset=Vector3.zero;
	private 	Vector3 	_projection=Vector3.zero;
	
	private 	Vector3 	_dragResult=Vector3.zero;
	
	void Awake () 
	{
		_dragResult=transform.position;
		allocCachePositions ();
	}
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (enabled==false)
			return ;		
			
		Vector3 lower=Vector3.zero;
		Vector3 higher=Vector3.zero;
		
		Vector3 result=transform.position;
		
		if (_hidInteract==true)
		{			
			// computeBoundsIntersections reads transform.position, so the transform is moved to
			// the drag target only long enough to test it, then restored before the lerp.
			transform.position=_dragResult;
			
			bool intersection=computeBoundsIntersections (out lower,out higher);	
								
			transform.position=result;
			
			if (intersection==true)
			{
				result=lower+(_dragResult-lower);
			}
			else
			{
				result=_dragResult;
			}
					
			// With a factor of Time.deltaTime*25 at 60 fps, about 0.42 of the remaining distance
			// is covered each frame.
			transform.position = Vector3.Lerp(transform.position,result,Time.deltaTime*25.0f);
		}
		else
		{
			bool intersection=computeBoundsIntersections (out lower,out higher);	
			
			// The release velocity is applied each frame and then shrunk by 0.9, giving for
			// example 1, 0.9, 0.81 units per frame.
			transform.Translate (_deltaPosition,Space.World);
			
			_deltaPosition*=0.9f;
			
			// When out of range on an unlocked axis, the object eases toward the clamped point
			// measured before this frame's translation.
			if (intersection==true)
			{
				result= lower;
			
				transform.position = Vector3.Lerp(transform.position,result,Time.deltaTime*25.0f);
			}
		}
	}
	
	void allocCachePositions ()
	{
		_cachePositions=new Queue <Vector3> ();
		
		for (byte u=0;u<_cacheSize;u++)
			_cachePositions.Enqueue (Vector3.zero);
	}
	
	void resetCachePositions ()
	{
		_deltaPosition=Vector3.zero;
	
    	_cachePositions.Clear ();
	}
	
	void addCachePosition (Vector3 pos)
	{
		_cachePositions.Enqueue (pos);
		
		if (_cachePositions.Count>_cacheSize)
			_cachePositions.Dequeue();
	}
	
	/// <summary>
	/// Sums the differences of consecutive non-overlapping pairs in the queue, so positions a, b, c
	/// give b - a. Fewer than two entries, or a Stationary pointer, give zero.
	/// </summary>
	void computeCacheDeltaPosition ()
	{
		_deltaPosition=Vector3.zero;
					
		if (syvelinHIDManager.phase==TouchPhase.Stationary)
			return ;
					
		Queue <Vector3>.Enumerator enumerator=_cachePositions.GetEnumerator ();
		
		while (enumerator.MoveNext ())
		{
			Vector3 curpos=enumerator.Current ;
			
			if (enumerator.MoveNext ())
			{
                _deltaPosition+=enumerator.Current-curpos;
            }
            else
            {
				break ;
            }
		}
	}
	
	/// <summary>
	/// lower is the position clamped into Range on each unlocked axis, and higher is the overshoot.
	/// Bounds x 0..10 with x 12 give lower.x 10, higher.x 2 and a result of true.
	/// </summary>
	bool computeBoundsIntersections (out Vector3 lower,out Vector3 higher)
	{
		Bounds bounds=Range.bounds;
		
		lower=transform.position;
		
		if (!LockX)
			lower.x=Mathf.Clamp (lower.x,bounds.min.x,bounds.max.x);
		
		if (!LockY)
			lower.y=Mathf.Clamp (lower.y,bounds.min.y,bounds.max.y);
		
		if (!LockZ)
			lower.z=Mathf.Clamp (lower.z,bounds.min.z,bounds.max.z);
		
		higher=transform.position-lower;
		
		return (higher!=Vector3.zero);
	}
	
	/// <summary>
	/// Uses syvelinDraggable's drag math but only returns the target. It returns true only for
	/// Drag; otherwise o_position is the current position.
	/// </summary>
	bool computeDrag ( ref syvelinSelectionManager.SelectionData oData,out Vector3 o_position)
	{
		o_position=transform.position;
		
		switch (oData.eState)
		{
		default:
			return false;
			
		case syvelinSelectionManager.EState.Down:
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
				
				if (LockX)
					v3Movement+=v3Result-transform.right*Vector3.Dot (transform.right,v3Result)+
					transform.right*_projection.x-v3Result;
					
				if (LockY)
					v3Movement+=v3Result-transform.up*Vector3.Dot (transform.up,v3Result)+
						transform.up*_projection.y-v3Result;
					
					
				if (LockZ)
					v3Movement+=v3Result-transform.forward*Vector3.Dot (transform.forward,v3Result)+
						transform.forward*_projection.z-v3Result;

				o_position=v3Movement;
				
				return (true);
			}
			else
			{
				if (LockX)
					v3Result.x=transform.position.x;
				
				if (LockY)
					v3Result.y=transform.position.y;

				if (LockZ)
					v3Result.z=transform.position.z;
				
				o_position =v3Result;
						
				return (true);
			}
		}
		
		return (false);
	}
	
	public  void syvelinOnSelctionManager  (syvelinSelectionManager.SelectionData oData)
	{
		// Every state except DragIdle rewrites _dragResult, so Down and Up set it to the current
		// position and the eased motion does not jump.
		if (oData.eState!=syvelinSelectionManager.EState.DragIdle)
			computeDrag ( ref oData,out _dragResult);
		
		switch (oData.eState)
		{
		default:
			return ;
		case syvelinSelectionManager.EState.Down:
			resetCachePositions ();
			_hidInteract=true;
			break;
		
		case syvelinSelectionManager.EState.Up:
			computeCacheDeltaPosition ();
			_hidInteract=false;
			break;
			
		case syvelinSelectionManager.EState.Drag:
		case syvelinSelectionManager.EState.DragIdle:
			// Records the eased transform position rather than the drag target, so the release
			// velocity is measured on the eased motion.
			addCachePosition (transform.position);
			_hidInteract=true;
			break;
		}
	}
}
