/*
 * On Android, binds to a Java-side class through Unity's Android bridge, initializes it and asks
 * it to connect; the Msg methods take its string status messages and log them. A true connect
 * message starts polling: SendData fires after 3 s and then every 10 s to request a read. The
 * read's reply arrives in MsgReadData and is stored as a temperature in MHSerialMsgSensor.temp. A
 * false connect message or an error stops the polling and schedules Connect again 5 s later, so
 * the cycle repeats until the application quits.
 */
using System;
using System.Text;
using DG.Tweening;
using UnityEngine;

public class GPIO1Wire : MonoBehaviour {
    AndroidJavaClass    nu = null;
    AndroidJavaObject   context = null;
    AndroidJavaClass    unityPlayer = null;
    bool                _buffer_check = false;
    StringBuilder       stringBuilder = new StringBuilder();

    // Use this for initialization
    public void Start () {
        Debug.Log("Run GPIO1Wire");
        // Only Android creates the Java class; elsewhere it stays null, so every native call below
        // is skipped by its null check.
        if ( Application.platform == RuntimePlatform.Android )
        {
            StartA();   
        }
    }
    private void OnApplicationQuit() {
        // Polling is stopped before the native side is told to quit, so no scheduled read fires
        // after the quit call.
        CancelInvoke("SendData");
        
        if (nu != null)
        {
            nu.CallStatic("AppQuit");
        }
    }
    
    public void StartA()
    {
        nu = new AndroidJavaClass("com.fentador.smt.GPIO1Wire");
        GPIO1WireInit();
        Connect();
    }

    public void GPIO1WireInit()
    {
        if (nu != null)
        {
            nu.CallStatic("initialize");
        }
    }

    public void SendData()
    {
        if (nu != null)
        {
            nu.CallStatic("Read1Wire");
        }
    }

    public void MsgInitialize(string _sMsg)
    {
        Debug.Log(string.Format("gpio1wire uart init: {0}", _sMsg));
    }

    public void MsgDeviceInfo(string _sMsg)
    {
        Debug.Log(string.Format("gpio1wire uart device info: {0}", _sMsg));
    }

    public void MsgDeviceCount(string _sMsg)
    {
        Debug.Log(string.Format("gpio1wire uart device count: {0}", _sMsg));
    }

    public void MsgReadDataCount(string _sMsg)
    {
        Debug.Log(string.Format("gpio1wire uart data count: {0}", _sMsg));
    }

    public void MsgDeviceConnect(string _sMsg)
    {
        // bool.Parse accepts "true" or "false" in any letter case; any other text throws, and that
        // exception is not caught here.
        bool _bConnect = bool.Parse(_sMsg);
        Debug.Log(string.Format("gpio1wire uart : {0}", _bConnect));

        if(_bConnect){
            // Cancelling first keeps a single repeating poll when a connect message arrives more
            // than once.
            if( IsInvoking("SendData") ) { CancelInvoke("SendData"); }
            InvokeRepeating("SendData", 3.0f, 10.0f );
        }
        else{
            if( IsInvoking("Connect") ) { CancelInvoke("Connect"); }
            if( IsInvoking("SendData") ) { CancelInvoke("SendData"); }
            Invoke("Connect", 5.0f );
        }
    }
    
    
    public void Msg1WireError(string _sMsg)
    {
        if( IsInvoking("Connect") ) { CancelInvoke("Connect"); }
        if( IsInvoking("SendData") ) { CancelInvoke("SendData"); }
        Disconnect();
        
        Debug.Log(string.Format("gpio1wire uart error: {0}", _sMsg));
        if( IsInvoking("Connect") ) { CancelInvoke("Connect"); }
        Invoke("Connect", 5.0f);
    }

    public void MsgReadData(string _sMsg)
    {
        Debug.Log(string.Format("gpio1wire uart read data: {0}", _sMsg));
        try{
            // The reply is scaled by 0.001, so "23500" becomes 23.5; non-numeric text throws,
            // which is logged and leaves the stored temperature unchanged.
            float _temp = (float.Parse(_sMsg) * 0.001f);
            MHSerialMsgSensor.temp = _temp;
            Debug.Log(_temp);
            Debug.Log("Save : " + MHSerialMsgSensor.temp.ToString());
        }catch(Exception e){
            Debug.LogError(e);
        }
    }

    public void Connect()
    {
        if (nu != null)
        {
            nu.CallStatic("Connect");
        }
    }

    public void Disconnect()
    {
        CancelInvoke("SendData");

        if (nu != null)
        {
            nu.CallStatic("Disconnect");
        }
    }
    
}
