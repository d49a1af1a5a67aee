/*
 * A Unity component that owns a syvelinEdenDriver. It starts and stops the driver with the host,
 * port and credentials set on the component. On each frame it takes up to MaxMessagePerUpdate
 * events from the driver and passes each one, by its type, to the matching optional delegate.
 */
using System;
using UnityEngine;

public class syvelinEdenUnityClient : MonoBehaviour 
{
    #region Variables
    eve.syvelinEdenDriver m_oDriver;

    /// <summary>
    /// Public fields can be edited in the Unity inspector; EdenStart reads their values at the
    /// moment it is called.
    /// </summary>
    public String Host = "192.168.1.100";
    public ushort Port = 18000;
    public String User = "admin";
    public String Password = "password";

    /*Eden CallBacks*/
    private OnReadyPtr m_onReadyCallBack = null;
    private OnConnectionPtr m_onConnectionCallBack = null;
    private OnAuthenticationPtr m_onAuthenticationCallBack = null;
    private OnDataPtr m_onDataCallBack = null;
    #endregion Variables
    #region PublicVariables
    /// <summary>
    /// Limits the events handled per frame; with 5, twelve waiting events take three frames (5, 5
    /// and 2). A value of 0 still lets one event through, since the counter is checked after it is
    /// incremented.
    /// </summary>
    public ushort MaxMessagePerUpdate = 5; //to do not bloke unity if te eden client send to many message
    public eve.syvelinEdenDriver driver
    {get{return m_oDriver;}}
    #endregion PublicVariables
    #region Delegates
    public delegate void OnReadyPtr(eve.syvelinEdenEventReady oReady);
    public delegate void OnConnectionPtr(eve.syvelinEdenEventConnection oConnection);
    public delegate void OnAuthenticationPtr(eve.syvelinEdenEventAuthentication oAuthentication);
    public delegate void OnDataPtr(eve.syvelinEdenEventData oData);
    #endregion Delegates
    #region CallBacks
    public OnReadyPtr edenOnReadyCallBack {get {return m_onReadyCallBack;} set {m_onReadyCallBack = value;}}
    public OnConnectionPtr edenOnConnectionCallBack {get {return m_onConnectionCallBack;} set {m_onConnectionCallBack = value;}}
    public OnAuthenticationPtr edenOnAuthenticationCallBack {get {return m_onAuthenticationCallBack;} set {m_onAuthenticationCallBack = value;}}
    public OnDataPtr edenOnDataCallBack {get {return m_onDataCallBack;} set {m_onDataCallBack = value;}}
    #endregion CallBacks
    #region PublicFunctions
    /// <summary>
    /// m_oDriver is created in Awake, so this must not be called before Awake has run.
    /// </summary>
    public void EdenStart()
    { m_oDriver.Start(Host,Port,User,Password); }
    public void EdenStop()
    { m_oDriver.Stop();}
    #endregion PublicFunctions
    #region UnityEvents
    // Use this for initialization
    void Awake()
    {m_oDriver = new eve.syvelinEdenDriver();}

    void Start(){}

    // Update is called once per frame
    void Update() 
    {
        //need to limit the queue, since web ui can send to many events per second (yaw)
        //and it can lock the unity
        ushort iMessages = 0;

        // Each event is taken out of the driver's queue before dispatch, so an event with no
        // delegate set is dropped.
        eve.syvelinEdenEvent oEvent = m_oDriver.GetNextEvent();

        while (oEvent != null)
        {
            switch (oEvent.eType)
            {
                case eve.syvelinEdenEvent.EType.Data:
                {
                    // The as cast yields null if the event object is not of the expected class.
                    if (m_onDataCallBack != null)
                        m_onDataCallBack(oEvent as eve.syvelinEdenEventData);
                    break;
                }
                case eve.syvelinEdenEvent.EType.Connetion:
                {
                    if (m_onConnectionCallBack != null)
                        m_onConnectionCallBack(oEvent as eve.syvelinEdenEventConnection);
                    break;
                }
                case eve.syvelinEdenEvent.EType.Authentication:
                {
                    if (m_onAuthenticationCallBack != null)
                        m_onAuthenticationCallBack(oEvent as eve.syvelinEdenEventAuthentication);
                    break;
                }
                case eve.syvelinEdenEvent.EType.Ready:
                {
                    if (m_onReadyCallBack != null)
                        m_onReadyCallBack(oEvent as eve.syvelinEdenEventReady);
                    break;
                }
            }
            // Events of a type not listed above also count toward the per-frame limit.
            iMessages++;
            if (iMessages >= MaxMessagePerUpdate)
            {break;}
            oEvent = m_oDriver.GetNextEvent();
        }
    }
	/// <summary>
	/// Stops the driver when the application quits, so its links are not left open.
	/// </summary>
	private void OnApplicationQuit()
	{m_oDriver.Stop();}
    #endregion UnityEvents

}
