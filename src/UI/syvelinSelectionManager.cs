/*
 * Turns pointer input into selection events for objects that carry syvelinSelectable. Each frame,
 * Update builds a flag set from syvelinHIDManager's touch count and phase and raycasts from the
 * camera through the pointer position. A press on a selectable object makes it current, drags and
 * holds keep reporting to it, and a release reports Up to it and clears it. Before a new object's
 * first event, the previously selected one is sent LostFocus. Each notification carries a
 * SelectionData snapshot of this manager, the camera, the flags and the object under the pointer.
 */
using UnityEngine;

public class syvelinSelectionManager : MonoBehaviour {

	#region Enumarations
	/// <summary>
	/// Bit flags: Drag is Down|Move (0x28) and DragIdle is Down|Stationary (0x48). Init is 0, so
	/// OR-ing with it changes nothing.
	/// </summary>
	public enum EState{
		Init	= 0,
		Up 		= 0x00000004,
		Down 	= 0x00000008,
		Over 	= 0x00000010,
		Move 	= 0x00000020,
		Stationary = 0x00000040,
		LostFocus = 0x00000080,
		Drag	= Down | Move,
		DragIdle = Down | Stationary
	}	
	#endregion Enumarations

	#region Classes
	public class SelectionData{
		private syvelinSelectionManager _selectionManager;
		private Camera _camera;
		private EState _eState;
		private GameObject _objectOver;

		public SelectionData( syvelinSelectionManager oSelectionManager ,Camera camera , EState estate , GameObject objectOver){
			_selectionManager = oSelectionManager;
			_camera = camera;
			_eState = estate;
			_objectOver = objectOver;
		}

		public syvelinSelectionManager selectionManager{
			get{return _selectionManager;}
		}
		
		public Camera camera{
			get{return _camera;}
		}

		public EState eState{
			get{return _eState;}
		}

		public GameObject objectOver{
			get{return _objectOver;}
		}
	}
	#endregion Classes

	private bool _ComputeOver = false;
	/// <summary>
	/// The last object that received a selection event; it is sent LostFocus when a different
	/// object becomes current.
	/// </summary>
	private GameObject _previousObject = null;
	private GameObject _currObject = null;
	private GameObject _overObject = null;
	private bool _userInteracting = false;

	public bool isUserInteracting{
		get{return _userInteracting;}
	}
	
	public GameObject currentObject{
		get{return _currObject;}
	}
	
	public GameObject previousObject{
		get{return _previousObject;}
	}

	// Use this for initialization
	private void Awake () {
		
	}
	
	private void Start () {
		
	}
	
	// Update is called once per frame
	private void Update () {
		EState eState = EState.Init;
		// With no touch the flag is Up, so Up is set on every idle frame and not just on the frame
		// of release.
		EState eAction = EState.Init | (syvelinHIDManager.touchCount > 0 ? EState.Down : EState.Up);
	
		if( syvelinHIDManager.phase == TouchPhase.Moved ){
			eAction |= EState.Move;
		}

		GameObject uPreviousObject = null;
		RaycastHit hit = new RaycastHit();	
		
		bool bHit = Physics.Raycast(camera.ScreenPointToRay( syvelinHIDManager.position), out hit);
		bool computeOver = false;
		if( bHit ){
			_overObject = hit.transform.gameObject;
			if( (eAction & EState.Up) == EState.Up ){
				eState |= EState.Over;
				computeOver = true;
			}
		}else{
			_overObject = null;
		}
		
		bool computeSelection = false;				
		if( _currObject == null ){							
			// No current actif object
			// Try to get it
			if( (eAction & EState.Down) == EState.Down && bHit ){
				_currObject = hit.transform.gameObject;
				
				// Test for syvelinSelectable
				if( _currObject.GetComponent<syvelinSelectable>() == null ){
					// No selectable
					_currObject = null;
				}else{
					// Move is cleared so the first event for a newly pressed object is a plain
					// Down.
					eAction &= ~EState.Move;
					computeSelection = true;
					_userInteracting = true;
				}
			}
		}else{			
			// We have a current object 
			if( (eAction & EState.Up) == EState.Up ){
				// Lost it
				_userInteracting = false;
				computeSelection = true;
				uPreviousObject = _currObject;
				// Release also drops Move, so the released object receives Up without Move.
				eAction &= ~EState.Move;
				_currObject = null;
			}																
			
			// After a release Down is no longer set, so neither branch here fires.
			if( (eAction & EState.Drag) == EState.Drag ){
				computeSelection = true;
			}else{
				if( (eAction & EState.Down) == EState.Down && syvelinHIDManager.phase == TouchPhase.Stationary ){
					eAction |= EState.Stationary;
					computeSelection = true;
				}
			}
		}		
		
		if( computeOver && _ComputeOver ){
			SelectionData selectionData = new SelectionData( this , camera, eState , _overObject);
			_overObject.GetComponent<syvelinSelectable>().syvelinOnSelctionManager( selectionData );
		}

		if( computeSelection ){
			// objectOver is whatever the ray hits now, which may differ from the current object or
			// be null once the pointer leaves it.
			SelectionData selectionData = new SelectionData( this , camera, eAction , _overObject);

			if( uPreviousObject != null ){
				uPreviousObject.GetComponent<syvelinSelectable>().syvelinOnSelctionManager( selectionData );	
			}else{
				// Lost previous Focus
				if( _previousObject != _currObject ){
					if( _previousObject != null  ){
						_previousObject.GetComponent<syvelinSelectable>().syvelinOnSelctionManager( new SelectionData( this , camera, EState.LostFocus , _overObject) );
					}
					_previousObject = _currObject;
				}				
				
				_currObject.GetComponent<syvelinSelectable>().syvelinOnSelctionManager( selectionData );
			}

		}
	}
	
}
