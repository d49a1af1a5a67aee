/*
 * Defines a read-only view of a protocol frame: checksum checks, the raw buffer and its size,
 * header fields such as scope, value type and parameter ID, the data's offset and size, and
 * getters that read the payload as each supported type.
 */
using UnityEngine;

using System.IO.Compression;

namespace eve
{
	public interface syvelinIEdenFrame
	{	
		string DumpFrameToString( int maxDataLength = -1 ); // Debug
		byte    GetCHK();
	    bool    HasValidCHK();
		bool    IsSmallFrame();
		
		// Getter for fields
		byte[]  GetBufferPtr();
	    uint   GetBufferSize();
		
		byte     GetFrameScope();
		byte     GetTypeValue();
		uint    GetParameterID();
    	uint    GetDataPtrIndex();
    	uint    GetDataSize();

		// Getter for value type
		bool    GetAsBool();
		char    GetAsChar();
		byte    GetAsUChar();
		
		short   GetAsShort();
		ushort  GetAsUShort();
		
		int     GetAsInt();        
	    uint    GetAsUInt();		
		
		long    GetAsLong();		
		ulong   GetAsULong();
				
		string  GetAsString();       
		float   GetAsFloat();        
	    double  GetAsDouble();
				
		object  GetAsObject();
	}
	
	
}
