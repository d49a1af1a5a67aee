/*
 * Lays child objects out under ChildrenDriver and reports selection events through logging
 * handlers. Start wraps this object in a syvelinSelectionCallbacks and routes the sibling
 * syvelinSelectable's events into its Parse, so a syvelinSelectable must be on the same
 * GameObject.
 */
using UnityEngine;

public class syvelinWindow : MonoBehaviour {
	public bool 		ScrollHorizontal;
	public bool			ScrollVertical;
	
	public GameObject 	ChildrenDriver;
		
	private Vector3 	_driverMaxPosition=Vector3.zero;
	private syvelinSelectionCallbacks	_selection;
	
	/// <summary>
	/// Each child is placed at a running cursor, then the cursor steps right by size.x, down by
	/// size.y and forward by size.z. Two children of size (2,1,0) land at (0,0,0) and (2,-1,0).
	/// </summary>
	public void AddChild (GameObject oChild,Vector3 center,Vector3 size)
	{
		oChild.transform.parent=ChildrenDriver.transform;
		oChild.transform.localPosition=_driverMaxPosition;
		
		_driverMaxPosition.x+=size.x;
		_driverMaxPosition.y-=size.y;
		_driverMaxPosition.z+=size.z;
	}
	
	void Start () {
		_selection=new syvelinSelectionCallbacks (gameObject);
		_selection.onFocusCallback=new syvelinSelectionCallbacks.syvelinOnFocusCallback(OnFocus);
		// Drag events go to OnMove; no down, up, drag start or drag end handlers are set, so Parse
		// skips those.
		_selection.onDragCallback=new syvelinSelectionCallbacks.syvelinOnDragCallback(OnMove);
		_selection.onClickedCallback=new syvelinSelectionCallbacks.syvelinOnClickedCallback(OnClicked);
		_selection.onLostClickCallback=new syvelinSelectionCallbacks.syvelinOnLostClickCallback(OnLostClick);
		_selection.onLostFocusCallback=new syvelinSelectionCallbacks.syvelinOnLostFocusCallback(OnLostFocus);
		
		syvelinSelectable selectable = gameObject.GetComponent<syvelinSelectable> ();
		selectable.onSelectionCallBack = new syvelinSelectable.syvelinOnSelection (syvelinOnSelctionManager);	
	}
	
	// Update is called once per frame
	void Update () {
	}
		
	void OnFocus ( syvelinSelectionManager.SelectionData oData)
	{
		Debug.Log(this + " Focus");
	}

	void OnMove ( syvelinSelectionManager.SelectionData oData)
	{
		Debug.Log(this + " Move");
	}
	
	void OnClicked ( syvelinSelectionManager.SelectionData oData)
	{
		Debug.Log(this + " Clicked");
	}

	void OnLostClick ( syvelinSelectionManager.SelectionData oData)
	{
		Debug.Log(this + " Lost the Clicked");
	}
	
	void OnLostFocus ( syvelinSelectionManager.SelectionData oData)
	{
		Debug.Log(this + " Lost focus");
	}
			
	void syvelinOnSelctionManager (syvelinSelectionManager.SelectionData oData)
	{
		_selection.Parse(oData);
	}	
}
