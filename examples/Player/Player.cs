// The start: builds a scene in code, as a Unity scene would hold it, then drives the
// UnityEngine stand-in's host loop with the commands read from standard input.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

static class Player
{
	/// <summary>
	/// The first argument picks the scene and defaults to the debugger; any other name prints the
	/// usage and returns 2 before any frame runs.
	/// </summary>
	static int Main( string[] args ){
		string scene = args.Length > 0 ? args[0] : "debugger";
		if( scene == "debugger" ){
			new GameObject( "ApplicationDebugger" ).AddComponent<ApplicationDebugger>();
		}else if( scene == "toolkit" ){
			buildToolkit();
		}else{
			Console.Error.WriteLine( "usage: Player debugger|toolkit < commands" );
			return 2;
		}

		string line;
		// Text after the first '#' is dropped and the rest is trimmed; the loop ends at end of
		// input or when run returns false for quit, and Host.Quit is called in both cases.
		while( ( line = Console.ReadLine() ) != null && run( line.Split( '#' )[0].Trim() ) ){
		}
		Host.Quit();
		return 0;
	}

	static bool run( string line ){
		string[] words = line.Split( ' ', StringSplitOptions.RemoveEmptyEntries );
		if( words.Length == 0 )
			return true;
		// rest keeps everything after the command word, spacing included, for labels and typed
		// text; words that are not numbers become 0, so 'touch moved 5 6' gives numbers [0, 5, 6].
		string rest = line.Substring( words[0].Length ).Trim();
		float[] numbers = words.Skip( 1 ).Select( w => float.TryParse( w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f ) ? f : 0 ).ToArray();
		switch( words[0] ){
			case "frame":
				// With no argument one frame runs; 'frame 3' runs three and 'frame 0' runs none.
				for( int i = 0; i < ( numbers.Length > 0 ? numbers[0] : 1 ); ++i )
					Host.Frame();
				break;
			case "wait":
				Stopwatch watch = Stopwatch.StartNew();
				// Runs frames for the given real milliseconds with about 16 ms of sleep between
				// them, so 'wait 100' gives roughly seven frames.
				while( watch.ElapsedMilliseconds < numbers[0] ){
					Host.Frame();
					Thread.Sleep( 16 );
				}
				break;
			case "mouse": Host.Mouse( numbers[0], numbers[1] ); break;
			case "press": Host.Press(); break;
			case "release": Host.Release(); break;
			case "scroll": Host.Scroll( numbers[0] ); break;
			case "touch":
				// numbers[0] belongs to the phase word, so coordinates pair up from index 1:
				// 'touch moved 10 20 30 40' gives two positions and an odd last number is dropped;
				// 'touch none' gives no positions and the Ended phase.
				Vector2[] positions = new Vector2[ ( numbers.Length - 1 ) / 2 ];
				for( int i = 0; i < positions.Length; ++i )
					positions[i] = new Vector2( numbers[1 + i * 2], numbers[2 + i * 2] );
				Host.Touch( rest == "none" ? TouchPhase.Ended : Enum.Parse<TouchPhase>( words[1], true ), positions );
				break;
			case "click": Host.Click( rest ); break;
			// The first argument is the field index and the text is everything after it, so 'type
			// 1 hello world' sends 'hello world' to field 1.
			case "type": Host.Type( (int)numbers[0], rest.Substring( words[1].Length ).Trim() ); break;
			case "toggle": Host.Toggle( rest ); break;
			case "screen":
				foreach( string guiLine in Host.GuiLines )
					Console.WriteLine( guiLine );
				foreach( GameObject oObject in Host.Objects )
					Console.WriteLine( oObject.name + " " + oObject.transform.position + " " + oObject.transform.localScale );
				break;
			case "quit": return false;
			default: Console.Error.WriteLine( "unknown command: " + line ); break;
		}
		return true;
	}

	// The HID manager (first, so that input is read before selection), an orthographic camera with the selection manager, a window with a button,
	// a slider and a draggable icon.
	static void buildToolkit(){
		new GameObject( "syvelinHIDManager" ).AddComponent<syvelinHIDManager>();
		Camera oCamera = syvelinFactory.CreateCamera();
		oCamera.name = "Camera";
		oCamera.orthographic = true;
		oCamera.transform.position = new Vector3( 0, 0, -10 );
		oCamera.gameObject.AddComponent<syvelinSelectionManager>();

		syvelinWindow oWindow = syvelinBuilder.BuildWindow( 4, 2 );
		syvelinGuiButton oButton = syvelinBuilder.BuildGuiButton( Color.white, 2, 1 );
		oWindow.AddChild( oButton.gameObject, Vector3.zero, new Vector3( 2, 1, 0 ) );
		oWindow.transform.position = new Vector3( -6, 4, 0 );

		syvelinSlider oSlider;
		syvelinBuilder.BuildSlider( out oSlider, new Vector3( -6, -2, 0 ), new Vector2( 4, 0.5f ), new Vector2( 0, 0.5f ), Color.green );

		GameObject oIcon = syvelinBuilder.BuildGeneralIcon( Color.red, Vector3.one, null );
		oIcon.name = "DraggableIcon";
		oIcon.transform.position = new Vector3( 3, 0, 0 );
		syvelinDraggable oDraggable = oIcon.AddComponent<syvelinDraggable>();
		// The icon must already carry a syvelinSelectable; once its callback points at the
		// draggable's handler, selection events reach the draggable.
		oIcon.GetComponent<syvelinSelectable>().onSelectionCallBack = oDraggable.syvelinOnSelctionManager;
	}
}
