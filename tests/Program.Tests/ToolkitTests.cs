/*
 * Exercises the syvelin GUI toolkit end to end. Each case resets the host and builds objects
 * through syvelinFactory or syvelinBuilder. It then drives frames with mouse and touch input and
 * checks positions, meshes, callback order and logged text. Scene gives a screen 768 pixels high
 * (10 units at 76.8) and, from w = 20/3, 1024 wide. The Press, Move and Release helpers each
 * advance exactly one frame, so the HID manager sees one change per frame. Log captures Debug
 * output for the message checks.
 */
using UnityEngine;
using Xunit;
using EState = syvelinSelectionManager.EState;

// The run-time GUI toolkit in the UnityEngine stand-in's host loop, driven by its mouse and touch input.
public class ToolkitTests
{
	// A 40x20 PNG.
	static readonly byte[] Png = Convert.FromBase64String( "iVBORw0KGgoAAAANSUhEUgAAACgAAAAUAQAAAADXPUIWAAAADElEQVR42mNgGBgAAAB4AAE1M26kAAAAAElFTkSuQmCC" );

	// A new scene: the HID manager first (its static state settled by a click and a pause), then an
	// orthographic camera at z -10 (10 world units high, 76.8 pixels a unit) with the selection manager.
	static Camera Scene(){
		Host.Reset();
		new GameObject( "syvelinHIDManager" ).AddComponent<syvelinHIDManager>();
		Host.TouchSupported = true;
		Host.Frame();
		Host.TouchSupported = false;
		// Frame( 1 ) advances one whole second in a single frame, far longer than the 1/60 s a
		// default frame takes (see the speed check in T4).
		Host.Press(); Host.Frame(); Host.Release(); Host.Frame(); Host.Frame( 1 ); Host.Frame();
		Camera oCamera = syvelinFactory.CreateCamera();
		oCamera.orthographic = true;
		oCamera.transform.position = new Vector3( 0, 0, -10 );
		oCamera.gameObject.AddComponent<syvelinSelectionManager>();
		return oCamera;
	}

	/// <summary>
	/// Each helper ends with exactly one Host.Frame, so Press then Move is seen over two frames, as
	/// Began and then Moved.
	/// </summary>
	static void Press( Vector3 s ){ Host.Mouse( s.x, s.y ); Host.Press(); Host.Frame(); }
	static void Move( Vector3 s ){ Host.Mouse( s.x, s.y ); Host.Frame(); }
	static void Release(){ Host.Release(); Host.Frame(); }
	static void Frames( int n ){ for( int i = 0; i < n; ++i ) Host.Frame(); }
	/// <summary>
	/// Vectors match within 0.001 in length; on failure the message shows both.
	/// </summary>
	static void Near( Vector3 expected, Vector3 actual ) => Assert.True( ( expected - actual ).magnitude < 1e-3f, expected + " != " + actual );
	/// <summary>
	/// Projects the collider centre rather than the pivot, which on built buttons and lists sits at
	/// the top-left corner.
	/// </summary>
	static Vector3 Screen( Camera oCamera, GameObject o ) => oCamera.WorldToScreenPoint( o.collider.bounds.center );
	/// <summary>
	/// Returns the entries so far and empties the list, so each check in T5 sees only the events of
	/// its own steps.
	/// </summary>
	static string[] Drain( List<string> l ){ string[] r = l.ToArray(); l.Clear(); return r; }

	// What Debug.Log and Debug.LogError write meanwhile.
	static string Log( Action a ){
		// Swapping Console.Error in captures what the action logs; finally puts the old writer
		// back even if an assertion inside throws.
		TextWriter old = Console.Error;
		StringWriter w = new StringWriter();
		Console.SetError( w );
		try{ a(); }finally{ Console.SetError( old ); }
		return w.ToString();
	}

	/// <summary>
	/// Arrays are compared element by element, so vertex order matters as well as position.
	/// </summary>
	static void Corners( Mesh m, float l, float b, float r, float t, float z = 0 ){
		Assert.Equal( new[]{ new Vector3( l, b, z ), new Vector3( r, b, z ), new Vector3( l, t, z ), new Vector3( r, t, z ) }, m.vertices );
		Assert.Equal( new[]{ 0, 2, 1, 2, 3, 1 }, m.triangles );
	}

	static void Box( Component c, Vector3 center, Vector3 size ){
		BoxCollider oBC = (BoxCollider)c.collider;
		// Comparing a tuple reports centre and size together when either differs.
		Assert.Equal( ( center, size ), ( oBC.center, oBC.size ) );
		// Builders that add a box collider must also add a syvelinSelectable.
		Assert.NotNull( c.GetComponent<syvelinSelectable>() );
	}

	[Fact]
	public void T1_FactoryMakesQuadsMaterialCameraAndEdenClient(){
		Host.Reset();
		// Vertices 0..3 at the bottom left, bottom right, top left, top right: triangles "lower left" 0,2,1 and "upper right" 2,3,1.
		Corners( syvelinFactory.CreateQuadMesh( 2, 1 ), 0, -1, 2, 0 );
		// Bounds give a quad centred on their centre: 2x1 gives -1..1 by -0.5..0.5.
		Corners( syvelinFactory.CreateQuadMesh( new Bounds( Vector3.zero, new Vector3( 2, 1, 0 ) ) ), -1, -0.5f, 1, 0.5f );
		// A Vector3 gives a unit quad centred on its x and y, at its z.
		Corners( syvelinFactory.CreateQuadMesh( new Vector3( 1, 1, 3 ) ), 0.5f, 0.5f, 1.5f, 1.5f, 3 );
		Mesh oQuad = syvelinFactory.CreateMesh( syvelinFactory.EMeshType.Mesh_Quad );
		Corners( oQuad, -0.5f, -0.5f, 0.5f, 0.5f );
		// All four vertex colours have every channel at 255, that is white.
		Assert.Equal( 4, oQuad.colors32.Count( c => c.r + c.g + c.b + c.a == 4 * 255 ) );
		Assert.Equal( "syvelin_rgba_uv", syvelinFactory.CreateMaterial().name );
		// CreateCamera must register its object with the host.
		Assert.Contains( syvelinFactory.CreateCamera().gameObject, Host.Objects );
		Assert.NotNull( syvelinFactory.CreateEdenClient().driver );
	}

	[Fact]
	public void T2_BuilderBuildsListButtonWindowSliderIconsMapAndTexture(){
		Host.Reset();
		syvelinGuiList oList = syvelinBuilder.BuildGuiList( 4, 2 );
		// The collider centre (2, -1) is half the size right and down from the pivot, so the pivot
		// is the top-left corner.
		Box( oList, new Vector3( 2, -1, 0 ), new Vector3( 4, 2, 0 ) );
		syvelinGuiButton oButton = syvelinBuilder.BuildGuiButton( Color.red, 2, 1 );
		Box( oButton, new Vector3( 1, -0.5f, 0 ), new Vector3( 2, 1, 0 ) );
		Assert.Equal( Color.red, oButton.renderer.material.color );
		syvelinWindow oWindow = syvelinBuilder.BuildWindow( 4, 2 );
		// Children go under a separate driver object parented to the window.
		Assert.Same( oWindow.transform, oWindow.ChildrenDriver.transform.parent );

		syvelinSlider oSlider;
		GameObject oContainer = syvelinBuilder.BuildSlider( out oSlider, new Vector3( 1, 2, 0 ), new Vector2( 4, 1 ), Vector2.zero, Color.green );
		// With a zero offset the slider starts half way, and the container takes the given
		// position.
		Assert.Equal( ( 0.5f, new Vector3( 1, 2, 0 ) ), ( oSlider.GetPosition(), oContainer.transform.position ) );
		Box( syvelinBuilder.BuildSelectableZone( Vector3.one, new Vector3( 2, 3, 0 ) ), Vector3.one, new Vector3( 2, 3, 0 ) );

		Texture2D oTexture = syvelinBuilder.BuildTexture2D( Png );
		Assert.Equal( ( 40, 20 ), ( oTexture.width, oTexture.height ) );
		// For a 100x100 atlas, u runs from 10/100 = 0.1 to (10+30)/100 = 0.4, and v is counted
		// from the top: 1 - (20+40)/100 = 0.4 to 1 - 20/100 = 0.8.
		Vector2[] uv = syvelinBuilder.BuildQuadUVCoordinatesFromEveManagerData( 100, 100, new Vector2( -10, -20 ), new Vector2( 30, 40 ) );
		Assert.Equal( new[]{ new Vector2( 0.1f, 0.4f ), new Vector2( 0.4f, 0.4f ), new Vector2( 0.1f, 0.8f ), new Vector2( 0.4f, 0.8f ) }, uv );
		GameObject oIconMesh = syvelinBuilder.BuildGeneralIconMesh( Color.green, new Vector3( 1, 1, 0 ), Vector3.one, oTexture, uv );
		// This mesh is the unit quad around (1,1), not one pivoted at the top left.
		Corners( oIconMesh.GetComponent<MeshFilter>().mesh, 0.5f, 0.5f, 1.5f, 1.5f );
		Assert.Equal( uv, oIconMesh.GetComponent<MeshFilter>().mesh.uv );
		// The texture is read back under the property name _Texture0.
		Assert.Equal( ( Color.green, (Texture)oTexture ), ( oIconMesh.renderer.material.color, oIconMesh.renderer.material.GetTexture( "_Texture0" ) ) );
		GameObject oIcon = syvelinBuilder.BuildGeneralIcon( Color.white, new Vector3( 2, 3, 1 ), oTexture );
		// The icon's collider is the unit box with a top-left pivot; the size argument only sets
		// the scale.
		Box( oIcon.transform, new Vector3( 0.5f, -0.5f, 0 ), new Vector3( 1, 1, 0 ) );
		Assert.Equal( new Vector3( 2, 3, 1 ), oIcon.transform.localScale );

		// For the 40x20 texture both results keep its 2:1 aspect: a 4x3 area gives 1x0.5, a 4x1
		// area gives 2x1.
		Assert.Equal( new Vector3( 1, 0.5f, 1 ), syvelinBuilder.BuildMap( 4, 3, oTexture ).transform.localScale );
		Assert.Equal( new Vector3( 2, 1, 1 ), syvelinBuilder.BuildMap( 4, 1, oTexture ).transform.localScale );
		Assert.NotNull( syvelinBuilder.BuildEdenClient().driver );
	}

	[Fact]
	public void T3_AlignPlacesObjectsInTheViewport(){
		Camera oCamera = Scene();
		GameObject oIcon = syvelinBuilder.BuildGeneralIcon( Color.white, Vector3.one, null );
		Bounds oBounds = new Bounds( Vector3.zero, new Vector3( 2, 1, 0 ) );
		// Half the viewport width: 10 units high on a 1024x768 screen is 40/3 units wide.
		float w = 20f / 3;
		syvelinAlign.FitBackgroundToViewport( oCamera, oIcon );
		// The size 2w by 10 is the whole viewport.
		Near( new Vector3( 2 * w, 10, 0 ), oIcon.renderer.bounds.size );
		oIcon.transform.localScale = Vector3.one;
		syvelinAlign.FitBackgroundToViewportAndMove( oCamera, oIcon );
		Near( new Vector3( 2 * w, 10, 0 ), oIcon.renderer.bounds.size );
		// The icon's top-left pivot goes to the viewport's top-left corner (-w, 5); only x and y
		// are checked.
		Near( new Vector3( -w, 5, 0 ), (Vector2)oIcon.transform.position );
		oIcon.transform.position = new Vector3( 0, 0, 1 );
		syvelinAlign.RightCenterViewport( oCamera, oIcon, oBounds );
		// The right edge is flush, x = w - 2 for the 2-wide bounds; y = 0.5 centres the 1-high
		// bounds under a top-left pivot; z stays 1.
		Near( new Vector3( w - 2, 0.5f, 1 ), oIcon.transform.position );
		syvelinAlign.LeftTopViewport( oCamera, oIcon, 0.25f );
		// The icon sits 0.25 of the viewport width in from the left, -w + 0.25 * 2w = -w/2, with
		// its top at y 5.
		Near( new Vector3( -w / 2, 5, 1 ), oIcon.transform.position );
		syvelinAlign.CenterToViewportWidth( oCamera, oIcon, oBounds );
		// x = -1 centres the 2-wide bounds; y and z are left as they were.
		Near( new Vector3( -1, 5, 1 ), oIcon.transform.position );

		// Beside and below a 2x1 button whose pivot is its top left, a zone centred on its pivot.
		GameObject oButton = syvelinBuilder.BuildGuiButton( Color.white, 2, 1 ).gameObject, oZone = syvelinBuilder.BuildSelectableZone( Vector3.zero, new Vector3( 2, 2, 0 ) ).gameObject;
		oButton.transform.position = new Vector3( 1, 1, 0 );
		oZone.transform.position = new Vector3( 5, 5, 5 );
		// The button spans x 1..3 and y 0..1. Horizontal puts the zone's left edge on the button's
		// right, so the centre x is 3 + 1 = 4, with y and z kept.
		Near( new Vector3( 4, 5, 5 ), syvelinAlign.DeltaAlignByBoxCollider( oZone, oButton, syvelinAlign.EMode.Horizontal ) );
		// Vertical puts the zone's top on the button's bottom, so y is 0 - 1 = -1, with x and z
		// kept.
		Near( new Vector3( 5, -1, 5 ), syvelinAlign.DeltaAlignByBoxCollider( oZone, oButton, syvelinAlign.EMode.Vertical ) );

		oCamera.orthographic = false;
		Vector3 before = oIcon.transform.position;
		string log = Log( () => {
			syvelinAlign.FitBackgroundToViewport( oCamera, oIcon );
			syvelinAlign.FitBackgroundToViewportAndMove( oCamera, oIcon );
			syvelinAlign.RightCenterViewport( oCamera, oIcon, oBounds );
			syvelinAlign.LeftTopViewport( oCamera, oIcon );
			syvelinAlign.CenterToViewportWidth( oCamera, oIcon, oBounds );
		} );
		// Six pieces mean five messages, one for each call, and no call moved the icon.
		Assert.Equal( 6, log.Split( "Not implemented for perspective camera" ).Length );
		Assert.Equal( before, oIcon.transform.position );

		oCamera.orthographic = true;
		GameObject oFollower = new GameObject( "follower" );
		oFollower.AddComponent<syvelinAlignObjectToCamera>().CameraReference = oCamera;
		// The follower is pinned to the viewport's top-left every frame, so moving the camera by
		// (1,2) moves it by the same amount.
		Host.Frame();
		Near( new Vector3( -w, 5, 0 ), oFollower.transform.position );
		oCamera.transform.position = new Vector3( 1, 2, -10 );
		Host.Frame();
		Near( new Vector3( 1 - w, 7, 0 ), oFollower.transform.position );
	}

	[Fact]
	public void T4_HIDManagerTurnsMouseAndTouchesIntoOneTouch(){
		Scene();
		Press( new Vector3( 100, 100, 0 ) );
		Assert.Equal( ( 1, TouchPhase.Began ), ( syvelinHIDManager.touchCount, syvelinHIDManager.phase ) );
		Move( new Vector3( 110, 120, 0 ) );
		// deltaPosition is previous minus current: 100 - 110 = -10 and 100 - 120 = -20.
		Assert.Equal( ( TouchPhase.Moved, new Vector2( -10, -20 ) ), ( syvelinHIDManager.phase, syvelinHIDManager.deltaPosition ) );
		// speed is that delta over the frame time, -10 * 60 = -600, so a default frame lasts 1/60
		// s. Dividing both sides by 1000 makes Near's tolerance relative.
		Near( new Vector2( -600, -1200 ) / 1000, syvelinHIDManager.speed / 1000 );
		Release();
		Assert.Equal( ( 0, TouchPhase.Ended, 1 ), ( syvelinHIDManager.touchCount, syvelinHIDManager.phase, syvelinHIDManager.tapCount ) );
		// A second click straight after the first counts as tap 2.
		Host.Press(); Host.Frame(); Release();
		Assert.Equal( 2, syvelinHIDManager.tapCount );
		Host.Scroll( 0.1f ); Host.Frame();
		// A scroll of 0.1 comes out as a zoom of 0.1 * 1024 = 102.4.
		Assert.Equal( 102.4f, syvelinHIDManager.deltaZoom, 3 );

		Host.TouchSupported = true;
		Host.Touch( TouchPhase.Began, new Vector2( 100, 100 ) ); Host.Frame();
		// A new touch starts at tap count 1 with no movement yet.
		Assert.Equal( ( 1, TouchPhase.Began, 1, Vector2.zero ), ( syvelinHIDManager.touchCount, syvelinHIDManager.phase, syvelinHIDManager.tapCount, syvelinHIDManager.deltaPosition ) );
		Host.Touch( TouchPhase.Moved, new Vector2( 130, 100 ) ); Host.Frame();
		Assert.Equal( ( TouchPhase.Moved, new Vector2( -30, 0 ) ), ( syvelinHIDManager.phase, syvelinHIDManager.deltaPosition ) );
		Host.Touch( TouchPhase.Moved, new Vector2( 130, 100 ), new Vector2( 230, 100 ) ); Host.Frame();
		// The first frame with two fingers has no earlier spread to compare with, so there is no
		// zoom.
		Assert.Equal( ( 2, 0f ), ( syvelinHIDManager.touchCount, syvelinHIDManager.deltaZoom ) );
		Host.Touch( TouchPhase.Moved, new Vector2( 120, 100 ), new Vector2( 270, 100 ) ); Host.Frame();
		// The spread grows from 230 - 130 = 100 to 270 - 120 = 150, a zoom of +50.
		Assert.Equal( 50f, syvelinHIDManager.deltaZoom );
		Host.Touch( TouchPhase.Moved, new Vector2( 100, 90 ), new Vector2( 270, 100 ), new Vector2( 300, 300 ) ); Host.Frame();
		// With three fingers zoom stays at 0 and the delta follows the first finger: (120,100) -
		// (100,90) = (20,10).
		Assert.Equal( ( 3, 0f, new Vector2( 20, 10 ) ), ( syvelinHIDManager.touchCount, syvelinHIDManager.deltaZoom, syvelinHIDManager.deltaPosition ) );
		Host.Touch( TouchPhase.Ended ); Host.Frame();
		Assert.Equal( 0, syvelinHIDManager.touchCount );
	}

	// A 2x1 button whose selection callbacks write "<name> <event>" to the log.
	static GameObject Button( string name, Vector3 position, List<string> log ){
		GameObject o = syvelinBuilder.BuildGuiButton( Color.white, 2, 1 ).gameObject;
		o.transform.position = position;
		syvelinSelectionCallbacks c = new syvelinSelectionCallbacks( o );
		c.onFocusCallback = d => log.Add( name + " focus" );
		c.onDownCallback = d => log.Add( name + " down" );
		c.onUpCallback = d => log.Add( name + " up" );
		c.onDragStartCallback = d => log.Add( name + " drag start" );
		c.onDragCallback = d => log.Add( name + " drag" );
		c.onDragEndCallback = d => log.Add( name + " drag end" );
		c.onClickedCallback = d => log.Add( name + " clicked" );
		c.onLostClickCallback = d => log.Add( name + " lost click" );
		c.onLostFocusCallback = d => log.Add( name + " lost focus" );
		// Parse sends each selection event to the matching callback set above.
		o.GetComponent<syvelinSelectable>().onSelectionCallBack = c.Parse;
		return o;
	}

	[Fact]
	public void T5_SelectionManagerCallsTheSelectionCallbacks(){
		Camera oCamera = Scene();
		List<string> log = new List<string>();
		List<EState> parent = new List<EState>();
		GameObject a = Button( "a", Vector3.zero, log ), b = Button( "b", new Vector3( 3, 0, 0 ), log );
		syvelinGuiList oList = syvelinBuilder.BuildGuiList( 1, 1 );
		// The list hears of events on its children through onParentNotify.
		oList.GetComponent<syvelinSelectable>().onParentNotify = d => parent.Add( d.eState );
		a.transform.parent = oList.transform;
		Vector3 sa = Screen( oCamera, a ), sb = Screen( oCamera, b );

		Press( sa );
		// The first press both focuses and presses a, and the parent list sees Down.
		Assert.Equal( new[]{ "a focus", "a down" }, Drain( log ) );
		Assert.Equal( new[]{ EState.Down }, parent );
		Move( sa + new Vector3( 10, 0, 0 ) );
		// A 10-pixel move is not yet a drag.
		Assert.Empty( log );
		Move( sb );
		// Drag events go to a, the object pressed, even with the pointer over b.
		Assert.Equal( new[]{ "a drag start", "a drag" }, Drain( log ) );
		Release();
		// Released away from a, there is no up or click: a loses the click but keeps its focus.
		Assert.Equal( new[]{ "a drag end", "a lost click" }, Drain( log ) );
		Press( sa ); Release();
		// a is still focused, so no second focus event.
		Assert.Equal( new[]{ "a down", "a up", "a clicked" }, Drain( log ) );
		Press( sb );
		// Pressing b first takes focus from a, then focuses and presses b.
		Assert.Equal( new[]{ "a lost focus", "b focus", "b down" }, Drain( log ) );
		Release(); Press( sa );
		// Not drained: the whole tail, b's up and click, then focus passing back to a.
		Assert.Equal( new[]{ "b up", "b clicked", "b lost focus", "a focus", "a down" }, log );
	}

	[Fact]
	public void T6_DraggableFollowsThePointerAndHoldsLockedAxes(){
		// The loops run 16 cases: component or callbacks, world or local axes, and either no lock
		// (k = -1) or a lock on x, y or z.
		foreach( bool bCallbacks in new[]{ false, true } )
		foreach( bool bLocal in new[]{ false, true } )
		for( int k = -1; k < 3; ++k ){
			// A camera askew and a turned icon, so that the pointer moves every world and local axis.
			Camera oCamera = Scene();
			oCamera.transform.rotation = Quaternion.Euler( 30, 45, 0 );
			// Backing off along its own forward keeps the camera 10 units from the origin, looking
			// at it.
			oCamera.transform.position = oCamera.transform.forward * -10;
			GameObject oIcon = syvelinBuilder.BuildGeneralIcon( Color.red, Vector3.one, null );
			oIcon.transform.rotation = Quaternion.Euler( 20, 10, 30 );
			bool x = k == 0, y = k == 1, z = k == 2;
			if( bCallbacks ){
				// ParseBegin on Down records the start. ParseDrag computes c.position, which the
				// callback must write back itself.
				syvelinDraggableCallbacks c = new syvelinDraggableCallbacks{ local = bLocal, lockX = x, lockY = y, lockZ = z };
				oIcon.GetComponent<syvelinSelectable>().onSelectionCallBack = d => {
					if( d.eState == EState.Down )
						c.ParseBegin( d, oIcon.transform );
					if( d.eState == EState.Drag ){
						c.ParseDrag( d, oIcon.transform );
						oIcon.transform.position = c.position;
					}
				};
			}else{
				syvelinDraggable oDraggable = oIcon.AddComponent<syvelinDraggable>();
				( oDraggable.Local, oDraggable.LockX, oDraggable.LockY, oDraggable.LockZ ) = ( bLocal, x, y, z );
				oIcon.GetComponent<syvelinSelectable>().onSelectionCallBack = oDraggable.syvelinOnSelctionManager;
			}
			Vector3 s = Screen( oCamera, oIcon ), to = s + new Vector3( 80, 60, 0 );
			Press( s ); Move( to ); Release();
			// Both points take s's depth, so d is the pointer's move in the plane through the icon
			// parallel to the screen.
			Vector3 d = oCamera.ScreenToWorldPoint( to ) - oCamera.ScreenToWorldPoint( s );
			// A local lock turns the axis by the icon's rotation.
			Vector3 axis = k < 0 ? Vector3.zero : ( bLocal ? oIcon.transform.rotation : Quaternion.identity ) * new[]{ Vector3.right, Vector3.up, Vector3.forward }[k];
			// The icon starts at the origin and must end at d with the locked axis's component
			// removed.
			Near( d - axis * Vector3.Dot( axis, d ), oIcon.transform.position );
		}
	}

	[Fact]
	public void T7_ScrollableFollowsSpringsBackAndKeepsItsMomentum(){
		Camera oCamera = Scene();
		syvelinGuiList oList = syvelinBuilder.BuildGuiList( 4, 2 );
		syvelinScrollable oScroll = oList.gameObject.AddComponent<syvelinScrollable>();
		oList.GetComponent<syvelinSelectable>().onSelectionCallBack = oScroll.syvelinOnSelctionManager;
		oScroll.Range = new GameObject( "Range" ).AddComponent<BoxCollider>();
		oScroll.Range.size = new Vector3( 12, 1, 0 );   // the list's pivot within x -6..6, y -0.5..0.5
		Transform t = oList.transform;

		Vector3 s = Screen( oCamera, oList.gameObject );
		// The drag goes 8 units left, 2 past the left end of the range.
		Press( s ); Move( s + new Vector3( -8 * 76.8f, 0, 0 ) );
		// The list eases towards the pointer, so after one frame it is still short.
		Assert.InRange( t.position.x, -7.9f, -0.1f );
		Frames( 30 );
		// While held, the list may go past the range.
		Near( new Vector3( -8, 0, 0 ), t.position );
		Release();
		// After release it springs back towards -6 over several frames.
		Assert.InRange( t.position.x, -7.9f, -6.1f );
		Frames( 60 );
		Near( new Vector3( -6, 0, 0 ), t.position );

		t.rotation = Quaternion.Euler( 0, 0, 90 );   // the momentum follows the drag in the world, whatever the list's turn
		s = Screen( oCamera, oList.gameObject );
		Press( s );
		for( int i = 1; i <= 4; ++i )
			Move( s + new Vector3( 7.68f * i, 0, 0 ) );
		Release();
		float x0 = t.position.x, x1, step = float.MaxValue;
		for( int i = 0; i < 4; ++i, x0 = x1 ){
			Host.Frame();
			x1 = t.position.x;
			// Each frame moves right by less than 95% of the frame before: the momentum decays but
			// does not stop within four frames.
			Assert.InRange( x1 - x0, 1e-3f, step * 0.95f );
			step = x1 - x0;
		}
	}

	[Fact]
	public void T8_SliderFollowsThePressAndWindowLaysOutAndLogs(){
		Camera oCamera = Scene();
		syvelinSlider oSlider;
		syvelinBuilder.BuildSlider( out oSlider, new Vector3( -4, -2, 0 ), new Vector2( 4, 0.5f ), new Vector2( 0, 0.5f ), Color.green );
		float called = -1;
		oSlider.syvelinOnSliderCallBack = o => called = o.GetPosition();
		Press( oCamera.WorldToScreenPoint( new Vector3( -1, -2, 0 ) ) ); Release();
		// A press at x -1 on a slider starting at -4, 4 wide, gives (-1 + 4) / 4 = 0.75. The
		// callback sees the same value, and the bar is 0.75 * 4 = 3 wide.
		Assert.Equal( ( 0.75f, 0.75f, 3f ), ( oSlider.GetPosition(), called, oSlider.SliderMesh.transform.localScale.x ) );

		// AddChild lays the children out from the children driver: the first child at the window's position.
		syvelinWindow oWindow = syvelinBuilder.BuildWindow( 4, 2 );
		oWindow.transform.position = new Vector3( -6, 4, 0 );
		GameObject c1 = syvelinBuilder.BuildGuiButton( Color.white, 2, 1 ).gameObject, c2 = syvelinBuilder.BuildGuiButton( Color.white, 1, 1 ).gameObject;
		oWindow.AddChild( c1, Vector3.zero, new Vector3( 2, 1, 0 ) );
		oWindow.AddChild( c2, Vector3.zero, new Vector3( 1, 1, 0 ) );
		// c2 sits at the window's position shifted by c1's size, 2 right and 1 down.
		Assert.Equal( ( new Vector3( -6, 4, 0 ), new Vector3( -4, 3, 0 ) ), ( c1.transform.position, c2.transform.position ) );
		Assert.All( new[]{ c1, c2 }, c => Assert.Same( oWindow.ChildrenDriver.transform, c.transform.parent ) );

		// Released over nothing, the slider loses the click.
		string lost = Log( () => { Press( oCamera.WorldToScreenPoint( new Vector3( -1, -2, 0 ) ) ); Move( oCamera.WorldToScreenPoint( new Vector3( 4, 3, 0 ) ) ); Release(); } );
		Assert.EndsWith( " Lost the Clicked\n", lost );

		Vector3 s = Screen( oCamera, oWindow.gameObject );
		string log = Log( () => { Press( s ); Release(); Press( s ); Move( s + new Vector3( 60, 0, 0 ) ); } );
		// Each line starts with the window's name and type, so only the event part is compared.
		// The second press adds nothing until the 60-pixel move.
		Assert.Equal( new[]{ " Focus", " Clicked", " Move" }, log.Split( '\n', StringSplitOptions.RemoveEmptyEntries ).Select( l => l.Substring( "syvelinWindow (syvelinWindow)".Length ) ) );
	}

	[Fact]
	public void T9_CameraManipulationOrbitsZoomsPansAndResets(){
		Camera oCamera = Scene();
		Transform target = new GameObject( "Target" ).transform, t = oCamera.transform;
		syvelinCameraManupulation oManipulation = oCamera.gameObject.AddComponent<syvelinCameraManupulation>();
		oManipulation.Target = target;
		Func<float> distance = () => ( t.position - target.position ).magnitude;
		// Orbiting keeps the distance and the camera looking at the target.
		Action<Vector3> orbited = before => {
			Assert.True( ( t.position - before ).magnitude > 0.01f );
			Assert.Equal( 10, distance(), 3 );
			Near( ( target.position - t.position ).normalized, t.forward );
		};

		// The camera holds still through 4.9 seconds; 0.2 more sets it orbiting.
		Host.Frame(); Host.Frame( 4.9f );
		Assert.Equal( new Vector3( 0, 0, -10 ), t.position );
		Host.Frame( 0.2f );
		orbited( new Vector3( 0, 0, -10 ) );

		Vector3 p = t.position;
		// A 30x20 pixel drag orbits the camera at once.
		Press( new Vector3( 500, 400, 0 ) ); Move( new Vector3( 530, 420, 0 ) );
		orbited( p );
		Release();
		// After release the orbit goes on for at least two frames.
		for( int i = 0; i < 2; ++i ){
			p = t.position;
			Host.Frame();
			orbited( p );
		}
		Host.Scroll( 0.1f ); Host.Frame();
		// A zoom of 102.4 scales the distance by 1 - 102.4 * 0.002, from 10 to 7.952.
		Assert.Equal( 10 * ( 1 - 102.4f * 0.002f ), distance(), 3 );

		// Touches, the camera still askew: a pinch, three fingers pan the camera and the target alike.
		Host.TouchSupported = true;
		Action<float> pinch = d => {
			Host.Touch( TouchPhase.Began, new Vector2( 400, 400 ), new Vector2( 500, 400 ) ); Host.Frame();
			Host.Touch( TouchPhase.Moved, new Vector2( 380, 400 ), new Vector2( 520, 400 ) ); Host.Frame();
			// The spread grows from 100 to 140, a zoom of 40, so the distance is multiplied by
			// 0.92.
			Assert.Equal( d * ( 1 - 40 * 0.002f ), distance(), 3 );
			Host.Touch( TouchPhase.Ended ); Host.Frame();
		};
		pinch( distance() );
		p = t.position;
		// The fingers move (40,20) pixels. The pan is that move over -200, turned into the
		// camera's axes.
		Vector3 pan = t.rotation * new Vector3( -0.2f, -0.1f, 0 );
		Vector2[] fingers = { new Vector2( 100, 100 ), new Vector2( 200, 100 ), new Vector2( 300, 100 ) };
		Host.Touch( TouchPhase.Began, fingers ); Host.Frame();
		Host.Touch( TouchPhase.Moved, fingers.Select( f => f + new Vector2( 40, 20 ) ).ToArray() ); Host.Frame();
		// The target starts at the origin, so its new position is the pan itself.
		Near( pan, target.position );
		Near( p + pan, t.position );
		Host.Touch( TouchPhase.Ended ); Host.Frame();

		// A double tap resets at once, or over frames (restarting for as long as the tap count stays 2).
		Action doubleTap = () => {
			for( int i = 0; i < 2; ++i ){
				Host.Touch( TouchPhase.Began, new Vector2( 600, 600 ) ); Host.Frame();
				Host.Touch( TouchPhase.Ended, new Vector2( 600, 600 ) ); Host.Frame();
				// Each tap is a begin, an end, and a frame with no touches; two in a row give tap
				// count 2.
				Host.Touch( TouchPhase.Ended ); Host.Frame();
			}
		};
		oManipulation.SmoothReset = false;
		doubleTap();
		Near( new Vector3( 0, 0, -10 ), t.position );
		Near( Vector3.forward, t.forward );
		Near( Vector3.zero, target.position );
		oManipulation.SmoothReset = true;
		// Zooming in to 9.2 first gives the smooth reset some distance to cover.
		pinch( 10 );
		doubleTap();
		// Right after the taps the camera is only part way back from -9.2.
		Assert.InRange( t.position.z, -9.99f, -9.21f );
		Frames( 300 );
		Near( new Vector3( 0, 0, -10 ), t.position );
	}
}
