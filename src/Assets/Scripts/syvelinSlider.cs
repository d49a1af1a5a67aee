/*
 * Shows a 0..1 value by scaling SliderMesh along x, and sets that value from where the pointer
 * presses along the mesh. Start hooks OnSelection into the sibling syvelinSelectable. Each Down on
 * this object maps the pointer to a value, and a release over the same slider counts as a click.
 * SetInitPosition must run first, since initScale starts at zero and holds the full-length scale.
 */
using UnityEngine;

public class syvelinSlider : MonoBehaviour {
	public delegate void syvelinOnSlider(syvelinSlider oSlider);
	public GameObject SliderMesh;
	public 	syvelinOnSlider syvelinOnSliderCallBack;
	
	private float 		currentPosition;
	private Vector3 	initScale = Vector3.zero;
	
	private syvelinSlider 	_focused;
	
	private int			_selectionStatus;
	
// Use this for initialization
	public void SetInitPosition()
	{
		initScale=SliderMesh.transform.localScale;
		currentPosition=1.0f;
	}
	
	public void SetPosition (float currentPos)
	{
		currentPos=Mathf.Clamp01(currentPos);
		
		// An unchanged value causes no rescale and no callback. For example, initScale.x 2 at 0.25
		// gives a scale of 0.5.
		if (currentPosition!=currentPos)
		{
			Vector3 cScale=initScale;
			
			cScale.x=Mathf.Lerp(0,initScale.x,currentPos);
			
			SliderMesh.transform.localScale=cScale;
			
			currentPosition=currentPos;
			
			if (syvelinOnSliderCallBack!=null)
			{
				syvelinOnSliderCallBack (this);
			}
		}
	}
	
	public float	GetPosition ()
	{
		return (currentPosition);
	}
	
	void Start () {

		syvelinSelectable selectable = gameObject.GetComponent<syvelinSelectable> ();
		selectable.onSelectionCallBack = new syvelinSelectable.syvelinOnSelection (OnSelection);	
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	float	computePosition (syvelinSelectionManager.SelectionData oData)
	{
		Vector3 v3ScreenPoint=oData.camera.WorldToScreenPoint (SliderMesh.transform.position);
		Vector3 v3CurrentScreenPosition=new Vector3 (syvelinHIDManager.position.x,syvelinHIDManager.position.y,v3ScreenPoint.z);
		Vector3 v3CurrentWorldPosition = oData.camera.ScreenToWorldPoint(v3CurrentScreenPosition);
		
		// This is the distance from the mesh pivot to the pointer's world point along the mesh's
		// right axis, taken at the mesh's screen depth.
		float fFact=Vector3.Dot (SliderMesh.transform.right,v3CurrentWorldPosition-SliderMesh.transform.position);	
		
		// Divides by the full-length world size, initScale.x times the parent's lossy x scale, and
		// requires a parent. A distance of 1.5 with initScale.x 2 and scale 1 gives 0.75, which
		// SetPosition then clamps.
		return (fFact/(initScale.x*transform.parent.transform.lossyScale.x));
	}
	
	void OnFocus (syvelinSelectionManager.SelectionData oData)
	{
		Debug.Log (this + " Focus ");
		
		SetPosition (computePosition (oData));
	}
	
	void OnClicked (syvelinSelectionManager.SelectionData oData)
	{
		Debug.Log (this + " Clicked");
	}
	
	void OnLostClick (syvelinSelectionManager.SelectionData oData)
	{
		Debug.Log (this + " Lost the Clicked");
	}
	
	void OnLostFocus (syvelinSelectionManager.SelectionData oData)
	{
		Debug.Log (this + " Lost focus");
	}
	
	void OnSelection (syvelinSelectionManager.SelectionData oData)
	{
		if ((oData.eState & syvelinSelectionManager.EState.Down) == syvelinSelectionManager.EState.Down)
		{
			if (oData.selectionManager.currentObject == gameObject)
			{
				_selectionStatus|=1;
				_focused=this;
				
				OnFocus(oData);
			}
		}
		else
		if ((oData.eState & syvelinSelectionManager.EState.Up)==syvelinSelectionManager.EState.Up)
		{
			_selectionStatus|=2;
			
			// A null objectOver, or one without this slider, gives a lost click.
			if (oData.objectOver!=null && _focused==oData.objectOver.GetComponent <syvelinSlider>())
			{
				if (_selectionStatus==3)
				{
					_selectionStatus|=4;
				}
			}
			else
			{
				OnLostClick(oData);
			}
		}
		
		
		if (_selectionStatus==(1|2|4))
		{
			_selectionStatus=0;
			
			// objectOver is non-null here, because bit 4 is only set after that null check in this
			// same call.
			if (oData.objectOver.GetComponent <syvelinSlider>()!=null)
				OnClicked (oData);
		}
	}
}
