/*
 * Declares the numeric codes of the server protocol: value types, frame scopes, command and
 * system-parameter IDs, priority levels and error codes. ApplicationDebugger casts a frame's scope
 * byte to syvelinEProtocolDataFrameScope and compares parameter IDs against syvelinEEveCommand.
 */
namespace eve
{
	// Frame APi Types
	public enum syvelinEValue
	{
		UnKnown,
		Bool,
		Char,
		UChar,
		Short,
		UShort,
		Int,
		UInt,
		Long,
		ULong,
		Float,
		Double,
		CharString,
		BinaryData
	};

	// Frame Scope
	public enum syvelinEProtocolDataFrameScope{
		/// <summary>
		/// Read is 0 and each later value is one higher, which matches the raw scope byte cast in
		/// edenOnData; reordering these members would mislabel frames.
		/// </summary>
		Read = 0,
		Write,
		Response,
		Physical
	}
	
	public enum syvelinEEveCommand{
		/// <summary>
		/// Commands take 1010001 to 1010023, right after UserData (1010000) in
		/// syvelinEEdenSystemParameters, and arrive in the same ID field as parameters.
		/// </summary>
		CmdQueryParametersUID = 1010001,
		CmdQueryParameterConfiguration = 1010002,
		CmdSystemReload = 1010003,
		CmdQueryParameterUIConfiguration = 1010004,
		CmdQueryUserUI = 1010005,
		CmdQueryDownloadConfiguration = 1010006,
		CmdQueryDbMd5 = 1010007,
		CmdQueryDbMaxSize = 1010008,
		CmdQueryClientLevel = 1010009,
		CmdQueryFolderDelete = 1010010,
		CmdQueryFolderCreate = 1010011,
		CmdQueryFileDelete = 1010012,
		CmdQueryFileCreate = 1010013,
		CmdQueryFileAppendData = 1010014,
		CmdQueryFileMd5 = 1010015,
		CmdQueryDbChange = 1010016,
		CmdQueryServerSerial = 1010017,
		CmdQueryParameterReady = 1010018,
		CmdQueryClientsCount = 1010019,
		CmdNewClientConnected = 1010020,
		CmdQuerySystemTimeStamp = 1010021,
		CmdEdenMessage = 1010022,
		CmdQueryParameterSettings = 1010023
	}
	
	public enum syvelinEEdenSystemParameters{
		Application = 1000000,
		Monitor = 1000001,
		Command = 1000002,
		Relation = 1000003,
		HeartBeat = 1000004,
		UserData = 1010000
	}
	
	// Priority Level
	public enum syvelinEPriorityLevel{
    	/// <summary>
    	/// UnKnown takes 0, so syvelinPriorityLevel_1 has the value 1 and so on up to 9.
    	/// </summary>
    	syvelinPriorityLevel_UnKnown,
    	syvelinPriorityLevel_1,
    	syvelinPriorityLevel_2,
    	syvelinPriorityLevel_3,
    	syvelinPriorityLevel_4,
    	syvelinPriorityLevel_5,
    	syvelinPriorityLevel_6,
    	syvelinPriorityLevel_7,
    	syvelinPriorityLevel_8,
    	syvelinPriorityLevel_9
    };
    
    // Err Code
    public enum syvelinEError{
    	NoError = 0,
		Warning,
		Failed,
		StdError,
		Unknown,
		InvalidPointer,
		OutOfMemory,
		InvalidArgument,
		OutOfRange,
		DivisionByZero,
		SocketError
    };
}
