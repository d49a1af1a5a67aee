/*
 * Runs the SDK's Eden clients against a fresh EdenServerFixture per test and checks connection
 * states, reconnection, parameter frames and configuration download and upload. Probe wraps a
 * plain syvelinEdenTcpClient, and Eve subclasses syvelinEdenTcpClientEve. Both put what their
 * callbacks receive into concurrent queues, which the test thread reads while polling with
 * WaitFor. Eve's constructor returns only after OnReady, so each Eve test starts from a ready
 * client. Both stop the client in Dispose with a 15-second deadline, so a Stop that never returns
 * fails the test instead of hanging it.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using eve;
using Xunit;
using State = eve.syvelinEdenTcpClient.EConnectionState;
using static EdenServerFixture;

// The SDK's own clients against the Eden server stand-in on 127.0.0.1.
public class EdenClientTests
{
	// One syvelinEdenTcpClient (monitor) recording its callbacks in order.
	sealed class Probe : IDisposable
	{
		public readonly syvelinEdenTcpClient Client = new syvelinEdenTcpClient();
		public readonly ConcurrentQueue<string> Events = new ConcurrentQueue<string>();
		/// <summary>
		/// The callbacks are set before Start so that the first Connecting event is recorded too.
		/// </summary>
		public Probe( int port, string password = Password ){
			Client.onConnectionCallBack = ( c, s, m ) => Events.Enqueue( s.ToString() );
			Client.onAuthenticationResponseCallBack = ( c, s, m ) => Events.Enqueue( s.ToString() );
			Client.onReadyCallBack = c => Events.Enqueue( "Ready" );
			Client.Start( "127.0.0.1", (ushort)port, true, User, password );
		}
		/// <summary>
		/// Compares string forms, so both State values and the literal "Ready" can be counted.
		/// </summary>
		public int Count( object what ) => Events.Count( e => e == what.ToString() );
		public bool Wait( object what, int n = 1 ) => WaitFor( () => Count( what ) >= n );
		/// <summary>
		/// Stop runs on a task so its deadline can be checked. If the deadline passes, the task is
		/// left running but the test fails.
		/// </summary>
		public void Dispose() => Assert.True( Task.Run( () => Client.Stop() ).Wait( 15000 ), "Stop() returns" );
	}

	// One syvelinEdenTcpClientEve capturing what reaches its virtuals.
	sealed class Eve : syvelinEdenTcpClientEve, IDisposable
	{
		/// <summary>
		/// Volatile because OnReady sets it while the constructor's WaitFor loop reads it.
		/// </summary>
		volatile bool ready;
		public readonly ConcurrentQueue<syvelinEdenFrame> Frames = new ConcurrentQueue<syvelinEdenFrame>();
		public readonly ConcurrentQueue<IDownloadConfiguration> Downloads = new ConcurrentQueue<IDownloadConfiguration>();
		public Eve( EdenServerFixture server ){
			Start( "127.0.0.1", (ushort)server.Port, User, Password );
			// If the constructor throws, the using statement never gets the object and Dispose
			// never runs, so the client is stopped here before failing.
			if( !WaitFor( () => ready ) ){
				Stop();
				Assert.Fail( "OnReady" );
			}
		}
		/// <summary>
		/// Set only after the constructor has seen the first OnReady, so it fires on later OnReady
		/// calls, such as after a reconnect.
		/// </summary>
		public Action onReady;
		protected override void OnReady(){ ready = true; onReady?.Invoke(); }
		protected override void OnConnection( State state, string msg ){}
		protected override void OnAuthenticationResponse( State state, string msg ){}
		protected override void OnMonitorFrame( ref syvelinEdenFrame oFrame ) => Frames.Enqueue( oFrame );
		/// <summary>
		/// Each report is stored as a Clone(), so the queue keeps one snapshot per call. The upload
		/// test reads its per-block percentages from these snapshots.
		/// </summary>
		protected override void OnDownloadConfiguration( IDownloadConfiguration d ) => Downloads.Enqueue( d.Clone() );
		public readonly ConcurrentQueue<IUploadConfiguration> Uploads = new ConcurrentQueue<IUploadConfiguration>();
		protected override void OnUploadConfiguration( IUploadConfiguration u ) => Uploads.Enqueue( u.Clone() );
		public IUploadConfiguration UploadEnd(){
			Assert.True( WaitFor( () => Uploads.Any( u => u.IsEnd() ) ), "upload ends" );
			return Uploads.First( u => u.IsEnd() );
		}
		public syvelinEdenFrame Frame( uint id, Func<syvelinEdenFrame, bool> match = null ){
			syvelinEdenFrame found = null;
			// Waits until a frame with this id, and passing match if one is given, is in the
			// queue. On timeout found stays null and the assert names the id.
			WaitFor( () => ( found = Frames.FirstOrDefault( f => f.GetParameterID() == id && ( match == null || match( f ) ) ) ) != null );
			Assert.True( found != null, "frame " + id );
			return found;
		}
		public IDownloadConfiguration DownloadEnd(){
			Assert.True( WaitFor( () => Downloads.Any( d => d.IsEnd() ) ), "download ends" );
			return Downloads.First( d => d.IsEnd() );
		}
		public void Dispose() => Assert.True( Task.Run( () => Stop() ).Wait( 15000 ), "Stop() returns" );
	}

	/// <summary>
	/// Lower-case hex, the form compared against the MD5 strings the clients report.
	/// </summary>
	static string Md5( byte[] data ) => Convert.ToHexString( MD5.HashData( data ) ).ToLowerInvariant();

	[Fact]
	public void AuthenticationOkGivesConnectingOkReadyAndUniqueIds(){
		using var server = new EdenServerFixture();
		using var a = new Probe( server.Port );
		using var b = new Probe( server.Port );
		Assert.True( a.Wait( "Ready" ) && b.Wait( "Ready" ) );
		Assert.Equal( new[] { "Connecting", "OK", "Ready" }, a.Events.ToArray() );
		Assert.True( a.Client.IsReady() );
		// Ids are non-zero and differ between the two connections.
		Assert.NotEqual( 0u, a.Client.GetUniqueID() );
		Assert.NotEqual( a.Client.GetUniqueID(), b.Client.GetUniqueID() );
		// .NET's TcpClient() is dual-mode, so these may read "::ffff:127.0.0.1"
		Assert.Equal( System.Net.IPAddress.Loopback, System.Net.IPAddress.Parse( a.Client.GetLocalAddress() ).MapToIPv4() );
		Assert.Equal( System.Net.IPAddress.Loopback, System.Net.IPAddress.Parse( a.Client.GetRemoteAddress() ).MapToIPv4() );
	}

	[Fact]
	public void WrongPasswordGivesAuthenticationFailed(){
		using var server = new EdenServerFixture();
		using var a = new Probe( server.Port, "wrong" );
		Assert.True( a.Wait( State.AuthenticationFailed ) );
		Assert.Equal( 0, a.Count( "Ready" ) );
	}

	[Fact]
	public void PastMaxClientsGivesMaxClientsReached(){
		using var server = new EdenServerFixture( maxClients: 1 );
		using var a = new Probe( server.Port );
		Assert.True( a.Wait( "Ready" ) );
		using var b = new Probe( server.Port );
		// With maxClients 1, the second client is refused while the first stays connected.
		Assert.True( b.Wait( State.MaxClientsReached ) );
		Assert.Equal( 0, b.Count( "Ready" ) );
	}

	[Fact]
	public void ClosedPortGivesCanNotReachTheHost(){
		// A listener takes a free port and releases it at once, so connecting there finds nothing
		// listening.
		using var a = new Probe( ClosedPort() );
		Assert.True( a.Wait( State.CanNotReachTheHost ) );
	}

	[Fact]
	public void ReconnectsAfterTheServerCloses(){
		using var server = new EdenServerFixture();
		using var a = new Probe( server.Port );
		Assert.True( a.Wait( "Ready" ) );
		server.Server.Stop();
		Assert.True( a.Wait( State.CloseFromHost ), "CloseFromHost" );
		// Restart uses Options.Port, which holds the port chosen at the first start, so the client
		// reconnects to the same address.
		server.Restart();
		Assert.True( a.Wait( "Ready", 2 ), "ready again" );
		Assert.True( WaitFor( () => a.Client.IsReady() ) );
	}

	// Stop while the reconnect thread is about to connect: no attempt follows Stop
	[Fact]
	public void StopWhileReconnectingEndsTheReconnection(){
		syvelinEdenTcpClient oClient = new syvelinEdenTcpClient();
		int connecting = 0;
		// Only the first Connecting callback sleeps 500 ms, which holds the reconnect thread just
		// before its connection attempt while Stop is called.
		oClient.onConnectionCallBack = ( c, s, m ) => { if( s == State.Connecting && Interlocked.Increment( ref connecting ) == 1 ) Thread.Sleep( 500 ); };
		oClient.Start( "127.0.0.1", (ushort)ClosedPort(), true, User, Password );
		try{
			Assert.True( WaitFor( () => connecting == 1 ) );
			Assert.True( Task.Run( () => oClient.Stop() ).Wait( 15000 ), "Stop() returns" );
			// Enough time for further attempts to start. The count staying at 1 shows that no
			// Connecting followed Stop.
			Thread.Sleep( 1500 );
			Assert.Equal( 1, connecting );
		}finally{
			// Stops the client again if an assert failed, so that no reconnect thread outlives the
			// test.
			oClient.Stop();
		}
	}

	// As the debugger does, a query on each OnReady; after a restart its reply comes again
	[Fact]
	public void CommandConnectionReconnectsAfterTheServerRestarts(){
		using var server = new EdenServerFixture();
		using var eve = new Eve( server );
		// Set after the first OnReady, so the query goes out only once the client is ready again
		// after the restart.
		eve.onReady = eve.QueryParametersUID;
		server.Server.Stop();
		server.Restart();
		// 1010001 is the reply to QueryParametersUID, as the next test shows. Getting it proves
		// the query was sent and answered after the restart.
		eve.Frame( 1010001 );
	}

	[Fact]
	public void RelationIsSetOnReadySoRepliesReachTheMonitor(){
		using var server = new EdenServerFixture();
		using var eve = new Eve( server );
		eve.QueryParametersUID();
		var uids = eve.Frame( 1010001 );
		// The reply carries scope 2 and lists the fixture's three sids as a uint array.
		Assert.Equal( 2, uids.GetFrameScope() );
		Assert.Equal( Sids, uids.GetDataAsUInt32Array() );
		eve.QueryParameterValue( 1002 );
		// Values come from the fixture's parameters.json: 0.5 for 1002 and "idle" for 1003.
		Assert.Equal( 0.5f, eve.Frame( 1002 ).GetAsFloat() );
		eve.QueryParameterValue( 1003 );
		Assert.Equal( "idle", eve.Frame( 1003 ).GetAsString() );
	}

	[Fact]
	public void SendParameterValueReachesEveryMonitor(){
		using var server = new EdenServerFixture();
		using var a = new Eve( server );
		using var b = new Eve( server );
		// The sender gets the new value back too, not only the other monitor.
		a.SendParameterValue( 1001, (byte)1 );
		Assert.Equal( 1, a.Frame( 1001 ).GetAsUChar() );
		Assert.Equal( 1, b.Frame( 1001 ).GetAsUChar() );
		b.QueryParameterValue( 1001 );
		// b already holds the broadcast frame for 1001. Filtering on scope 2 picks the query
		// reply, with the same value 1.
		Assert.Equal( 1, b.Frame( 1001, f => f.GetFrameScope() == 2 ).GetAsUChar() );
	}

	[Fact]
	public void BroadcastMessageReachesEveryMonitor(){
		using var server = new EdenServerFixture();
		using var a = new Eve( server );
		using var b = new Eve( server );
		a.SendBroadcastMessage( "hello", syvelinEPriorityLevel.syvelinPriorityLevel_3 );
		// 1010022 is the CmdEdenMessage id (see FrameTests). The text goes out wrapped in a
		// message element with the level number and CDATA.
		const string text = "<message level=\"3\"><![CDATA[hello]]></message>";
		Assert.Equal( text, a.Frame( 1010022 ).GetAsString() );
		Assert.Equal( text, b.Frame( 1010022 ).GetAsString() );
	}

	[Fact]
	public void DownloadConfigurationWritesTheServersDb(){
		var db = new byte[150000];
		// A fixed seed gives the same 150000 bytes on every run.
		new Random( 4 ).NextBytes( db );
		using var server = new EdenServerFixture( db: db );
		using var eve = new Eve( server );
		string file = Path.Combine( server.Dir, "client.db" );
		eve.QueryDownloadConfiguration( file, "" );
		var end = eve.DownloadEnd();
		Assert.Equal( 0, end.GetError() );
		Assert.Equal( 1f, end.GetPercentage() );
		Assert.Equal( (ulong)db.Length, end.GetReceivedBytes() );
		// The reported client MD5 must equal the hash of the bytes the server holds, and the
		// written file must match byte for byte.
		Assert.Equal( Md5( db ), end.GetClientMd5File() );
		Assert.Equal( db, File.ReadAllBytes( file ) );
	}

	[Fact]
	public void DownloadConfigurationWithTheServersMd5IsSynced(){
		var db = new byte[5000];
		new Random( 5 ).NextBytes( db );
		using var server = new EdenServerFixture( db: db );
		using var eve = new Eve( server );
		string file = Path.Combine( server.Dir, "client.db" );
		// Passing the server's own MD5 makes the exchange end as synced without any transfer.
		eve.QueryDownloadConfiguration( file, Md5( db ) );
		var end = eve.DownloadEnd();
		Assert.Equal( 0, end.GetError() );
		Assert.Contains( "synced", end.GetInfo() );
		Assert.Equal( 0ul, end.GetReceivedBytes() );
		Assert.False( File.Exists( file ) );
		// No 1010006 frame of type BinaryData reaches the monitor, so no data block was sent.
		Assert.DoesNotContain( eve.Frames, f => f.GetParameterID() == 1010006 && f.GetTypeValue() == (byte)syvelinEValue.BinaryData );
	}

	[Fact]
	public void UploadConfigurationSendsTheFileInBlocksAndChangesTheDb(){
		var data = new byte[2500];
		new Random( 6 ).NextBytes( data );
		using var server = new EdenServerFixture( db: new byte[10] );
		using var eve = new Eve( server );
		string file = Path.Combine( server.Dir, "upload.db" );
		File.WriteAllBytes( file, data );
		eve.QueryUploadConfiguration( file + ".missing", 1000 );   // fails at once, and leaves no upload in process
		eve.QueryUploadConfiguration( file, 1000 );
		var end = eve.UploadEnd();
		Assert.Equal( 0, end.GetError() );
		Assert.Equal( 1f, end.GetPercentage() );
		Assert.Equal( 2500ul, end.GetClientBytes() );
		Assert.Equal( 2500ul, end.GetSentBytes() );
		Assert.Equal( Md5( data ), end.GetServerMd5File() );
		// A 2500-byte file in 1000-byte blocks is sent as 1000, 2000 and 2500 bytes, which gives
		// 0.4, 0.8 and 1 as the distinct non-zero percentages.
		Assert.Equal( new[] { 0.4f, 0.8f, 1f }, eve.Uploads.Select( u => u.GetPercentage() ).Where( f => f > 0 ).Distinct() );
		Assert.Equal( data, File.ReadAllBytes( server.DbFile ) );
	}

	[Fact]
	public void UploadConfigurationLargerThanTheServerMaxFails(){
		using var server = new EdenServerFixture( db: new byte[10] );
		// Set before the client connects. The 101-byte file is one byte over this limit.
		server.Options.MaxDbBytes = 100;
		using var eve = new Eve( server );
		string file = Path.Combine( server.Dir, "upload.db" );
		File.WriteAllBytes( file, new byte[101] );
		eve.QueryUploadConfiguration( file, 1000 );
		var end = eve.UploadEnd();
		// The upload fails before any block is sent, and the server keeps its 10-byte database.
		Assert.NotEqual( 0, end.GetError() );
		Assert.Equal( 0ul, end.GetSentBytes() );
		Assert.Equal( new byte[10], File.ReadAllBytes( server.DbFile ) );
	}
}
