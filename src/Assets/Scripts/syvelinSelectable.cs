/*
 * Relays selection events on a GameObject to an assigned handler. When parentNotify is set, it
 * also relays them to the onParentNotify handler of a syvelinSelectable on the immediate parent.
 */
using UnityEngine;

public class syvelinSelectable : MonoBehaviour {
	public delegate void syvelinOnSelection (syvelinSelectionManager.SelectionData oData);
	public delegate void syvelinOnParentNotify (syvelinSelectionManager.SelectionData oData);
	
	private  syvelinOnSelection 	_onSelectionCallBack;
	private syvelinOnParentNotify	_onParentNotifyCallBack;
	private bool				_parentNotify;
	
	public 	syvelinOnSelection		onSelectionCallBack
	{
		get { return _onSelectionCallBack;}
		set { _onSelectionCallBack=value;}
	}
	
	public	syvelinOnParentNotify	onParentNotify
	{
		get { return _onParentNotifyCallBack;}
		set { _onParentNotifyCallBack=value;}
	}

	public 	bool				parentNotify
	{
		get { return _parentNotify;}
		set { _parentNotify=value;}
	}
		
	void Awake ()
	{	
	}
	
	public  void syvelinOnSelctionManager  (syvelinSelectionManager.SelectionData oData)
	{
		// With no handler assigned, the event is dropped for this object.
		if (_onSelectionCallBack!=null)
			_onSelectionCallBack (oData);
		
		// Only the direct parent is checked; its onSelectionCallBack is not invoked, and nothing
		// propagates further up.
		if ((_parentNotify==true) && transform.parent!=null)
		{
			syvelinSelectable parentSelectable=transform.parent.GetComponent <syvelinSelectable> ();
			
			if (parentSelectable!=null && parentSelectable._onParentNotifyCallBack!=null)
			{
				parentSelectable._onParentNotifyCallBack (oData);
			}
		}
	}
}
