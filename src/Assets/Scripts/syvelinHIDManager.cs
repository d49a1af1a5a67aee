/*
 * Condenses touch or mouse input into static values read through the static properties: pointer
 * position, per-frame delta and speed, a touch phase, touch count, tap count and a zoom delta.
 * Update refreshes them once per frame. It reads Input.touches when syvelinSystem.isTouch is set,
 * and otherwise mouse button 0 and the scroll wheel. An active instance of this component must
 * therefore exist for the values to change.
 */
using UnityEngine;

public class syvelinHIDManager : MonoBehaviour {
	public syvelinHIDManager()
	{
	}
	
	/// <summary>
	/// The value is -1 until Awake resets it to 0.
	/// </summary>
	private static int	_touchCount=-1;
	private static TouchPhase _phase=TouchPhase.Canceled;
	
	private static Vector2	_lastPosition=Vector2.zero;
	private static Vector2 	_position=Vector2.zero;
	private static Vector2 	_deltaPosition=Vector2.zero;
	private static Vector2 	_speed=Vector2.zero;
	
	private static bool		_noInputFromLastUpdate=true;
	private static float 	_deltaTime=0.0f;
	
	private static float 	_prevZoom=0.0f;
	private static float	_deltaZoom=0.0f;
	private static float	_offsetZoom=0.0f;
	
	private static int	_tapCount=0;
	
	private static float 	_clickTime=0.0f;
	private static float 	_clickTimeDown=0.0f;
	private static float 	_clickTimeUp=0.0f;
	private static float 	_multipleClicksTime=0.0f;
	private static float 	_multipleClicksThresholdTime=0.5f;
	
	public static bool 	multiTouchEnabled
	{
		get {return  (Input.multiTouchEnabled);}
	}
	
	public static int 		touchCount
	{
		get { return (_touchCount);}
	}
	
	public static int 		tapCount
	{
		get { return (_tapCount);}
	}
		
	public static Vector2	position
	{
		get { return (_position);}
	}
	
	public static Vector2 deltaPosition
	{
		get { return (_deltaPosition);}
	}
		
	public static float	deltaTime
	{
		get { return (_deltaTime);}
	}
	
	public static float	deltaZoom
	{
		get { return (_deltaZoom);}
	}
	
	public static Vector2 speed
	{
		get {return (_speed);}
	}
	
	public static TouchPhase phase
	{
		get {return (_phase);}
	}
	
	void Awake ()
	{
		_touchCount=0;
		_phase=TouchPhase.Stationary;
	}
	
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update()
	{
		_deltaTime=Time.deltaTime;
		// The previous frame's position feeds the delta below; deltaPosition is previous minus
		// current, so moving right gives a negative x.
		_lastPosition=_position;
		
		if (syvelinSystem.isTouch)
		{
			_touchCount=Input.touchCount;
						
			if (_touchCount>0)
			{
				Touch touch0=Input.touches[0];

				_phase=touch0.phase;
				_tapCount=touch0.tapCount;
				
				if (_touchCount==2)
				{
					Touch touch1=Input.touches[1];	
					
					Vector2 touchVectorDistance=touch0.position-touch1.position;
					
					// The finger distance on the first two-finger frame becomes the baseline, so
					// curZoom starts at 0. Distances of 100 then 110 yield deltaZoom 0 then 10.
					if (_offsetZoom==0.0f)
						_offsetZoom=touchVectorDistance.magnitude;
					
					float curZoom=touchVectorDistance.magnitude-_offsetZoom;
											
					float diff=(curZoom-_prevZoom);
					
					if (diff==0)
						_deltaZoom=0.0f;
					else
						_deltaZoom=diff;
					
					_prevZoom=curZoom;
				}
				else
				{
					_prevZoom=0.0f;
					_offsetZoom=0.0f;
					_deltaZoom=0.0f;
				}
				
				_position=touch0.position;
			
				_deltaPosition=_lastPosition-_position;
			
				// On the first frame after touches resume the delta is zeroed, so the jump from
				// the old position does not count as motion.
				if (_noInputFromLastUpdate==true)
				{
					_noInputFromLastUpdate=false;
				
					_deltaPosition=Vector2.zero;
				}
				
				_speed=_deltaTime!=0.0f ? _deltaPosition/_deltaTime : Vector2.zero;
			}
			else
			{
				_prevZoom=0.0f;
				_offsetZoom=0.0f;
				_deltaZoom=0.0f;
				
				_noInputFromLastUpdate=true;
			}
		}
		else
		{
			_deltaZoom=Input.GetAxis ("Mouse ScrollWheel")*syvelinSystem.width;
			
			// Once press durations plus the time between clicks add up to 0.5 s, the tap count
			// restarts, so clicks must come faster than that to count as multi-taps.
			if (_multipleClicksTime>=_multipleClicksThresholdTime)
			{
				_multipleClicksTime=0.0f;
				_tapCount=0;
			}
						
			if (Input.GetMouseButtonDown(0))
				_clickTimeDown=Time.time;
			
			if (Input.GetMouseButtonDown(0) && _touchCount==0)
			{
				_touchCount=1;	
				_phase=TouchPhase.Began;
			}
			else
			if (Input.GetMouseButtonUp(0))
			{
				_clickTimeUp=Time.time;
				_clickTime=_clickTimeUp-_clickTimeDown;
				_multipleClicksTime+=_clickTime;
				++_tapCount;
				
				_touchCount=0;
				_phase=TouchPhase.Ended;							
			}
			else
			{
				if (_multipleClicksTime!=0.0f)
					_multipleClicksTime+=Time.deltaTime;
				
				// Without any button pressed, the phase still reports Moved or Stationary as the
				// mouse hovers.
				if (_position.x!=Input.mousePosition.x || _position.y!=Input.mousePosition.y)
					_phase=TouchPhase.Moved;
				else
					_phase=TouchPhase.Stationary;
			}
			
			_position=Input.mousePosition;
									
			_deltaPosition=_lastPosition-_position;
			
			_speed=_deltaTime!=0.0f ? _deltaPosition/_deltaTime : Vector2.zero;
		}
	}	
}
