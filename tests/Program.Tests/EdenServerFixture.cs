using System.Diagnostics;
using EdenServer;

// Runs the Eden server stand-in (stubs/EdenServer) in-process on 127.0.0.1, on a free port, with its own
// temp folder, parameters file and (optional) configuration database. One per test; Dispose stops it.
public sealed class EdenServerFixture : IDisposable
{
	public const string User = "tester", Password = "secret";
	public static readonly uint[] Sids = { 1001, 1002, 1003 };
	const string ParametersJson = @"[
  { ""sid"": 1001, ""category"": ""Hall"", ""name"": ""Light"", ""type"": ""ParameterSwitch"", ""value"": 0 },
  { ""sid"": 1002, ""category"": ""Hall"", ""name"": ""Dimmer"", ""type"": ""ParameterSlider"", ""value"": 0.5 },
  { ""sid"": 1003, ""category"": ""Hall"", ""name"": ""Status"", ""type"": ""ParameterInfo"", ""value"": ""idle"" }
]";

	public readonly string Dir, DbFile;
	public readonly Options Options;
	public Server Server { get; private set; }
	public int Port => Options.Port;

	public EdenServerFixture( int maxClients = 16, byte[] db = null ){
		Dir = Path.Combine( Path.GetTempPath(), "EdenServerTest-" + Guid.NewGuid().ToString( "N" ) );
		Directory.CreateDirectory( Dir );
		File.WriteAllText( Path.Combine( Dir, "parameters.json" ), ParametersJson );
		DbFile = Path.Combine( Dir, "eden.db" );
		if( db != null )
			File.WriteAllBytes( DbFile, db );
		Options = new Options {
			Port = 0, User = User, Password = Password, MaxClients = maxClients,
			ParametersFile = Path.Combine( Dir, "parameters.json" ), DbFile = DbFile, Folder = Path.Combine( Dir, "files" )
		};
		Server = new Server( Options );
		// Port 0 lets the OS pick a free port. Start returns it, and it is kept in Options so
		// Restart binds the same one.
		Options.Port = Server.Start();
	}

	// A new server on the same port (after Server.Stop()).
	public void Restart(){
		Server = new Server( Options );
		Server.Start();
	}

	public void Dispose(){
		Server.Stop();
		// Deleting can fail while a file is still open; the leftover folder is ignored.
		try { Directory.Delete( Dir, true ); } catch( IOException ) { }
	}

	// A port that nothing listens on.
	public static int ClosedPort(){
		var l = new System.Net.Sockets.TcpListener( System.Net.IPAddress.Loopback, 0 );
		// Between Stop and the test's connect, the freed port could be taken by another process.
		l.Start();
		int port = ( (System.Net.IPEndPoint)l.LocalEndpoint ).Port;
		l.Stop();
		return port;
	}

	public static bool WaitFor( Func<bool> condition, int timeoutMs = 10000 ){
		var watch = Stopwatch.StartNew();
		while( !condition() ){
			// Returns false on timeout without checking the condition a last time.
			if( watch.ElapsedMilliseconds > timeoutMs )
				return false;
			Thread.Sleep( 20 );
		}
		return true;
	}
}
