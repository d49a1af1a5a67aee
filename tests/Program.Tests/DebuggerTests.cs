/*
 * Drives the ApplicationDebugger component through the Host helper and checks what its GUI shows,
 * what it saves and what it logs, mostly against an EdenServerFixture server. Each test gets a
 * fresh instance. Its constructor resets Host and moves the working directory into a new temp
 * folder, where settings.json and the EVELOG_*.log file are read and written. Dispose then undoes
 * all of this in order: it quits and resets Host, disposes each server and client added to
 * _disposables, restores the directory and deletes the folder.
 */
using System.Text.Json;
using eve;
using UnityEngine;
using Xunit;
using static EdenServerFixture;

// ApplicationDebugger as the stand-in host runs it, and syvelinEdenUnityClient,
// against the Eden server stand-in on 127.0.0.1.
public class DebuggerTests : IDisposable
{
	/// <summary>
	/// One folder per test instance. The working directory is shared by the whole process, which is
	/// why the assembly turns off parallel test runs.
	/// </summary>
	readonly string _dir = Path.Combine( Path.GetTempPath(), "DebuggerTest-" + Guid.NewGuid().ToString( "N" ) );
	readonly string _cwd = Directory.GetCurrentDirectory();
	readonly List<IDisposable> _disposables = new List<IDisposable>();

	public DebuggerTests(){
		Host.Reset();
		Directory.CreateDirectory( _dir );
		Directory.SetCurrentDirectory( _dir ); // Application.persistentDataPath and dataPath
	}

	public void Dispose(){
		// Quit comes before the folder is deleted, because quitting writes settings.json (see the
		// first test). The working directory is restored before the delete so that the process is
		// no longer inside the folder it removes.
		Host.Quit();
		Host.Reset();
		_disposables.ForEach( d => d.Dispose() );
		Directory.SetCurrentDirectory( _cwd );
		Directory.Delete( _dir, true );
	}

	EdenServerFixture startServer(){
		EdenServerFixture server = new EdenServerFixture();
		_disposables.Add( server );
		return server;
	}

	/// <summary>
	/// The port is written as a JSON string, as in the hand-written settings below. An empty filter
	/// lets every line through.
	/// </summary>
	static string settings( int port, string filter = "" ) =>
		"{\"host\":\"127.0.0.1\",\"port\":\"" + port + "\",\"user\":\"" + User + "\",\"password\":\"" + Password + "\",\"filter\":\"" + filter + "\"}";

	static void openDebugger( string settingsText ){
		File.WriteAllText( "settings.json", settingsText );
		new GameObject( "ApplicationDebugger" ).AddComponent<ApplicationDebugger>();
		Host.Frame();
	}

	/// <summary>
	/// Returns the text after the prefix on the first GUI line that starts with it. If no line
	/// matches, First throws and the test fails.
	/// </summary>
	static string gui( string prefix ) => Host.GuiLines.First( l => l.StartsWith( prefix ) ).Substring( prefix.Length );
	static string log => gui( "TextArea: " );

	/// <summary>
	/// Each poll calls Host.Frame and then tests the condition. WaitFor repeats this every 20 ms
	/// for up to 10 s, and on failure the message carries the whole log text.
	/// </summary>
	static void framesUntil( Func<bool> condition ) =>
		Assert.True( WaitFor( () => { Host.Frame(); return condition(); } ), "until " + log );

	// The debugger started against the server, its parameters registered.
	EdenServerFixture startDebugger( string filter = "" ){
		EdenServerFixture server = startServer();
		openDebugger( settings( server.Port, filter ) );
		Host.Click( "Start" );
		// Hall.Light is the fixture's parameter 1001, so this line means the debugger has received
		// the fixture's parameters.
		framesUntil( () => log.Contains( "[Register Parameter][Hall.Light]" ) );
		return server;
	}

	syvelinEdenTcpClientEve otherClient( EdenServerFixture server ){
		syvelinEdenTcpClientEve oClient = new syvelinEdenTcpClientEve();
		// The Stopper is registered before Start, so Dispose stops the client even if the wait
		// below fails.
		_disposables.Add( new Stopper( oClient ) );
		oClient.Start( "127.0.0.1", (ushort)server.Port, User, Password );
		Assert.True( WaitFor( oClient.IsReady ) );
		return oClient;
	}

	sealed class Stopper( syvelinEdenTcpClientEve oClient ) : IDisposable
	{
		public void Dispose() => oClient.Stop();
	}

	[Fact]
	public void SettingsLoadWithDefaultsAndSaveOnQuit(){
		openDebugger( "{\"host\":\"127.0.0.1\",\"port\":\"18123\",\"user\":\"u\",\"password\":\"pw\",\"filter\":\"f\"}" );
		Assert.Equal( new[] { "127.0.0.1", "18123", "u", "**", "f" },
			new[] { gui( "TextField[0]: " ), gui( "TextField[1]: " ), gui( "TextField[2]: " ), gui( "PasswordField[3]: " ), gui( "TextField[4]: " ) } );

		Host.Reset();
		openDebugger( "{\"host\":\"127.0.0.1\",\"port\":\"x\"}" );
		// Port "x" does not parse and falls back to 18000, while user, password and filter are
		// missing and take their defaults. The password field shows one asterisk per character:
		// "pw" gives "**" and the 8-character default gives "********".
		Assert.Equal( new[] { "18000", "admin", "********", "" },
			new[] { gui( "TextField[1]: " ), gui( "TextField[2]: " ), gui( "PasswordField[3]: " ), gui( "TextField[4]: " ) } );

		// Field index 2 is the user field, as the TextField[2] line above shows.
		Host.Type( 2, "bob" );
		Host.Frame();
		Host.Quit();
		JsonElement saved = JsonDocument.Parse( File.ReadAllText( "settings.json" ) ).RootElement;
		// The file written on quit holds the edited user "bob" and the default password in plain
		// text.
		Assert.Equal( new[] { "127.0.0.1", "18000", "bob", "password", "" },
			new[] { "host", "port", "user", "password", "filter" }.Select( k => saved.GetProperty( k ).GetString() ) );
	}

	[Fact]
	public void StartLogsTheEventsStopDisconnectsClearBroadcasts(){
		startDebugger();
		Assert.Contains( "[OnReady]", log );
		Assert.Contains( "[Connecting][[COMMAND][Try to connecting]]", log );
		Assert.Contains( "[OnAuthenticationResponse]", log );
		Assert.Contains( "[OK][[MONITOR][Authentication success]]", log );

		Host.Click( "Clear" );
		// Clear empties the log, so the earlier [OnReady] line must be gone once the Clear line
		// appears.
		framesUntil( () => log.Contains( "] Clear" ) );
		Assert.DoesNotContain( "[OnReady]", log );

		// The syvelinEdenUnityClient is found by searching every object Host knows, and its
		// driver's IsReady shows the effect of Stop.
		syvelinEdenDriver driver = Host.Objects.Select( o => o.GetComponent<syvelinEdenUnityClient>() ).First( c => c != null ).driver;
		Assert.True( driver.IsReady() );
		Host.Click( "Stop" );
		Host.Frame();
		Assert.False( driver.IsReady() );
	}

	[Fact]
	public void ParametersRegisterAndValuesShowByName(){
		EdenServerFixture server = startDebugger();
		framesUntil( () => log.Contains( "[RS][Register Parameter][Hall.Dimmer]" ) );
		Assert.Contains( "[RS][Register Parameter][Hall.Light]", log );

		// 1002 is Hall.Dimmer in the fixture, so the debugger must show the value under the
		// parameter's name, not its id.
		otherClient( server ).SendParameterValue( 1002, 0.75f );
		framesUntil( () => log.Contains( "[Hall.Dimmer][0.75]" ) );
		// The expected shape is [WR], then one bracketed field of any text, then the name and the
		// value.
		Assert.Matches( @"\[WR\]\[[^\]]+\]\[Hall\.Dimmer\]\[0\.75\]", log );
	}

	[Fact]
	public void EdenMessagesShowTheirTextOrAnError(){
		EdenServerFixture server = startDebugger();
		syvelinEdenTcpClientEve oClient = otherClient( server );
		oClient.SendBroadcastMessage( "hello", syvelinEPriorityLevel.syvelinPriorityLevel_2 );
		framesUntil( () => log.Contains( "] hello" ) );

		syvelinEdenFrame oFrame = new syvelinEdenFrame();
		// A frame with the CmdEdenMessage id whose text is not XML. The debugger must log it as an
		// error that quotes the text.
		oFrame.SetAsString( "not <xml" );
		oFrame.SetFrameScope( 1 );
		oFrame.SetParameterID( (uint)syvelinEEveCommand.CmdEdenMessage );
		oClient.SendParameterValue( oFrame );
		framesUntil( () => log.Contains( "[Error][not <xml]" ) );

		// Past 32000 characters the oldest lines go.
		foreach( char c in "abc" )
			oClient.SendBroadcastMessage( new string( c, 12000 ), syvelinEPriorityLevel.syvelinPriorityLevel_2 );
		// The a, b and c lines come to 36000 characters, over the 32000 limit, so lines must go
		// from the oldest end. The check is that b survives and that the "not <xml" error, older
		// than all three, does not.
		framesUntil( () => log.Contains( new string( 'c', 12000 ) ) );
		Assert.Contains( new string( 'b', 12000 ), log );
		Assert.DoesNotContain( "not <xml", log );
	}

	[Fact]
	public void FilterKeepsOutOtherLinesAndEveryLineGoesToTheLogFile(){
		// The filter is matched without regard to case: "hall.LIGHT" keeps every line containing
		// hall.light and drops [OnReady] and the Dimmer lines.
		startDebugger( "hall.LIGHT" );
		Assert.DoesNotContain( "[OnReady]", log );
		Assert.DoesNotContain( "Hall.Dimmer", log );
		string[] lines = log.Split( '\n', StringSplitOptions.RemoveEmptyEntries );
		Assert.All( lines, l => Assert.Contains( "hall.light", l.ToLower() ) );
		// There must be exactly one EVELOG_*.log file in the working directory, and its lines must
		// equal the filtered lines shown on screen.
		Assert.Equal( lines, File.ReadAllLines( Directory.GetFiles( ".", "EVELOG_*.log" ).Single() ) );
	}

	[Fact]
	public void UnityClientHandsEventsToCallbacksWithinThePerUpdateCap(){
		EdenServerFixture server = startServer();
		syvelinEdenUnityClient oClient = syvelinBuilder.BuildEdenClient();
		oClient.Host = "127.0.0.1";
		oClient.Port = (ushort)server.Port;
		oClient.User = User;
		oClient.Password = Password;
		// At most 2 queued events are handed to callbacks per Host.Frame.
		oClient.MaxMessagePerUpdate = 2;
		List<string> events = new List<string>();
		oClient.edenOnReadyCallBack = e => events.Add( "Ready" );
		oClient.edenOnConnectionCallBack = e => events.Add( e.eState.ToString() );
		oClient.edenOnAuthenticationCallBack = e => events.Add( e.eState.ToString() );
		oClient.EdenStart();
		Assert.True( WaitFor( oClient.driver.IsReady ) );
		// Gives every connection event time to queue before the first frame, so the per-frame cap
		// is the only limit.
		Thread.Sleep( 200 );

		for( int frame = 1; frame <= 3; ++frame ){
			Host.Frame();
			// Traced for the 5 queued events: frame 1 gives 2 events, frame 2 gives 4, and frame 3
			// gives min(6, 5) = 5.
			Assert.Equal( Math.Min( 2 * frame, 5 ), events.Count );
		}
		// The arrival order between the two connections can vary, so the events are compared
		// sorted. Only Ready is required to come last.
		Assert.Equal( new[] { "Connecting", "Connecting", "OK", "OK", "Ready" }, events.OrderBy( e => e ) );
		Assert.Equal( "Ready", events.Last() );
	}
}
