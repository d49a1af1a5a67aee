/*
 * Hosts an immediate-mode GUI debugger that connects a network client to a server, shows the
 * messages it receives and appends them to a log file. Awake builds the client, wires its four
 * callbacks and names the first log file. Start then loads the connection settings, which are
 * saved again on the Start, Stop and Clear buttons and on quit. The client's callbacks pass text
 * through addLogLine, which filters it, writes it to disk and keeps a bounded copy on screen. Data
 * frames are decoded by command ID: a parameter list triggers one configuration query per
 * parameter, and the replies fill a map used to label later frames.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

using eve;
using System.Xml;

public class ApplicationDebugger : MonoBehaviour {
	public GUISkin Skin;
	public string Filter = string.Empty;
	public bool AutoScroll = true;
	public string FileSetting = "settings.json";
	
	private syvelinEdenUnityClient m_oClient;
	/// <summary>
	/// Maps a parameter ID to its "category.name" label. It is filled from configuration replies
	/// and read when logging frames whose ID is not a known command.
	/// </summary>
	Dictionary<UInt32,string> m_parameters = new Dictionary<uint, string>();
	/// <summary>
	/// On-screen log text, trimmed by addLogLine to roughly the last 32000 characters.
	/// </summary>
	private string _log = string.Empty;
	private UInt32 _lineCount = 0;
	private Vector2 _scroller = Vector2.zero;
	private Color _colorText = Color.white;
	/// <summary>
	/// Base name of the current log file, rebuilt by computeDateTime on Awake and on each Start
	/// press. A press begins a new file unless it falls in the same second as the previous name.
	/// </summary>
	private string _lastDate = string.Empty;
	private string VERSION = "1.0.2";
	private string _appVersion = string.Empty;
	
#region Unity
	void Awake(){			
		m_oClient = syvelinBuilder.BuildEdenClient();
		// Routes the client's four events to the handlers in the Eden region below.
		m_oClient.edenOnReadyCallBack = new syvelinEdenUnityClient.OnReadyPtr( edenOnReady );
		m_oClient.edenOnConnectionCallBack = new syvelinEdenUnityClient.OnConnectionPtr( edenOnConnection );
		m_oClient.edenOnAuthenticationCallBack = new syvelinEdenUnityClient.OnAuthenticationPtr( edenOnAuthentication );
		m_oClient.edenOnDataCallBack = new syvelinEdenUnityClient.OnDataPtr( edenOnData );
				
		// Shown in the GUI header, e.g. "V.1.0.2.F" followed by the engine's version string.
		_appVersion = "V." + VERSION + ".F" + Application.unityVersion;
		
		// Build Last Date 
		computeDateTime();
	}
	
	// Use this for initialization
	void Start () {
		// Runs after Awake, so the client already exists when settings are copied into it.
		loadSettings();
	}
	
	// Update is called once per frame
	void Update () {	
	}
	
	/// <summary>
	/// Persists whatever the GUI fields hold at exit.
	/// </summary>
	void OnApplicationQuit(){	
		// Save Settings
		saveSettings();
	}
	
#endregion Unity
	
	/// <summary>
	/// A line that does not contain Filter, compared case-insensitively, is dropped from both the
	/// screen and the file.
	/// </summary>
	void addLogLine ( string line , Color32 color ){
		// Apply Filter
		bool addLine = true;
		if( Filter.Length > 0 ){
			if( !line.ToLower( ).Contains( Filter.ToLower( ) ) ){
				addLine = false;
			}
		}
		
		if( addLine ){
			addFileLogLine( line );
			_log += ( line + "\n" );
			
			++_lineCount;
			if( AutoScroll ){
				// The scroll view clamps float.MaxValue to its bottom, which keeps the newest line
				// visible.
				_scroller.y = float.MaxValue;
			}
		}
		
		// Trims from the front at a line boundary. With 32010 characters it looks for the first
		// newline at or after index 10 and keeps what follows. If none exists there, IndexOf gives
		// -1 and the whole string is kept. This check also runs when the line was filtered out.
		if( _log.Length > 32000  ){
			_log = _log.Substring( _log.IndexOf( "\n" , _log.Length - 32000 ) + 1 );
		}
	}
	
	/// <summary>
	/// Clears only the on-screen copy; the log file is left as it is.
	/// </summary>
	void clearLog(){
		_lineCount = 0;
		_log = string.Empty;
	}
	
	/// <summary>
	/// Reads FileSetting from the persistent data folder. A missing file or unparsable JSON leaves
	/// the client's current values in place, and I/O errors are only logged.
	/// </summary>
	void loadSettings (){
		string path = Application.persistentDataPath + Path.DirectorySeparatorChar + FileSetting;
		eve.JSONNode jsonNode = null;
		try{
			if (System.IO.File.Exists(path)){
				System.IO.StreamReader reader = new System.IO.StreamReader(path);
				jsonNode = eve.JSON.Parse( reader.ReadToEnd() );
				reader.Close();
				reader = null;
			}	
		}catch ( System.Exception e ){
			Debug.Log ( e );
		}
		
		if( jsonNode != null ){
			m_oClient.Host = jsonNode["host"];
			// saveSettings stores the port as a string. A missing or non-numeric value, or one
			// above 65535, falls back to 18000.
			if( !UInt16.TryParse( jsonNode["port"] , out m_oClient.Port ) ){
				m_oClient.Port = 18000;
			}
			
			m_oClient.User = jsonNode["user"];
			m_oClient.Password = jsonNode["password"];
			Filter = jsonNode["filter"];
			
			// Missing keys come back as null from the string conversion, so the fallbacks below
			// fill them in.
			jsonNode = null;
			
			// Set default for null 
			if( m_oClient.Host == null ){
				m_oClient.Host = "192.168.1.100";
			}
			
			if( m_oClient.User == null ){
				m_oClient.User = "admin";
			}
			
			if( m_oClient.Password == null ){
				m_oClient.Password = "password";
			}
			
			if( Filter == null ){
				Filter = string.Empty;
			}
		}
	}
	
	/// <summary>
	/// Builds the JSON by hand, with JavaScriptStringEncode escaping quotes and backslashes in the
	/// string fields. The port is written quoted, which is the form loadSettings parses. The file
	/// is overwritten on each call, and failures are only logged.
	/// </summary>
	void saveSettings (){	
		string path = Application.persistentDataPath + Path.DirectorySeparatorChar + FileSetting;
		
		try{
			System.IO.StreamWriter writer = new System.IO.StreamWriter(path);
			string text = "{";
			text += "\"host\":\"" + System.Web.HttpUtility.JavaScriptStringEncode( m_oClient.Host ) + "\",";
			text += "\"port\":\"" + m_oClient.Port + "\",";
			text += "\"user\":\"" + System.Web.HttpUtility.JavaScriptStringEncode( m_oClient.User ) + "\",";
			text += "\"password\":\"" + System.Web.HttpUtility.JavaScriptStringEncode( m_oClient.Password ) + "\",";			
			text += "\"filter\":\"" + System.Web.HttpUtility.JavaScriptStringEncode( Filter ) + "\"}";
			
			writer.Write( text );
			writer.Flush();	
			writer.Close();
			writer = null;
		}catch ( System.Exception e ){
			Debug.Log ( e );
		}	
	}
	
	/// <summary>
	/// Opens the file, appends one line and closes it on every call, so each logged line reaches
	/// disk immediately. In a macOS or Windows player the file goes beside the application instead
	/// of inside its data folder; on other platforms it goes in the data folder itself.
	/// </summary>
	void addFileLogLine ( string strLine ){	
		string path = Application.dataPath;
		
		// Move out of the player data folder
		if( Application.platform == RuntimePlatform.OSXPlayer ){
			path += "/../../";
		}else if( Application.platform == RuntimePlatform.WindowsPlayer ){
			path += "/../";
		}
		
		// Build File name EVELOG_date_time_sec.log
		path = path + Path.DirectorySeparatorChar + _lastDate + ".log";
		Debug.Log(path);

		try{
			System.IO.StreamWriter writer = new System.IO.StreamWriter(path,true);
			writer.WriteLine(strLine);
			writer.Flush();	
			writer.Close();
			writer = null;
		}catch ( System.Exception e ){
			Debug.Log ( e );
		}		
	}
	
	/// <summary>
	/// Rebuilt on every GUI event: the version row, labels, fields bound directly to the client's
	/// properties, the filter row, the buttons and the scrolling log. Each column is a quarter of
	/// syvelinSystem.width minus 5, and the filter field spans two columns.
	/// </summary>
	void OnGUI(){
		GUI.skin = Skin;		
		
		int fontSize = 15;
		
		GUI.skin.label.normal.textColor = _colorText ;
		GUI.skin.button.normal.textColor = _colorText;
		
		GUI.skin.label.fontSize = fontSize;
		GUI.skin.textField.fontSize = fontSize;
		GUI.skin.textArea.fontSize = fontSize;
		GUI.skin.textArea.richText = true;
		GUI.skin.button.fontSize = fontSize;
		GUI.skin.toggle.fontSize = fontSize;
		
		GUILayout.BeginHorizontal(  );
		GUILayout.Label ( _appVersion );
		
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal(  );
		GUILayout.Label("Host" , GUILayout.ExpandWidth(false) , GUILayout.Width(syvelinSystem.width / 4 - 5));
		GUILayout.Label( "Port" , GUILayout.ExpandWidth(false) , GUILayout.Width(syvelinSystem.width / 4 - 5));
		GUILayout.Label("User" , GUILayout.ExpandWidth(false) , GUILayout.Width(syvelinSystem.width / 4 - 5));
		GUILayout.Label( "Password" , GUILayout.ExpandWidth(false) , GUILayout.Width(syvelinSystem.width / 4 - 5));
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal(  );
		m_oClient.Host = GUILayout.TextField ( m_oClient.Host , GUILayout.ExpandWidth(false) , GUILayout.Width(syvelinSystem.width / 4 - 5));
		// Port 0 is shown as an empty field so it can be cleared and retyped.
		string strPort = m_oClient.Port == 0 ? string.Empty : m_oClient.Port.ToString();
		strPort = GUILayout.TextField ( strPort , GUILayout.ExpandWidth(false) , GUILayout.Width(syvelinSystem.width / 4 - 5));
		
		// An empty field sets port 0. Text that fails UInt16 parsing, such as "70000" or "12a",
		// leaves the previous port in place.
		if( strPort.Length == 0 ){
			m_oClient.Port = 0;
		}else{
			UInt16 nPort = m_oClient.Port;
			if( UInt16.TryParse( strPort , out nPort ) ){
				m_oClient.Port = nPort;	
			}
		}
		
		m_oClient.User = GUILayout.TextField ( m_oClient.User , GUILayout.ExpandWidth(false) , GUILayout.Width(syvelinSystem.width / 4 - 5));
		m_oClient.Password = GUILayout.PasswordField ( m_oClient.Password, '*' , GUILayout.ExpandWidth(false) , GUILayout.Width(syvelinSystem.width / 4 - 5));
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal(  );
		GUILayout.Label("Filter",GUILayout.ExpandWidth(false) , GUILayout.Width(syvelinSystem.width / 4 - 5));
		Filter = GUILayout.TextField(Filter,GUILayout.ExpandWidth(false) , GUILayout.Width(syvelinSystem.width / 4 * 2 - 5));
		AutoScroll = GUILayout.Toggle( AutoScroll , "Auto Scroll", GUILayout.Width(syvelinSystem.width / 4 - 5));
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal(  );
		// The log file name is recomputed before starting so the session writes to its own file,
		// and the typed settings are saved first.
		if( GUILayout.Button ( "Start" )){
			// Build Last Date
			computeDateTime();
			
			saveSettings();
			
			m_oClient.EdenStart();
		}		
		
		if( GUILayout.Button ( "Stop" )){
			_colorText = Color.yellow;
			
			saveSettings();
			
            m_oClient.EdenStop();
			
			_colorText = Color.white;			
		}
		
		// Besides clearing the screen, this sends a "Clear" broadcast through the client's driver
		// at priority level 1.
		if( GUILayout.Button ( "Clear" )){
			saveSettings();
			
			clearLog();
			
			// Test and Debug
			m_oClient.driver.SendBroadcastMessage( "Clear" , syvelinEPriorityLevel.syvelinPriorityLevel_1 );			
		}
		
		GUILayout.EndHorizontal();
		
		GUILayout.BeginVertical( );
		_scroller = GUILayout.BeginScrollView( _scroller , false , true);
		
		GUILayout.TextArea ( _log , GUILayout.Width( syvelinSystem.width - 25 ) );
		
        GUILayout.EndScrollView();
		GUILayout.EndVertical();
	}
	
	/// <summary>
	/// Produces EVELOG_ followed by the short date, the short time and the seconds, with / and :
	/// turned into underscores. Both formats follow the current culture, so any other separators
	/// pass through unchanged.
	/// </summary>
	void computeDateTime(){
		// Build Last Date 
		DateTime now = DateTime.Now;
		_lastDate = "EVELOG_";
		_lastDate += now.ToShortDateString().Replace("/", "_")+ "_" ;
		_lastDate += now.ToShortTimeString().Replace(":", "_")+ "_" ;
		_lastDate += now.Second;
	}
	
#region Eden
	/// <summary>
	/// Once ready, asks for the list of parameter IDs; the reply arrives in edenOnData as
	/// CmdQueryParametersUID.
	/// </summary>
	void edenOnReady ( syvelinEdenEventReady oReady ){
		addLogLine( oReady.ToString() , Color.green );
		
		// Request 
		m_oClient.driver.QueryParametersUID();	
		
		_colorText = Color.green;
	}
	
	void edenOnConnection( syvelinEdenEventConnection oConnection ){
		addLogLine( oConnection.ToString() , Color.yellow );
		_colorText = Color.yellow;
	}
	
	void edenOnAuthentication ( syvelinEdenEventAuthentication oAuthentication ){
		addLogLine( oAuthentication.ToString() , Color.yellow );
		_colorText = Color.yellow;
	}
	
	/// <summary>
	/// Prefixes each line with a two-letter scope tag; a scope outside the four known values gives
	/// "[]".
	/// </summary>
	void edenOnData( syvelinEdenEventData oData){
		// Build Scope
		string strScope = string.Empty;
		switch( (syvelinEProtocolDataFrameScope)( oData.frameData.GetFrameScope() ) ) {
			case syvelinEProtocolDataFrameScope.Read:
				strScope = "RD";			
			break;
			case syvelinEProtocolDataFrameScope.Response:
				strScope = "RS";			
			break;
			case syvelinEProtocolDataFrameScope.Write:
				strScope = "WR";			
			break;
			case syvelinEProtocolDataFrameScope.Physical:
				strScope = "PH";
			break;
		}
		
		strScope = "[" + strScope + "]";
		
		// Build Additional text
		UInt32 parameterID = oData.frameData.GetParameterID();
		// Command IDs are compared in the same field as parameter IDs, so they are checked before
		// the parameter map.
		switch( parameterID ){
			case (UInt32)syvelinEEveCommand.CmdQueryParametersUID:
				// A new ID list replaces every known label; each ID is then queried again and
				// re-registered when its configuration reply arrives.
				m_parameters.Clear();
				
				uint[] parameterIDs = oData.frameData.GetDataAsUInt32Array();
				foreach( UInt32 uID in parameterIDs ){
					m_oClient.driver.QueryParameterUIConfiguration( uID );
				}
				
				break;
			case (UInt32)syvelinEEveCommand.CmdQueryParameterUIConfiguration:
				eve.JSONNode node = eve.JSON.Parse( oData.frameData.GetAsString() );
				if( node != null ){
					// sid may be a JSON number or a numeric string, and a missing sid gives 0. The
					// double is truncated to a UInt32.
					UInt32 key = (UInt32)node["sid"].AsDouble;
					string strParameter = node["category"] +"." + node["name"];
					
					// Only the first reply for an ID is registered and logged; repeats are
					// ignored.
					if( !m_parameters.ContainsKey( key ) ){
						m_parameters.Add(key , strParameter );
						addLogLine( strScope + "[Register Parameter][" + m_parameters[key] + "]" , Color.white );
					}
				}
				break;
			case (UInt32)syvelinEEveCommand.CmdEdenMessage:
				try{
                    XmlDocument xmlDoc = new XmlDocument();
                    // Stops the XML loader from resolving external resources such as DTDs.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(oData.frameData.GetAsString());
                    // The message text is the CDATA section that is the root's first child; any
                    // other kind of first child yields an empty message.
                    XmlCDataSection cdata = xmlDoc.DocumentElement.ChildNodes[0] as XmlCDataSection;
                    string text = string.Empty;
                    if (cdata != null)
                    {
                        text = cdata.Value;
                    }
                    addLogLine(strScope + "[" + oData.dateTime + "] " + text, Color.white);

                    xmlDoc = null;
                }
				catch( Exception ){
					addLogLine( strScope + "[" + oData.dateTime + "][Error][" + oData.frameData.GetAsString() + "]" , Color.red );
				}
				break;
			default:
				// Frames from registered parameters are labelled with their category.name; all
				// others fall back to the event's own ToString.
				if( m_parameters.ContainsKey( parameterID ) )
				{				
					
					string strAdditional = "[" + oData.dateTime + "][" + m_parameters[parameterID]  + "][" + oData.frameData.GetAsString() + "]";
					addLogLine( strScope + strAdditional , Color.white );
				}else{
					addLogLine( strScope + oData.ToString() , Color.white );
				}
				break;
			
		}
	}
	
#endregion Eden
}
