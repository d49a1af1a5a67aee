/*
 * Orbits, pans and zooms the camera around Target from the touch state it reads from
 * syvelinHIDManager each frame. A double tap returns to the pose saved by StoreCamera, either at
 * once or by easing. With no touch it runs auto-rotation and keeps the last drag turning; one
 * touch orbits; three touches pan the camera and Target together. Zoom is applied last for every
 * touch count. Start calls StoreCamera, so Target must be set before then.
 */
using UnityEngine;

public class syvelinCameraManupulation : MonoBehaviour 
{
	public float ZoomSpeed = 0.002f;
	public float PanSpeed = 0.005f;
	public float HorizontalSpeed = 0.05f;
	public float VerticalSpeed = 0.05f;
	public bool HorizontalAutoRotate = true;
	public float HorizontalAutoRatateSpeed = 2.0f;
	public float HorizontalAutoRatateDelay = 5.0f;
	public bool OrbitOnRelase = true;
	public bool SmoothReset = true;
	public float SmoothResetSpeed = 2.0f;
	public Transform Target;
	
	/// <summary>
	/// Pose saved by StoreCamera and restored on reset.
	/// </summary>
	private Quaternion _rot = Quaternion.identity;
	private Vector3 _pos = Vector3.zero;
	private Vector3 _targetPos = Vector3.zero;
	private float _timeHorizontalAutoRotate = 0.0f;
	private float _deltaHorizontalAutoRotateFadeIn = 0.0f;
	private float _lastHorizontalPosition = 0.0f;
	private float _lastVerticalPosition = 0.0f;
	private bool _isSmoothResetActive = false;
	private float _deltaSmoothReset = 0;
	
	public syvelinSelectionManager SelectionManager;

	public void StoreCamera()
	{
		_rot = transform.rotation;
		_pos = transform.position;
		_targetPos = Target.position;
	}
	
	public void ResetCamera()
	{
		transform.rotation = _rot;
		transform.position = _pos;
		Target.position = _targetPos;
	}
	
	public void RotateCameraHorizontaly(float speed)
	{
		transform.RotateAround(this.Target.position, Vector3.up, -speed); 
	}	
	
	// Use this for initialization
	void Start () 
	{
		_reset_all_internal_members();
		StoreCamera();
	}
	
	// Update is called once per frame
	void Update() 
	{
		if (Target == null)
		{
			return;
		}
		// The camera-to-target distance, clamped to at least 1, scales orbit and zoom so they move
		// faster when far away; e.g. at distance 10, a 5 pixel drag with HorizontalSpeed 0.05
		// turns -5*10*0.7*0.05 = -1.75 degrees.
		float zoomSpeed = (transform.position - Target.position).magnitude;
		
		if (zoomSpeed < 1)
		{
			zoomSpeed = 1;
		}
		
		if (syvelinHIDManager.tapCount == 2)
		{
			if (SmoothReset == false)
			{
				_reset_all_internal_members();
				ResetCamera();
			}
			else
			{
				_reset_all_internal_members();
				_isSmoothResetActive = true;
			}
		}

		if (_isSmoothResetActive == true)
		{
			// Progress grows by SmoothResetSpeed per second, so at the default of 2 the easing
			// lasts half a second; each frame slerps from the current pose toward the stored one
			// by that growing fraction.
			_deltaSmoothReset += SmoothResetSpeed * Time.deltaTime;
			if (_deltaSmoothReset <= 1)
			{
				transform.position = Vector3.Slerp(transform.position, _pos, _deltaSmoothReset);
				transform.rotation = Quaternion.Slerp(transform.rotation, _rot, _deltaSmoothReset);
				Target.position = Vector3.Slerp(Target.position, _targetPos, _deltaSmoothReset);
			}
			else
			{
				_reset_all_internal_members();
			}
		}

		switch (syvelinHIDManager.touchCount)
		{
		case 0:

			if (HorizontalAutoRotate == true)
			{
				// Auto-rotation starts once HorizontalAutoRatateDelay seconds have passed since
				// the last touch or reset. It runs at HorizontalAutoRatateSpeed*10 degrees per
				// second, ramping in linearly over its first second; the default of 2 gives 20
				// degrees per second.
				if (Time.time - _timeHorizontalAutoRotate >= HorizontalAutoRatateDelay)
				{
					_deltaHorizontalAutoRotateFadeIn += Time.deltaTime;
					float speed = HorizontalAutoRatateSpeed * 10.0f * Time.deltaTime;
					if (_deltaHorizontalAutoRotateFadeIn <= 1.0f)
					{
						speed = Mathf.Lerp(0.0f, HorizontalAutoRatateSpeed * 10.0f * Time.deltaTime, _deltaHorizontalAutoRotateFadeIn);
					}
					RotateCameraHorizontaly(speed);
				}
				else
				{
					{
						_deltaHorizontalAutoRotateFadeIn = 0.0f;
					}
				}
			}
			else
			{
				_timeHorizontalAutoRotate = Time.time;
			}

			if (OrbitOnRelase == true)
			{
				// Reapplies half of the last drag step every frame with no decay, until a new
				// touch, a stationary touch or a reset sets it to zero.
				transform.RotateAround(Target.position, Vector3.up, _lastHorizontalPosition * 0.5f); 
				transform.RotateAround(Target.position, transform.right, _lastVerticalPosition * 0.5f);
			}

			break;

		case 1:

			if (_isSmoothResetActive == true)
			{
				_reset_all_internal_members();
			}
			// Touching restarts the auto-rotation delay.
			_timeHorizontalAutoRotate = Time.time;

			switch (syvelinHIDManager.phase)
			{
					
			case TouchPhase.Began:
				_lastHorizontalPosition = 0.0f;
				_lastVerticalPosition = 0.0f;
				break;
				
			case TouchPhase.Ended:
				break;
				
			case TouchPhase.Moved:
				_lastHorizontalPosition = -syvelinHIDManager.deltaPosition.x * (zoomSpeed * 0.7f * HorizontalSpeed);
				_lastVerticalPosition = syvelinHIDManager.deltaPosition.y * (zoomSpeed * 0.7f * VerticalSpeed);
				
				transform.RotateAround(Target.position, Vector3.up, _lastHorizontalPosition);
				transform.RotateAround(Target.position, transform.right, _lastVerticalPosition);
				break;
				
			case TouchPhase.Stationary:
				_lastHorizontalPosition = 0.0f;
				_lastVerticalPosition = 0.0f;
				break;
			case TouchPhase.Canceled:
				_reset_all_internal_members();
				return;
			}
			break;

		case 2:

			// A cancel returns before the zoom line, so no zoom is applied this frame.
			if (syvelinHIDManager.phase == TouchPhase.Canceled)
			{
				_reset_all_internal_members();
				return;
			}

			if (_isSmoothResetActive == true)
			{
				_reset_all_internal_members();
			}
			else if (syvelinHIDManager.deltaZoom == 0.0f)
			{
				_reset_all_internal_members();
			}

			break;
			
		case 3:

			this.transform.Translate(syvelinHIDManager.deltaPosition.x * PanSpeed, syvelinHIDManager.deltaPosition.y * PanSpeed, 0);
			// Target moves by the same amount along the camera's local axes, so the orbit center
			// follows the pan.
			Target.Translate(syvelinHIDManager.deltaPosition.x * PanSpeed, syvelinHIDManager.deltaPosition.y * PanSpeed, 0, transform);
			break;
		}

    	transform.localPosition += (transform.forward * syvelinHIDManager.deltaZoom) * (zoomSpeed * ZoomSpeed);
	}

	private void _reset_all_internal_members()
	{
		{
			_timeHorizontalAutoRotate = Time.time;
			_deltaHorizontalAutoRotateFadeIn = 0.0f;
			_lastHorizontalPosition = 0.0f;
			_lastVerticalPosition = 0.0f;
			_deltaSmoothReset = 0;
		}
		_isSmoothResetActive = false;
	}
}
