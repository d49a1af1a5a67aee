using UnityEngine;

public class syvelinAlignObjectToCamera : MonoBehaviour 
{
	public Camera CameraReference;
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Keeps the object's current depth from the camera and pins it every frame to screen x 0
		// and y syvelinSystem.height.
		Vector3 pos = CameraReference.WorldToScreenPoint(transform.position);
		pos.x = 0;
		pos.y = syvelinSystem.height;
		Vector3 wPos = CameraReference.ScreenToWorldPoint(pos);
		transform.position = wPos;
	}
}
