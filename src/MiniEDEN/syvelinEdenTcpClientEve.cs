/*
 * Connects to one server over two syvelinEdenTcpClient links: every Query and Send method queues
 * frames on the command link, and incoming frames are read only from the monitor link. OnReady is
 * raised only once both links have reported ready, tracked as bit flags in m_status, and at that
 * moment the monitor link's unique ID is sent over the command link as a relation. Downloading and
 * uploading the configuration file are step-by-step exchanges. A Query*Configuration call fills a
 * shared state object and sends the first request, and each matching response seen on the monitor
 * link moves the state on and queues the next request until a step reports it is finished.
 * Progress and other events reach the protected virtual On* methods, which log to the console and
 * can be overridden by subclasses.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace eve
{
    public class syvelinEdenTcpClientEve
    {
        #region Structs
        /// <summary>
        /// Read-only view of download progress handed to OnDownloadConfiguration. Clone returns a
        /// new object with the same field values, so a listener can keep a snapshot while the
        /// shared instance goes on changing.
        /// </summary>
        public interface IDownloadConfiguration
        {
            bool IsEnd();
            ulong GetServerBytes();
            ulong GetReceivedBytes();
            float GetPercentage();
            int GetError();
            String GetInfo();
            String GetClientFile();
            String GetClientMd5File();
            String GetServerMd5File();

            IDownloadConfiguration Clone();
        }
        /// <summary>
        /// Read-only view of upload progress. GetClientBytes is the local file length and
        /// GetSentBytes is the number of bytes the server has acknowledged so far.
        /// </summary>
        public interface IUploadConfiguration
        {
            bool IsEnd();
            int GetError();
            String GetInfo();
            ulong GetClientBytes();
            ulong GetSentBytes();
            float GetPercentage();
            String GetClientFile();
            String GetClientMd5File();
            String GetServerMd5File();

            IUploadConfiguration Clone();
        }
        /// <summary>
        /// Mutable download state. One instance lives in m_oDownloadConfiguration and is written by
        /// QueryDownloadConfiguration and update_download_configuration, so only one download can
        /// run at a time.
        /// </summary>
        public class DownloadConfiguration : IDownloadConfiguration
        {
            public DownloadConfiguration()
            { init(); }
            /// <summary>
            /// True from the moment a download is requested until a final response arrives; IsEnd
            /// returns its negation.
            /// </summary>
            public bool bInProcess;
            public ulong ulServerDbBytes;
            public ulong ulReceivedBytes;
            /// <summary>
            /// A fraction from 0 to 1, not a percent: received bytes divided by the size announced
            /// by the server, e.g. 262144 of 1048576 gives 0.25.
            /// </summary>
            public float fPercentage;
            /// <summary>
            /// 0 means no error; other values are set from the server's end code or from a local
            /// failure.
            /// </summary>
            public int iError;
            /// <summary>
            /// Holds the label of the current step as well as error texts, so a non-empty value
            /// does not by itself mean failure.
            /// </summary>
            public String strError;
            public String strClientDbFile;
            public String strClientMd5;
            public String strServerMd5;

            public bool IsEnd()
            {
                return !bInProcess;
            }

            public ulong GetServerBytes()
            {
                return ulServerDbBytes;
            }

            public ulong GetReceivedBytes()
            {
                return ulReceivedBytes;
            }

            public float GetPercentage()
            {
                return fPercentage;
            }
            public int GetError()
            {
                return iError;
            }
            public String GetInfo()
            {
                return strError;
            }
            public String GetClientFile()
            {
                return strClientDbFile;
            }
            public String GetClientMd5File()
            {
                return strClientMd5;
            }
            public String GetServerMd5File()
            {
                return strServerMd5;
            }
            /// <summary>
            /// Resets to the idle state; the constructor calls it, and so does each new download
            /// request.
            /// </summary>
            public void init()
            {
                bInProcess = false;
                ulServerDbBytes = 0;
                ulReceivedBytes = 0;
                fPercentage = 0.0f;
                iError = 0;
                strError = String.Empty;
                strClientDbFile = String.Empty;
                strClientMd5 = String.Empty;
                strServerMd5 = String.Empty;
            }

            public IDownloadConfiguration Clone()
            {
                return new DownloadConfiguration() {
                    bInProcess= bInProcess,ulServerDbBytes= ulServerDbBytes,ulReceivedBytes= ulReceivedBytes, fPercentage= fPercentage,
                    iError= iError,strError= strError, strClientDbFile= strClientDbFile,strClientMd5= strClientMd5,strServerMd5= strServerMd5
                };
            }
        }

        /// <summary>
        /// Mutable upload state, shared the same way as DownloadConfiguration. ulOffset counts
        /// bytes the server has acknowledged, ulServerMaxDbBytes is the limit the server reports,
        /// and strServerDbFile is the name the file gets on the server.
        /// </summary>
        public class UploadConfiguration : IUploadConfiguration
        {
            public UploadConfiguration()
            { init(); }
            public bool bInProcess;
            public ulong ulBlockSize;
            /// <summary>
            /// Advanced only when an append reply arrives, never when a block is sent, so it lags
            /// one block behind the data in flight.
            /// </summary>
            public ulong ulOffset;
            public float fPercentage;
            public int iError;
            public String strError;

            public ulong ulServerMaxDbBytes;
            public ulong ulFileSourceSize;
            public String strFileSource;
            public String strServerDbFile;
            public String strClientMd5;
            public String strServerMd5;
            public bool IsEnd()
            {
                return !bInProcess;
            }

            public int GetError()
            {
                return iError;
            }
            public String GetInfo()
            {
                return strError;
            }
            public ulong GetClientBytes()
            {
                return ulFileSourceSize;
            }
            public ulong GetSentBytes()
            {
                return ulOffset;
            }
            public float GetPercentage()
            {
                return fPercentage;
            }
            public String GetClientFile()
            {
                return strFileSource;
            }
            public String GetClientMd5File()
            {
                return strClientMd5;
            }
            public String GetServerMd5File()
            {
                return strServerMd5;
            }
            /// <summary>
            /// Default block size is 1024 * 512 = 524288 bytes; QueryUploadConfiguration overwrites
            /// it with its blockSize argument.
            /// </summary>
            public void init()
            {
                bInProcess      = false;
                ulBlockSize     = 1024 * 512;//512 kb block
                ulOffset        = 0;
                fPercentage     = 0.0f;
                iError = 0;
                strError = String.Empty;
                ulServerMaxDbBytes = 0;
                ulFileSourceSize = 0;
                strFileSource = String.Empty;
                strServerDbFile = String.Empty;
                strClientMd5 = String.Empty;
                strServerMd5 = String.Empty;
            }
            /// <summary>
            /// Copies every field into a new UploadConfiguration, so the copy no longer follows
            /// later progress.
            /// </summary>
            public IUploadConfiguration Clone()
            {
                return new UploadConfiguration() {
                    bInProcess= bInProcess, ulBlockSize= ulBlockSize, ulOffset= ulOffset, fPercentage= fPercentage,
                    iError= iError, strError= strError, ulServerMaxDbBytes= ulServerMaxDbBytes, ulFileSourceSize= ulFileSourceSize,
                    strFileSource= strFileSource, strServerDbFile= strServerDbFile, strClientMd5= strClientMd5, strServerMd5= strServerMd5 
                };
            }
        }
        #endregion Structs
        #region Variables
        /// <summary>
        /// Started with the monitor flag set; it is the only link whose frames are handled here.
        /// </summary>
        private syvelinEdenTcpClient m_monitor = new syvelinEdenTcpClient();
        /// <summary>
        /// Carries every outgoing frame, including the replies to steps of the download and upload
        /// exchanges.
        /// </summary>
        private syvelinEdenTcpClient m_command = new syvelinEdenTcpClient();
        /// <summary>
        /// Bit 1 is set when the monitor link is ready and bit 2 when the command link is ready;
        /// both set (value 3) triggers set_relations and OnReady.
        /// </summary>
        private uint m_status = 0;

        /// <summary>
        /// Single state objects, so a second download or upload request is refused while one is in
        /// progress.
        /// </summary>
        DownloadConfiguration m_oDownloadConfiguration = new DownloadConfiguration();
        UploadConfiguration m_oUploadConfiguration = new UploadConfiguration();
        #endregion Variables
        #region StaticFunctions
        /// <summary>
        /// Maps an item type name to the value type its payload uses. Matching is exact and
        /// case-sensitive, so "ParameterSlider" gives Float but "parameterslider" falls through to
        /// UnKnown.
        /// </summary>
        public static syvelinEValue EveValueTypeToEdenValueType(String strEvetype)
        {
            if (strEvetype == "ParameterHDScene" ||
                strEvetype == "ParameterVRScene" ||
                strEvetype == "ParameterAlert" ||
                strEvetype == "ParameterByte" ||
                strEvetype == "ParameterSwitch" ||
                strEvetype == "ParameterSwitchRelease"||
                strEvetype == "ParameterShutter")
                return syvelinEValue.UChar;

            else if (strEvetype == "ParameterTuner" ||  
                     strEvetype == "ParameterThermo" ||
                     strEvetype == "ParameterSlider")
                return syvelinEValue.Float;

            else if (strEvetype == "ParameterColor")
                return syvelinEValue.UInt;

            else if (strEvetype == "ParameterCamera" ||
                     strEvetype == "ParameterInfo")
                return syvelinEValue.CharString;

            else if (strEvetype == "ParameterThermoChronoWeek")
                return syvelinEValue.BinaryData;

            // Any name not listed above, including null or empty, ends here.
            return syvelinEValue.UnKnown;
        }
        #endregion StaticFunctions
        #region CallBacks
        /// <summary>
        /// Write-only. The same delegate is set on both links, so it is called for a network change
        /// on either of them.
        /// </summary>
        public syvelinEdenTcpClient.NetworkIsChangedPtr networkIsChangedCallBack   
        {
            set {
                m_command.networkIsChangedCallBack= value;
                m_monitor.networkIsChangedCallBack = value;
            }
        }
        #endregion CallBacks
        #region Ctor
        /// <summary>
        /// Only the monitor link gets a frame handler, so server responses are processed from that
        /// link alone; both links get ready, connection and authentication handlers.
        /// </summary>
        public syvelinEdenTcpClientEve()
        {
            m_command.onReadyCallBack = command_OnReady;
            m_command.onConnectionCallBack = command_OnConnection;
            m_command.onAuthenticationResponseCallBack = command_OnAuthenticationResponse;

            m_monitor.onReadyCallBack = monitor_OnReady;
            m_monitor.onConnectionCallBack = monitor_OnConnection;
            m_monitor.onAuthenticationResponseCallBack = monitor_OnAuthenticationResponse;
            m_monitor.onMonitorFrameCallBack = monitor_OnMonitorFrame;
        }
        /// <summary>
        /// Finalizer that stops both links and swallows any exception, because an exception
        /// escaping a finalizer ends the process.
        /// </summary>
        ~syvelinEdenTcpClientEve()
        {
            try
            {
                Stop();
            }
            catch (System.Exception)
            { }
        }
        #endregion Ctor
        #region PublicFunctions
        /// <summary>
        /// Starts the command link first. A nonzero result from it is returned at once and the
        /// monitor link is not started; 0 means both started.
        /// </summary>
        public int Start(String strHost,ushort usPort, String strUserName, String strPassword)
        {
            int r = m_command.Start(strHost, usPort, false,strUserName,strPassword);
            if (r != 0)
                return r;
            return m_monitor.Start(strHost, usPort, true, strUserName, strPassword);
        }

        /// <summary>
        /// Stops the command link, then the monitor link. If the command link's Stop returns
        /// nonzero, that code is returned and the monitor link stays running.
        /// </summary>
        public int Stop()
        {
            int r = m_command.Stop();
            if (r != 0)
                return r;
            return m_monitor.Stop();
        }
        /// <summary>
        /// Reports ready only when both links are ready, matching the condition used for OnReady.
        /// </summary>
        public bool IsReady()
        { return m_monitor.IsReady() && m_command.IsReady(); }
        public String GetUserName()
        { return m_command.GetUserName(); }
        public void AddFrameToQueue(syvelinEdenFrame oFrame)
        { m_command.AddFrameToQueue(oFrame); }
        /// <summary>
        /// The false bool is only a placeholder payload; the request is identified by the command
        /// code put in the parameter ID.
        /// </summary>
        public void QueryParametersUID()
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsBool(false);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryParametersUID);

            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// Unlike the other queries, the parameter ID here is the uid itself rather than a command
        /// code, and the uid is also sent as the payload.
        /// </summary>
        public void  QueryParameterValue(uint uid)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsUInt(uid);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID(uid);
            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// Asks about the parameter given as the payload uid, with the command code as the
        /// parameter ID; the settings and UI configuration queries below follow the same layout.
        /// </summary>
        public void  QueryParameterConfiguration(uint uid)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsUInt(uid);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryParameterConfiguration);

            m_command.AddFrameToQueue(oFrame);
        }
        public void QueryParameterSettings(uint uid)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsUInt(uid);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryParameterSettings);

            m_command.AddFrameToQueue(oFrame);
        }
        public void  QueryParameterUIConfiguration(uint uid)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsUInt(uid);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryParameterUIConfiguration);

            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// An empty name, which is also the default, is replaced by the user name the command link
        /// logged in with.
        /// </summary>
        public void QueryUserUI(String strUserName="")
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();

            oFrame.SetAsString(strUserName == String.Empty ? GetUserName() : strUserName);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryUserUI);

            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// Writes a user's UI under the same command code that QueryUserUI reads, told apart only
        /// by Write scope. The XML is UTF-8 encoded and then base64 encoded so its quotes and line
        /// breaks stay out of the JSON text, while strUserName is inserted as given.
        /// </summary>
        public void QuerySendUserUI(String strUserName,String strXMLUI)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();

            oFrame.SetAsString("{\"key\":\"" + strUserName + "\",\"base64\":\""+ System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(strXMLUI))+"\"}");
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Write);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryUserUI);
            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// The 0 byte is a placeholder payload. The response, a string hash, is read by
        /// update_download_configuration, which stores it as the server MD5.
        /// </summary>
        public void QueryDbMd5()
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsUChar(0);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryDbMd5);

            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// The response carries a ULong limit that update_upload_configuration compares with the
        /// local file size.
        /// </summary>
        public void QueryDbMaxSize()
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsUChar(0);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryDbMaxSize);

            m_command.AddFrameToQueue(oFrame);
        }
        public void QueryClientLevel()
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsUChar(0);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryClientLevel);

            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// Folder and file requests send the path as a string with Write scope; the upload exchange
        /// uses the file delete, create and MD5 variants with its fixed server file name.
        /// </summary>
        public void QueryFolderCreate(String strFolder)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsString(strFolder);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Write);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryFolderCreate);

            m_command.AddFrameToQueue(oFrame);
        }
        public void QueryFolderDelete(String strFolder)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsString(strFolder);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Write);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryFolderDelete);

            m_command.AddFrameToQueue(oFrame);
        }
        public void QueryFileCreate(String strFile)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsString(strFile);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Write);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryFileCreate);

            m_command.AddFrameToQueue(oFrame);
        }
        public void QueryFileDelete(String strFile)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsString(strFile);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Write);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryFileDelete);

            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// Builds one append frame. The payload is byte 0 holding the UTF-8 length of the
        /// destination name, then the name, then blockSize bytes read from the source at offset.
        /// For the 9-byte name ".pokayoka" and a 524288-byte block the buffer is 1 + 9 + 524288 =
        /// 524298 bytes. Any exception is printed and no frame is queued.
        /// </summary>
        public void QueryFileAppendData(String strDestinationFile, String strSourceFile,int offset,int blockSize)
        {
            try
            {
                UTF8Encoding utf8 = new UTF8Encoding();

                byte[] destinationFileBuffer = utf8.GetBytes(strDestinationFile);
                byte[] Buffer = new byte[1 + destinationFileBuffer.Length + blockSize];

                // The length is stored in a single byte, so the destination name must be at most
                // 255 UTF-8 bytes to be described correctly.
                Buffer[0] = (byte)destinationFileBuffer.Length;
                System.Buffer.BlockCopy(destinationFileBuffer, 0, Buffer, 1, destinationFileBuffer.Length);

                FileStream fileStream = File.OpenRead(strSourceFile);
                fileStream.Seek(offset, SeekOrigin.Begin);
                BinaryReader binaryReader = new BinaryReader(fileStream);

                byte[] bufferRead = new byte[blockSize];
                binaryReader.Read(bufferRead, 0, blockSize);
                // The data goes right after the name, at index name length + 1.
                System.Buffer.BlockCopy(bufferRead, 0, Buffer, destinationFileBuffer.Length + 1, blockSize);

                syvelinEdenFrame oFrame = new syvelinEdenFrame();
                oFrame.SetAsData(Buffer);
                oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Write);
                oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryFileAppendData);

                m_command.AddFrameToQueue(oFrame);

                binaryReader.Close();binaryReader = null;
                fileStream.Close();fileStream = null;

            }
            catch (System.Exception  e)
            {Console.WriteLine(e);}
        }
        /// <summary>
        /// Starts a download into strFileDestination. While another download is running, the
        /// exception is caught here and only printed. The server MD5 request is queued before the
        /// download request on the same link, so its reply is expected to fill strServerMd5 before
        /// the final check that compares hashes.
        /// </summary>
        public void QueryDownloadConfiguration(String strFileDestination,String strMd5Configuration)
        {
            try
            {
                if(m_oDownloadConfiguration.bInProcess)
                { throw new System.Exception("Download in precess..."); }

                m_oDownloadConfiguration.init();

                // Data chunks are later written in append mode, so any old file must go or its
                // bytes would be mixed with the new ones.
                if (File.Exists(strFileDestination))
                { File.Delete(strFileDestination); }

                m_oDownloadConfiguration.iError = 0;
                m_oDownloadConfiguration.strError = String.Empty;
                m_oDownloadConfiguration.strClientDbFile = strFileDestination;
                // Lowercased to match the lowercase hex produced by the local MD5 calculations.
                m_oDownloadConfiguration.strClientMd5 = strMd5Configuration.ToLower();
                // Set before any request is queued, so that monitor_OnMonitorFrame routes the
                // replies to update_download_configuration.
                m_oDownloadConfiguration.bInProcess = true;

                QueryDbMd5();

                syvelinEdenFrame oFrame = new syvelinEdenFrame();
                // The client MD5 goes to the server as given (not lowercased), presumably so it
                // can reply that the file is already in sync.
                oFrame.SetAsString(strMd5Configuration);
                oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
                oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryDownloadConfiguration);
                m_command.AddFrameToQueue(oFrame);
            }
            catch(System.Exception e)
            { Console.WriteLine(e);}
            
        }
        /// <summary>
        /// Starts an upload of strFileSource in blocks of blockSize bytes. The steps that follow
        /// are file delete, max size query, file create, repeated appends, server MD5 query and
        /// finally a database change request, each sent when the previous reply arrives. Any
        /// exception, including a running upload, is caught and printed.
        /// </summary>
        public void QueryUploadConfiguration(String strFileSource,int blockSize=1024*512)
        {
            try
            {
                if (m_oUploadConfiguration.bInProcess)
                {throw new syvelinException(syvelinEError.Failed, "Upload in precess...");}

                m_oUploadConfiguration.init();

                // The stream is used for the length and the hash only, and it is closed before any
                // block is read.
                FileStream fs = File.OpenRead(strFileSource);
                if (fs == null)
                {
                    m_oUploadConfiguration.bInProcess = false;
                    throw new syvelinException(syvelinEError.Failed, "Can not read file " + strFileSource);
                }
               
                m_oUploadConfiguration.iError = 0;
                m_oUploadConfiguration.strError = String.Empty;
                m_oUploadConfiguration.ulFileSourceSize = (ulong)fs.Length;
                m_oUploadConfiguration.ulOffset = 0;
                m_oUploadConfiguration.ulBlockSize = (ulong)blockSize;
                m_oUploadConfiguration.fPercentage = 0;
                m_oUploadConfiguration.strFileSource = strFileSource;
                // Fixed name of the server-side file that receives the data and that the final
                // change request refers to.
                m_oUploadConfiguration.strServerDbFile = ".pokayoka";

                MD5 md5 = MD5.Create();
                // BitConverter gives text such as "0A-FF"; removing the dashes and lowercasing
                // gives "0aff", the same form the server MD5 is compared in.
                m_oUploadConfiguration.strClientMd5 = BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", String.Empty).ToLower();
                fs.Close();
                // Set only after hashing succeeds, so a failure above leaves no upload marked as
                // running.
                m_oUploadConfiguration.bInProcess = true;

                // Deleting the server file is the first step; its reply, whatever its value, leads
                // update_upload_configuration to ask for the size limit.
                QueryFileDelete(m_oUploadConfiguration.strServerDbFile);
            }
            catch(System.Exception e)
            {Console.WriteLine(e);}
        }
        public void QueryFileMd5(String strFile)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsString(strFile);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryFileMd5);

            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// The change request is a JSON string with the server MD5 and the file name, concatenated
        /// as given.
        /// </summary>
        public void QueryDbChange(String strMd5ServerFile, String strServerFile)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsString("{\"md5\":\"" + strMd5ServerFile + "\",\"file\":\"" + strServerFile + "\"}");
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Write);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryDbChange);

            m_command.AddFrameToQueue(oFrame);
        }
        public void QueryServerSerial()
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsUChar(0);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryServerSerial);

            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// Unlike the other uid queries, the uid is sent here as a ULong payload.
        /// </summary>
        public void QueryParameterReady(uint uid)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsULong(uid);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryParameterReady);

            m_command.AddFrameToQueue(oFrame);
        }
        public void QueryClientsCount()
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsUChar(0);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQueryClientsCount);

            m_command.AddFrameToQueue(oFrame);
        }
        public void QuerySystemTimeStamp()
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsUChar(0);
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Read);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdQuerySystemTimeStamp);

            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// Wraps the text in CDATA inside a message element whose level attribute is the numeric
        /// value of eLevel.
        /// </summary>
        public void SendBroadcastMessage(String strMessage, syvelinEPriorityLevel eLevel)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();

            oFrame.SetAsString( 
                 "<message level=\"" + (int)eLevel + "\"><![CDATA[" + strMessage + "]]></message>");
            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Write);
            oFrame.SetParameterID((uint)syvelinEEveCommand.CmdEdenMessage);
            
            m_command.AddFrameToQueue(oFrame);
        }

        /// <summary>
        /// Queues a frame built by the caller, unchanged.
        /// </summary>
        public void SendParameterValue(syvelinIEdenFrame oFrame)
        { m_command.AddFrameToQueue(oFrame); }
        /// <summary>
        /// Payload type follows the overload: byte as UChar, float as Float, String as string.
        /// bPhysical chooses Physical scope instead of Write.
        /// </summary>
        public void SendParameterValue(uint uid, byte val, bool bPhysical = false)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsUChar(val);

            oFrame.SetFrameScope((byte)(bPhysical ? syvelinEProtocolDataFrameScope.Physical : syvelinEProtocolDataFrameScope.Write));
            oFrame.SetParameterID(uid);
            m_command.AddFrameToQueue(oFrame);
        }
        public void SendParameterValue(uint uid, float val, bool bPhysical = false)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsFloat(val);

            oFrame.SetFrameScope((byte)(bPhysical ? syvelinEProtocolDataFrameScope.Physical : syvelinEProtocolDataFrameScope.Write));
            oFrame.SetParameterID(uid);
            m_command.AddFrameToQueue(oFrame);
        }
        public void SendParameterValue(uint uid, String val, bool bPhysical = false)
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();
            oFrame.SetAsString(val);

            oFrame.SetFrameScope((byte)(bPhysical ? syvelinEProtocolDataFrameScope.Physical : syvelinEProtocolDataFrameScope.Write));
            oFrame.SetParameterID(uid);
            m_command.AddFrameToQueue(oFrame);
        }
        #endregion PublicFunctions
        #region VirtualFunctions
        /// <summary>
        /// Default hooks just log. Overrides receive the calls from the link handlers below.
        /// </summary>
        protected virtual void OnReady()
        {
            Console.WriteLine("[OnReady][" + DateTime.Now + "][" + ToString() + " Is Ready to work]");
        }
        protected virtual void OnConnection(syvelinEdenTcpClient.EConnectionState state, String msg)
        {
            Console.WriteLine("[OnConnection][" + DateTime.Now + "][" + state + "][" + msg + "]");
        }
        protected virtual void OnAuthenticationResponse(syvelinEdenTcpClient.EConnectionState state, String msg)
        {
            Console.WriteLine("[OnAuthenticationResponse][" + DateTime.Now + "][" + state + "][" + msg + "]");
        }
        /// <summary>
        /// The frame is passed by ref, the same way the link hands it to monitor_OnMonitorFrame.
        /// </summary>
        protected virtual void OnMonitorFrame(ref syvelinEdenFrame oFrame)
        {
            Console.WriteLine("[OnMonitorFrame][" + DateTime.Now + "][" + oFrame.DumpFrameToString(-1) + "]");
        }
        /// <summary>
        /// Receives the shared live state object, not a copy; call Clone to keep values past the
        /// next frame. It is called for every frame the download step handles, including the last
        /// one, where IsEnd is true.
        /// </summary>
        protected virtual void OnDownloadConfiguration(IDownloadConfiguration pDownload)
        {
            Console.WriteLine("syvelinEdenTcpClientEve::OnDownloadConfiguration [" +
                (pDownload.IsEnd() ? "true" : "false") + "][" +
                pDownload.GetError() + "][" +
                pDownload.GetInfo() + "][" +
                pDownload.GetServerBytes() + "][" +
                pDownload.GetReceivedBytes() + "][" +
                pDownload.GetPercentage() + "][" +
                pDownload.GetClientFile() + "][" +
                pDownload.GetClientMd5File() + "][" +
                pDownload.GetServerMd5File() +"]");

            if (pDownload.IsEnd())
            {
                if (pDownload.GetError() == 0)
                { Console.WriteLine("Load Client configuration...\n"); }
                else
                { Console.WriteLine("Download Error\n"); }
            }
        }
        /// <summary>
        /// Called like OnDownloadConfiguration but for upload steps; the default only logs and does
        /// not check for the end.
        /// </summary>
        protected virtual void OnUploadConfiguration(IUploadConfiguration pUpload)
        {
            Console.WriteLine("syvelinEdenTcpClientEve::OnUploadConfiguration [" +
                (pUpload.IsEnd() ? "true" : "false") + "][" +
                pUpload.GetError() + "][" +
                pUpload.GetInfo() + "][" +
                pUpload.GetClientBytes() + "][" +
                pUpload.GetSentBytes() + "][" +
                pUpload.GetPercentage() + "][" +
                pUpload.GetClientFile() + "][" +
                pUpload.GetClientMd5File() + "][" +
                pUpload.GetServerMd5File() + "]");
        }
        #endregion VirtualFunctions
        #region HandleFunctions
        /// <summary>
        /// Sets the monitor bit. If the command bit is already set, this is the second link to
        /// become ready, so the relation is sent and OnReady runs. For example, with the command
        /// link ready first, m_status goes from 2 to 3 here.
        /// </summary>
        private void monitor_OnReady(syvelinEdenTcpClient oClient)
        {
            m_status |= 1;
            if ((m_status & 2) == 2)
            {
                set_relations();
                OnReady();
            }
        }
        private void monitor_OnConnection(syvelinEdenTcpClient oClient, syvelinEdenTcpClient.EConnectionState state, String msg)
        { OnConnection(state, "[MONITOR][" + msg + "]"); }
        private void monitor_OnAuthenticationResponse(syvelinEdenTcpClient oClient, syvelinEdenTcpClient.EConnectionState state, String msg)
        { OnAuthenticationResponse(state, "[MONITOR][" + msg + "]"); }
        /// <summary>
        /// Every monitor frame is offered first to the running download, then to the running
        /// upload, and only then to OnMonitorFrame. Each update method returns true once its
        /// exchange is finished, and that clears bInProcess; bInform is true only for frames that
        /// method handles.
        /// </summary>
        private void monitor_OnMonitorFrame(syvelinEdenTcpClient oClient, ref syvelinEdenFrame oFrame)
        {
            if(m_oDownloadConfiguration.bInProcess)
            {
                bool bInform = false;
                m_oDownloadConfiguration.bInProcess = !update_download_configuration(ref oFrame,out bInform);
                if (bInform)
                {OnDownloadConfiguration(m_oDownloadConfiguration);}
            }

            if(m_oUploadConfiguration.bInProcess)
            {
                bool bInform = false;
                m_oUploadConfiguration.bInProcess = !update_upload_configuration(ref oFrame, out bInform);
                if (bInform)
                {OnUploadConfiguration(m_oUploadConfiguration);}
            }
            // Frames reach OnMonitorFrame whether or not a transfer step already handled them.
            OnMonitorFrame(ref oFrame);
        }
        /// <summary>
        /// Mirror of monitor_OnReady: sets the command bit and fires only if the monitor bit is
        /// already set.
        /// </summary>
        private void command_OnReady(syvelinEdenTcpClient oClient)
        {
            m_status |= 2;
            if ((m_status & 1) == 1)
            {
                set_relations();
                OnReady();
            }
        }
        /// <summary>
        /// Any state other than OK or InvalidData clears the command bit. When the command link
        /// later becomes ready again, set_relations and OnReady run again if the monitor bit is set
        /// at that time.
        /// </summary>
        private void command_OnConnection(syvelinEdenTcpClient oClient, syvelinEdenTcpClient.EConnectionState state, String msg)
        {
            if (state != syvelinEdenTcpClient.EConnectionState.OK && state != syvelinEdenTcpClient.EConnectionState.InvalidData)
            {
                m_status &= ~2u;
            }
            OnConnection(state, "[COMMAND][" + msg + "]");
        }
        private void command_OnAuthenticationResponse(syvelinEdenTcpClient oClient, syvelinEdenTcpClient.EConnectionState state, String msg)
        { OnAuthenticationResponse(state, "[COMMAND][" + msg + "]"); }
        private void command_OnMonitorFrame(syvelinEdenTcpClient oClient, ref syvelinEdenFrame oFrame)
        { }
        #endregion HandleFunctions
        #region MyFunctions
        /// <summary>
        /// Sends the monitor link's unique ID over the command link as the system Relation
        /// parameter. It runs only from the ready handlers, once both links have reported ready.
        /// </summary>
        private void set_relations()
        {
            syvelinEdenFrame oFrame = new syvelinEdenFrame();

            oFrame.SetFrameScope((byte)syvelinEProtocolDataFrameScope.Write);
            oFrame.SetParameterID((uint)syvelinEEdenSystemParameters.Relation);
            oFrame.SetAsULong(m_monitor.GetUniqueID());
            m_command.AddFrameToQueue(oFrame);
        }
        /// <summary>
        /// Advances the upload by one step for each Response-scope frame whose ID belongs to the
        /// exchange. It returns true when the upload is finished, either completed or failed with
        /// iError 1. o_bInterpretFrame is false for frames that are ignored.
        /// </summary>
        private bool update_upload_configuration(ref syvelinEdenFrame oFrame, out bool o_bInterpretFrame)
        {
            o_bInterpretFrame = true;
            bool bRv = false;
            if (!oFrame.IsScope(syvelinEProtocolDataFrameScope.Response))
            {
                o_bInterpretFrame = false;
                return bRv;
            }
            switch(oFrame.GetParameterID())
            {
                case (uint)syvelinEEveCommand.CmdQueryFileDelete:
                {
                    // Any reply to the delete moves on, since a missing file on the server must
                    // not stop the upload.
                    m_oUploadConfiguration.strError = "Get max size of server db";
                    QueryDbMaxSize();
                    break;
                }
                case (uint)syvelinEEveCommand.CmdQueryDbMaxSize:
                {
                    m_oUploadConfiguration.ulServerMaxDbBytes = oFrame.GetAsULong();
                    // For example, a 600000-byte file against a 524288-byte limit sets the error
                    // and ends the upload before anything is written.
                    if (m_oUploadConfiguration.ulFileSourceSize > m_oUploadConfiguration.ulServerMaxDbBytes)
                    {
                        m_oUploadConfiguration.iError = 1;
                        m_oUploadConfiguration.strError = "File is bigger than the server max db size";
                        bRv = true;
                        break;
                    }
                    m_oUploadConfiguration.strError = "Create file " + m_oUploadConfiguration.strServerDbFile;
                    QueryFileCreate(m_oUploadConfiguration.strServerDbFile);
                    break;
                }
                case (uint)syvelinEEveCommand.CmdQueryFileCreate:
                case (uint)syvelinEEveCommand.CmdQueryFileAppendData:
                {
                    // For both create and append replies, a nonzero byte means the server could
                    // not write the file.
                    if (oFrame.GetAsUChar() != 0)
                    {
                        m_oUploadConfiguration.iError = 1;
                        m_oUploadConfiguration.strError = "Can not write " + m_oUploadConfiguration.strServerDbFile;
                        bRv = true;
                        break;
                    }
                    // A create reply leaves the offset at 0, so the first block starts at the
                    // beginning of the file; only an append reply counts a block as delivered.
                    if (oFrame.IsCommand(syvelinEEveCommand.CmdQueryFileAppendData))
                    {
                        // Adds the smaller of the block size and the remaining bytes. For a
                        // 1200000-byte file and 524288-byte blocks the offsets become 524288,
                        // 1048576 and 1200000, with fPercentage about 0.437, 0.874 and 1.0.
                        m_oUploadConfiguration.ulOffset += Math.Min(m_oUploadConfiguration.ulBlockSize, m_oUploadConfiguration.ulFileSourceSize - m_oUploadConfiguration.ulOffset);
                        m_oUploadConfiguration.fPercentage = ((float)m_oUploadConfiguration.ulOffset) / ((float)m_oUploadConfiguration.ulFileSourceSize);
                    }
                    // Zero once ulOffset reaches the file size; then the server is asked for the
                    // hash of what it received instead of another block.
                    ulong ulBlock = Math.Min(m_oUploadConfiguration.ulBlockSize, m_oUploadConfiguration.ulFileSourceSize - m_oUploadConfiguration.ulOffset);
                    if (ulBlock > 0)
                    {
                        m_oUploadConfiguration.strError = "Upload Data";
                        QueryFileAppendData(m_oUploadConfiguration.strServerDbFile, m_oUploadConfiguration.strFileSource, (int)m_oUploadConfiguration.ulOffset, (int)ulBlock);
                    }
                    else
                    {
                        m_oUploadConfiguration.strError = "Get Server MD5";
                        QueryFileMd5(m_oUploadConfiguration.strServerDbFile);
                    }
                    break;
                }
                case (uint)syvelinEEveCommand.CmdQueryFileMd5:
                {
                    // Lowercased before the comparison with the local hash. On a match, the change
                    // request is sent with the server's hash and file name.
                    m_oUploadConfiguration.strServerMd5 = oFrame.GetAsString().ToLower();
                    if (m_oUploadConfiguration.strServerMd5 == m_oUploadConfiguration.strClientMd5)
                    {
                        m_oUploadConfiguration.strError = "Change server db";
                        QueryDbChange(m_oUploadConfiguration.strServerMd5, m_oUploadConfiguration.strServerDbFile);
                    }
                    else
                    {
                        m_oUploadConfiguration.iError = 1;
                        m_oUploadConfiguration.strError = "Md5 do not match";
                        bRv = true;
                    }
                    break;
                }
                // The change reply ends the upload in every case; a nonzero byte marks it as
                // failed.
                case (uint)syvelinEEveCommand.CmdQueryDbChange:
                {
                    bRv = true;
                    m_oUploadConfiguration.strError = "Upload End";
                    if (oFrame.GetAsUChar() != 0)
                    {
                        m_oUploadConfiguration.iError = 1;
                        m_oUploadConfiguration.strError = "Server can not change db";
                    }
                    break;
                }
                default:
                {o_bInterpretFrame = false; break;}
            }
            return bRv;
        }
        /// <summary>
        /// Handles download replies. Unlike the upload method, the scope is checked inside each
        /// case, so o_bInterpretFrame stays true for any frame with these two IDs, whatever its
        /// scope. For a download reply, the value type decides the step: ULong gives the total
        /// size, BinaryData gives a chunk and UChar gives the end code. It returns true only for
        /// the end code.
        /// </summary>
        private bool update_download_configuration(ref syvelinEdenFrame oFrame, out bool o_bInterpretFrame)
        {
            o_bInterpretFrame = true;
            bool bRv = false;
            switch(oFrame.GetParameterID())
            {
                case (uint)syvelinEEveCommand.CmdQueryDownloadConfiguration:
                {
                    if(oFrame.IsScope(syvelinEProtocolDataFrameScope.Response))
                    {
                        m_oDownloadConfiguration.strError = "Donwload Data";
                        switch((eve.syvelinEValue)oFrame.GetTypeValue())
                        {
                            case syvelinEValue.BinaryData:
                            {
                                // The bytes are counted before the write, so the count includes a
                                // chunk even if writing it then throws.
                                m_oDownloadConfiguration.ulReceivedBytes += oFrame.GetDataSize();
                                // Append mode writes each chunk after the previous ones, in the
                                // order the frames arrive.
                                FileStream fStream = new FileStream(m_oDownloadConfiguration.strClientDbFile, FileMode.Append, System.IO.FileAccess.Write, FileShare.None);
                                if (fStream == null)
                                {
                                    m_oDownloadConfiguration.iError = 1;
                                    m_oDownloadConfiguration.strError = "Can not write db in " + m_oDownloadConfiguration.strClientDbFile;
                                    bRv = true;
                                    break;
                                }
                                BinaryWriter writer = new BinaryWriter(fStream);
                                // The payload is written straight from the frame's buffer,
                                // starting at its data index, for its data size.
                                writer.Write(oFrame.GetBufferPtr(), (int)oFrame.GetDataPtrIndex(), (int)oFrame.GetDataSize());
                                m_oDownloadConfiguration.fPercentage = ((float)m_oDownloadConfiguration.ulReceivedBytes) / ((float)m_oDownloadConfiguration.ulServerDbBytes);

                                writer.Close();
                                fStream.Close();
                                break;
                            }
                            case syvelinEValue.ULong:
                            {
                                m_oDownloadConfiguration.strError = "Get Length of file to donwload";
                                // OpenWrite creates the empty destination file that later chunks
                                // are appended to, then the announced total size is stored.
                                FileStream fStream = File.OpenWrite(m_oDownloadConfiguration.strClientDbFile);
                                if (fStream == null)
                                {
                                    m_oDownloadConfiguration.iError = 1;
                                    m_oDownloadConfiguration.strError = "Can not write db in " + m_oDownloadConfiguration.strClientDbFile;
                                    bRv = true;
                                    break;
                                }
                                fStream.Close();
                                m_oDownloadConfiguration.ulServerDbBytes = oFrame.GetAsULong();
                                m_oDownloadConfiguration.fPercentage = 0.0f;
                                break;
                            }
                            case syvelinEValue.UChar:
                            {
                                // Any end code finishes the download. Codes outside 0 to 4 keep
                                // the current iError and leave this step label in strError.
                                m_oDownloadConfiguration.strError = "Donwload End";
                                bRv = true;
                                switch(oFrame.GetAsUChar())
                                {
                                    case 0:
                                    {//everything Ok, now check the md5
                                        // Hashes the whole local file and compares it with the
                                        // server MD5 stored from the QueryDbMd5 reply; a mismatch
                                        // sets iError 1.
                                        MD5 md5 = MD5.Create();
                                        FileStream fStream = File.OpenRead(m_oDownloadConfiguration.strClientDbFile);
                                        String strMd5 = BitConverter.ToString(md5.ComputeHash(fStream)).Replace("-", String.Empty).ToLower();
                                        fStream.Close();
                                        if (strMd5 == m_oDownloadConfiguration.strServerMd5)
                                        { m_oDownloadConfiguration.strClientMd5 = m_oDownloadConfiguration.strServerMd5 = strMd5; }
                                        else
                                        {
                                            m_oDownloadConfiguration.iError = 1;
                                            m_oDownloadConfiguration.strError = "Md5 do not match, you must download database again";
                                        }
                                        break;
                                    }
                                    // iError stays 0, so listeners see a successful end even
                                    // though no data was written.
                                    case 1:
                                    {//already sync, is OK not perfect but ok, do anything, no extra update
                                        m_oDownloadConfiguration.iError = 0;
                                        m_oDownloadConfiguration.strError = "Database is synced, no need to update it";
                                        break;
                                    }
                                    case 2:
                                    {//no resources available
                                        m_oDownloadConfiguration.iError = 2;
                                        m_oDownloadConfiguration.strError = "No resources available in the server to send configuration file";
                                        break;
                                    }
                                    case 3:
                                    {//file read error
                                        m_oDownloadConfiguration.iError = 3;
                                        m_oDownloadConfiguration.strError = "Error reading the server configuration file";
                                        break;
                                    }
                                    case 4:
                                    {//closing connection
                                        m_oDownloadConfiguration.iError = 4;
                                        m_oDownloadConfiguration.strError = "Can not finish download because server is shutdown";
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    break;
                }
                case (uint)syvelinEEveCommand.CmdQueryDbMd5:
                {
                    if (oFrame.IsScope(syvelinEProtocolDataFrameScope.Response))
                    {
                        // Stored lowercased so that the comparison after the download matches the
                        // lowercase local hash.
                        m_oDownloadConfiguration.strError = "Save Server MD5";
                        m_oDownloadConfiguration.strServerMd5 = oFrame.GetAsString();
                        m_oDownloadConfiguration.strServerMd5 = m_oDownloadConfiguration.strServerMd5.ToLower();
                    }
                    break;
                }
                default:
                {o_bInterpretFrame = false; break;}
            }
            return bRv;
        }
        #endregion MyFunctions
    }
}
