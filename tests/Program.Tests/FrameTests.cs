/*
 * Checks syvelinEdenFrame's wire form. Each typed setter, passed through RoundTrip, must give back
 * both its value and the same buffer bytes. Header parsing must reject a bad checksum, a wrong
 * length and an impossible data size. DumpFrameToString must cut its output at the length it is
 * given, and SetValueWithCast must follow the type the frame already has.
 */
using System.Runtime.Serialization.Formatters.Binary;
using eve;
using Xunit;

public class FrameTests
{
	// As read_frame does: the 9 header bytes, then the data bytes into the frame's own buffer.
	static syvelinEdenFrame RoundTrip( syvelinEdenFrame oFrame ){
		byte[] bytes = oFrame.GetBufferPtr();
		syvelinEdenFrame oIn = new syvelinEdenFrame();
		// 0 means the header parsed. The header test below shows 1 for a wrong length and 2 for a
		// bad checksum.
		Assert.Equal( 0, oIn.SetFromHeader( bytes.Take( 9 ).ToArray() ) );
		// For a small frame nothing after the ninth byte is copied. The assert below then proves
		// that parsing the header alone rebuilds the whole buffer.
		if( !oIn.IsSmallFrame() )
			Buffer.BlockCopy( bytes, 9, oIn.GetBufferPtr(), (int)oIn.GetDataPtrIndex(), (int)oIn.GetDataSize() );
		// The rebuilt buffer must match the sent one byte for byte, not just give back an equal
		// value.
		Assert.Equal( bytes, oIn.GetBufferPtr() );
		return oIn;
	}

	static syvelinEdenFrame Make( Action<syvelinEdenFrame> set ){
		syvelinEdenFrame oFrame = new syvelinEdenFrame();
		set( oFrame );
		// Scope and id are set after the value. Id 1010022 is what makes IsCommand(CmdEdenMessage)
		// hold below.
		oFrame.SetFrameScope( 2 );
		oFrame.SetParameterID( 1010022 );
		return RoundTrip( oFrame );
	}

	[Fact]
	public void EverySetGetPairSurvivesTheWire(){
		Assert.True( Make( f => f.SetAsBool( true ) ).GetAsBool() );
		Assert.Equal( 'A', Make( f => f.SetAsChar( 'A' ) ).GetAsChar() );
		Assert.Equal( 200, Make( f => f.SetAsUChar( 200 ) ).GetAsUChar() );
		Assert.Equal( -1234, Make( f => f.SetAsShort( -1234 ) ).GetAsShort() );
		Assert.Equal( 54321, Make( f => f.SetAsUShort( 54321 ) ).GetAsUShort() );
		Assert.Equal( -123456789, Make( f => f.SetAsInt( -123456789 ) ).GetAsInt() );
		Assert.Equal( 4000000000u, Make( f => f.SetAsUInt( 4000000000u ) ).GetAsUInt() );
		Assert.Equal( -5L, Make( f => f.SetAsLong( -5 ) ).GetAsLong() );
		Assert.Equal( 3000000000ul, Make( f => f.SetAsULong( 3000000000ul ) ).GetAsULong() );
		Assert.Equal( 1.5f, Make( f => f.SetAsFloat( 1.5f ) ).GetAsFloat() );
		Assert.Equal( 3.25, Make( f => f.SetAsDouble( 3.25 ) ).GetAsDouble() );
		syvelinEdenFrame oText = Make( f => f.SetAsString( "héllo" ) );
		Assert.Equal( "héllo", oText.GetAsString() );
		Assert.Equal( "héllo", oText.GetAsObject() );
		Assert.Equal( (byte)2, oText.GetFrameScope() );
		Assert.True( oText.IsCommand( syvelinEEveCommand.CmdEdenMessage ) );
		syvelinEdenFrame oData = Make( f => f.SetAsData( new byte[] { 1, 0, 0, 0, 2, 0, 0, 0 } ) );
		Assert.Equal( new byte[] { 1, 0, 0, 0, 2, 0, 0, 0 }, oData.GetAsObject() );
		// Little-endian groups of 4 bytes: 1,0,0,0 gives 1 and 2,0,0,0 gives 2.
		Assert.Equal( new uint[] { 1, 2 }, oData.GetDataAsUInt32Array() );
		// A string frame gives null here, while data of length 0 gives an empty array.
		Assert.Null( oText.GetDataAsUInt32Array() );
		// No data: nothing to read after the header
		syvelinEdenFrame oEmpty = Make( f => f.SetAsData( new byte[ 0 ] ) );
		Assert.Equal( 0u, oEmpty.GetDataSize() );
		Assert.Empty( oEmpty.GetDataAsUInt32Array() );
	}

	[Fact]
	public void HeaderParseRejectsBadChecksumAndWrongLength(){
		syvelinEdenFrame oFrame = new syvelinEdenFrame();
		oFrame.SetAsUInt( 7 );
		byte[] header = oFrame.GetBufferPtr().Take( 9 ).ToArray();
		// Flipping the checksum byte leaves the rest of the header valid, so the result is the
		// checksum error 2.
		header[8] ^= 0xff;
		Assert.Equal( 2, new syvelinEdenFrame().SetFromHeader( header ) );
		// Eight bytes instead of nine give the length error 1.
		Assert.Equal( 1, new syvelinEdenFrame().SetFromHeader( header.Take( 8 ).ToArray() ) );
		// A data size that no buffer holds (the sum with the header would wrap around)
		oFrame.SetAsData( new byte[ 1 ] );
		header = oFrame.GetBufferPtr().Take( 9 ).ToArray();
		header[4] = header[5] = header[6] = header[7] = 0xff;
		// The checksum is recomputed, so the rejection can come only from the data size.
		header[8] = syvelinEdenFrame.SYVELIN_EDEN_FRAME_GET_CHK( header );
		Assert.NotEqual( 0, new syvelinEdenFrame().SetFromHeader( header ) );
	}

	[Fact]
	public void DumpCutsAtMaxDataLength(){
		syvelinEdenFrame oFrame = new syvelinEdenFrame();
		oFrame.SetAsData( new byte[] { 0xA0, 0xA1, 0xA2, 0xA3, 0xA4 } );
		Assert.EndsWith( "[0xA0 0xA1 0xA2 0xA3 0xA4 ]", oFrame.DumpFrameToString() );
		// With a limit of 1, one byte is shown and then "...".
		Assert.EndsWith( "[0xA0 ...]", oFrame.DumpFrameToString( 1 ) );
	}

	[Fact]
	public void SetValueWithCastFollowsTheFrameType(){
		syvelinEdenFrame oFrame = new syvelinEdenFrame();
		// A new frame with no value yet rejects the cast with -1. Once it is a float frame, null
		// is rejected as well.
		Assert.Equal( -1, oFrame.SetValueWithCast( 5 ) );
		oFrame.SetAsFloat( 0 );
		Assert.Equal( -1, oFrame.SetValueWithCast( null ) );
		Assert.Equal( 0, oFrame.SetValueWithCast( 2.5f ) );
		Assert.Equal( 2.5f, oFrame.GetAsFloat() );
		// Another numeric type is cast to the frame's
		Assert.Equal( 0, oFrame.SetValueWithCast( 0.25 ) );
		Assert.Equal( 0.25f, oFrame.GetAsFloat() );
		oFrame.SetAsLong( 0 );
		// An int is stored as the frame's long type.
		Assert.Equal( 0, oFrame.SetValueWithCast( 7 ) );
		Assert.Equal( 7L, oFrame.GetAsLong() );

		oFrame.SetAsData( new byte[ 1 ] );
		// For a data frame, an object that is not a number is turned into bytes. The deserialize
		// step below shows BinaryFormatter reads them back as an equal list.
		Assert.Equal( 0, oFrame.SetValueWithCast( new List<string> { "a", "b" } ) );
		byte[] bytes = (byte[])RoundTrip( oFrame ).GetAsObject();
		object back = new BinaryFormatter().Deserialize( new MemoryStream( bytes ) );
		Assert.Equal( new List<string> { "a", "b" }, back );
	}
}
