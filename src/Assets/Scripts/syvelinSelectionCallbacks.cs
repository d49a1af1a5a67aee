/*
 * Turns the raw selection events for one GameObject into focus, down, up, drag start, drag, drag
 * end, click, lost click and lost focus callbacks. Parse must receive every event and tracks
 * progress in _status bits: 1 pressed on the object, 2 released, 4 click completed, 8 press
 * already reported, and 0x10010 dragging. Unassigned callbacks are skipped.
 */
using UnityEngine;

public class syvelinSelectionCallbacks {
	public delegate void syvelinOnFocusCallback(syvelinSelectionManager.SelectionData oData);
	public delegate void syvelinOnDownCallback(syvelinSelectionManager.SelectionData oData);
	public delegate void syvelinOnUpCallback(syvelinSelectionManager.SelectionData oData);
	public delegate void syvelinOnDragStartCallback(syvelinSelectionManager.SelectionData oData);
	public delegate void syvelinOnDragCallback(syvelinSelectionManager.SelectionData oData);
	public delegate void syvelinOnDragEndCallback(syvelinSelectionManager.SelectionData oData);
	public delegate void syvelinOnClickedCallback(syvelinSelectionManager.SelectionData oData);
	public delegate void syvelinOnLostClickCallback(syvelinSelectionManager.SelectionData oData);
	public delegate void syvelinOnLostFocusCallback(syvelinSelectionManager.SelectionData oData);
	
	private syvelinOnFocusCallback		_onFocusCallback;
	private syvelinOnDownCallback		_onDownCallback;
	private syvelinOnUpCallback			_onUpCallback;
	private syvelinOnDragStartCallback	_onDragStartCallback;
	private syvelinOnDragCallback		_onDragCallback;
	private syvelinOnDragEndCallback	_onDragEndCallback;
	private syvelinOnClickedCallback	_onClickedCallback;
	private syvelinOnLostClickCallback	_onLostClickCallback;
	private syvelinOnLostFocusCallback	_onLostFocusCallback;
		
	private GameObject	_object;
	private GameObject	_focused;

	private int		_status;
	/// <summary>
	/// The pointer position at the press is the reference point for the drag threshold.
	/// </summary>
	private Vector2 _v2pixelTolleranceInit=Vector2.zero;
	/// <summary>
	/// This is the pointer travel in pixels, on either axis, needed before a press becomes a drag.
	/// </summary>
	private Vector2 _v2PixelTollerance=new Vector2 (50.0f,50.0f);
	
	public syvelinSelectionCallbacks (GameObject oObject)
	{
		_object=oObject;
	}
	
	public syvelinOnFocusCallback 	onFocusCallback
	{
		get {return (_onFocusCallback);}
		set {_onFocusCallback=value;}
	}
	public syvelinOnDownCallback 	onDownCallback
	{
		get {return (_onDownCallback);}
		set {_onDownCallback=value;}
	}

	public syvelinOnUpCallback 		onUpCallback
	{
		get {return (_onUpCallback);}
		set {_onUpCallback=value;}
	}
		
	public syvelinOnDragStartCallback 		onDragStartCallback
	{
		get {return (_onDragStartCallback);}
		set {_onDragStartCallback=value;}
	}
	
	public syvelinOnDragCallback 	onDragCallback
	{
		get {return (_onDragCallback);}
		set {_onDragCallback=value;}
	}
	
	public syvelinOnDragEndCallback 	onDragEndCallback
	{
		get {return (_onDragEndCallback);}
		set {_onDragEndCallback=value;}
	}
	
	public syvelinOnClickedCallback 	onClickedCallback
	{
		get {return (_onClickedCallback);}
		set {_onClickedCallback=value;}
	}
	
	public syvelinOnLostClickCallback 	onLostClickCallback
	{
		get {return (_onLostClickCallback);}
		set {_onLostClickCallback=value;}
	}
	
	public syvelinOnLostFocusCallback 	onLostFocusCallback
	{
		get {return (_onLostFocusCallback);}
		set {_onLostFocusCallback=value;}
	}
	
	public Vector2			pixelTollerance
	{
		get { return (_v2PixelTollerance);}
		set { _v2PixelTollerance=value;}
	}
	
	public	void Parse	(syvelinSelectionManager.SelectionData oData)
	{
		if ((oData.eState & syvelinSelectionManager.EState.Down)==syvelinSelectionManager.EState.Down)
		{
			if (oData.selectionManager.currentObject==_object)
			{
				_status|=1;
				
				// Focus fires once, until a LostFocus event clears _focused.
				if (_focused!=_object)
				{
					_focused=_object;
					
					if (_onFocusCallback!=null)
					{
						_onFocusCallback (oData);
					}
				}
				
				// Bit 8 makes repeated Down events during one press report onDown only once.
				if ((_status&8)!=8)
				{
					_status&=~0x10010;
					_v2pixelTolleranceInit=syvelinHIDManager.position;
					
					if (_onDownCallback!=null)
					{
						_onDownCallback (oData);
					}
					
					_status|=8;
				}
			}
		}
		else
		if ((oData.eState & syvelinSelectionManager.EState.Up)==syvelinSelectionManager.EState.Up)
		{
			_status|=2;
			_status&=~8;
		
			// A drag ends with onDragEnd instead of onUp. Its bits are cleared first, so a drag
			// released while objectOver is the focused object still reaches status 3 and completes
			// a click.
			if ((_status&0x10010)==0x10010)
			{
				_status&=~0x10010;
				if (_onDragEndCallback!=null)
				{
					_onDragEndCallback (oData);
				}
			}
			else
			if (_onUpCallback!=null)
			{
				_onUpCallback (oData);
			}
			
			// Releasing while objectOver differs from the focused object gives onLostClick.
			if (_focused==oData.objectOver)
			{
				if (_status==3)
				{
					_status|=4;
				}
			}
			else
			if (_onLostClickCallback!=null)
			{
				_onLostClickCallback (oData);
			}
		}
		else
		if ((oData.eState & syvelinSelectionManager.EState.LostFocus)==syvelinSelectionManager.EState.LostFocus)
		{
			_focused=null;
			if (_onLostFocusCallback!=null)
			{
				_onLostFocusCallback (oData);
			}
		}
		
		// Move is tested separately from the chain above, so a single event can both press or
		// release and move.
		if ((oData.eState & syvelinSelectionManager.EState.Move)==syvelinSelectionManager.EState.Move)
		{
			if ((_status&16)!=16)
			{
				// Takes the absolute travel per axis since the press. Start (100,100) and current
				// (130,160) give 30 and 60, so with the default 50 the y test starts the drag.
				Vector2 pixelTolleranceDiff=syvelinHIDManager.position-_v2pixelTolleranceInit;
				
				if (pixelTolleranceDiff.x<0.0f)
					pixelTolleranceDiff.x*=-1.0f;
			
				if (pixelTolleranceDiff.y<0.0f)
					pixelTolleranceDiff.y*=-1.0f;
				
				if (pixelTolleranceDiff.x>=_v2PixelTollerance.x)
				{
					_status|=0x10010;
				
					if (_onDragStartCallback!=null)
					{
						_onDragStartCallback (oData);
					}
				}
				
				// The bit check keeps onDragStart to one call when both axes pass in the same
				// event.
				if (pixelTolleranceDiff.y>=_v2PixelTollerance.y && (_status&0x10010)!=0x10010)
				{
					_status|=0x10010;
				
					if (_onDragStartCallback!=null)
					{
						_onDragStartCallback (oData);
					}
				}
			}
			
			// onDrag also fires on the event that started the drag.
			if ((_status&0x10010)==0x10010)
			{
				if (_onDragCallback!=null)
				{
					_onDragCallback (oData);
				}
			}
		}
		
		// Status must be exactly 1|2|4, with no press or drag bits left; it resets before the
		// click callback runs.
		if (_status==(1|2|4))
		{
			_status=0;
			
			if (oData.objectOver!=null)
				if (_onClickedCallback!=null)
					_onClickedCallback (oData);
		}
	}	
}
