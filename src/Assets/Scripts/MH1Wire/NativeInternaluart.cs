/*
 * On Android, binds a Java-side UART class, reads the SDK version, loads the library and connects.
 * A true connect message starts SendData 0.2 s later and then every 3 s. Each poll sends three
 * query strings with first arguments 1, 2 and 3, and one real-time second later sends a further
 * command with argument 3. MsgReadData sorts incoming text into serial type 1, 2 or 3 and forwards
 * it with that type to MHSerialInterface.OnRecv. Single characters are instead collected between
 * braces and forwarded as one frame. A false connect message or an error resets the type to 0 and
 * retries Connect after 2 s.
 */
using System.Text;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MaterialUI;

public class NativeInternaluart : Singleton<NativeInternaluart>
{
	AndroidJavaClass    nu = null;
    AndroidJavaObject   context = null;
    AndroidJavaClass    unityPlayer = null;
    bool                _buffer_check = false;
    /// <summary>
    /// Holds the type of the last classified message between calls; only disconnect and error reset
    /// it to 0, so text that matches no keyword is forwarded with the previous type.
    /// </summary>
    int                 _nSerialTpye = 0;
    int                 _nAndroidSDK = 0;
    StringBuilder stringBuilder = new StringBuilder();

    // Use this for initialization
    public void StartA()
    {
        if ( Application.platform == RuntimePlatform.Android )
        {
            Debug.Log("Run NativeInternaluart");
            nu = new AndroidJavaClass("com.fentador.smt.NativeInternaluart");
            LoadLibrary();
            ComPortInit();
        }
    }

    public void LoadLibrary()
    {
        if(nu != null) 
        {
            _nAndroidSDK = nu.CallStatic<int>("GetSDKVer");
            nu.CallStatic("LoadLibrary");
        }
    }

    public void ComPortInit()
    {
        if (nu != null)
        {
            nu.CallStatic("Connect");
        }
    }

    public void MsgInitialize(string _sMsg)
    {
        Debug.Log(string.Format("internal uart init : {0}", _sMsg));
    }

    public void MsgDeviceInfo(string _sMsg)
    {
        Debug.Log(string.Format("internal device info : {0}", _sMsg));
    }

    public void MsgDeviceCount(string _sMsg)
    {
        Debug.Log(string.Format("internal device count : {0}", _sMsg));
    }

    public void MsgReadDataCount(string _sMsg)
    {
        Debug.Log(string.Format("internal data count : {0}", _sMsg));
    }

    public void SendData()
    {
        if (nu != null)
        {
            nu.CallStatic("NativeuartSend", 1, "Q\n");
            nu.CallStatic("NativeuartSend", 2, "{Q}\n");
            nu.CallStatic("NativeuartSend", 3, "S\n");
        }
       
        // The follow-up command runs in a coroutine so this call returns at once;
        // WaitForSecondsRealtime waits in real time, unaffected by Time.timeScale.
        StartCoroutine(ChangeSetting());
    }

    IEnumerator ChangeSetting()
    {
        yield return new WaitForSecondsRealtime(1.0f);
        if (nu != null)
        {
            nu.CallStatic("NativeuartSend", 3, "A80001000020\n");
        }
    }

    public void SendData(string _sData)
    {
     
        if (nu != null)
        {
            nu.CallStatic("NativeuartSend", 1, _sData);
        }
    }

    public void ResetSensorTimer()
    {
        if (nu != null)
        {
            nu.CallStatic("NativeuartSend", 1, "R\n");
        }
    }


    public void MsgDeviceConnect(string _sMsg)
    {      
        // bool.Parse throws on any text other than true or false in some letter case.
        bool _bConnect = bool.Parse(_sMsg);
        Debug.Log(string.Format("internal uart : {0}", _bConnect));

        if(_bConnect){
            if( IsInvoking("SendData") ) { CancelInvoke("SendData"); }
            InvokeRepeating("SendData", 0.2f, 3.0f );
        }
        else{
            if( IsInvoking("Connect") ) { CancelInvoke("Connect"); }
            if( IsInvoking("SendData") ) { CancelInvoke("SendData"); }
            // Connect re-runs ComPortInit, so the native connect call repeats 2 s after each
            // reported disconnect.
            Invoke("Connect", 2.0f );

            _nSerialTpye = 0;
        }
    }

    public void MsgSerlalError(string _sMsg)
    {
        if( IsInvoking("Connect") ) { CancelInvoke("Connect"); }
        if( IsInvoking("SendData") ) { CancelInvoke("SendData"); }
        // Disconnect cancels the same invokes and closes the native side; the retry is scheduled
        // only after that call, so Disconnect does not cancel it.
        Disconnect();

        _nSerialTpye = 0;
        Debug.Log(string.Format("internal uart error : {0}", _sMsg));
        if( IsInvoking("Connect") ) { CancelInvoke("Connect"); }
        Invoke("Connect", 2.0f);
    }

    public void MsgReadData(string _sMsg)
    {
        if ( Application.platform == RuntimePlatform.Android )
        {
            // Text longer than one character is handled as a whole message; a single character, or
            // an empty string, goes to ReadData for brace framing.
            if(_sMsg.Length > 1){

            // The first group is tested before the second because Contains matches substrings;
            // "ERR" contains "R", so testing the second group first would make it type 2 instead
            // of 1.
            if( _sMsg.Contains("DEV") || _sMsg.Contains("KEY") || _sMsg.Contains("E1") || _sMsg.Contains("ERR") || _sMsg.Contains("HC") || 
                _sMsg.Contains("EC") || _sMsg.Contains("C1") || _sMsg.Contains("RESET") || _sMsg.Contains("TEMPER") ){
                _nSerialTpye = 1;
            }else if(_sMsg.Contains("ARCADE") ||  _sMsg.Contains("U") || _sMsg.Contains("D") || _sMsg.Contains("L") || _sMsg.Contains("R") ||
                     _sMsg.Contains("M") ||  _sMsg.Contains("S") || _sMsg.Contains("NUM_3") ){     
                _nSerialTpye = 2;
            }

            // This test is not chained with else, so text containing any of these, e.g. "id", ends
            // as type 3 even after matching an earlier group.
            if(_sMsg.Contains("cmd") || _sMsg.Contains("ExTarget") || _sMsg.Contains("rand") || _sMsg.Contains("id") || _sMsg.Contains("sens")){
                _nSerialTpye = 3;
            }

            Singleton<MHSerialInterface>.Instance.OnRecv(_sMsg, _nSerialTpye);
            return;
            }
        
            else{
                ReadData(_sMsg);
            }
        }
    }

    private void ReadData(string _char)
    {
        // A '{' turns buffering on; characters that arrive while buffering is off are dropped.
        if (_char.Equals("{"))
        {
            _buffer_check = true;
            stringBuilder.Append(_char);
            return;
        }
        else if (_char.Equals("}"))
        {
            // On '}' the frame, braces included, is taken and the builder cleared; "{", "D", "E",
            // "V", "}" gives "{DEV}" and type 1.
            _buffer_check = false;
            stringBuilder.Append(_char);
            string _data = stringBuilder.ToString();
            stringBuilder.Clear();

            
            if ( Application.platform == RuntimePlatform.Android ){
                if( _data.Contains("DEV") ){
                    _nSerialTpye = 1;
                }else if(_data.Contains("ARCADE")){
                    _nSerialTpye = 2;
                }else if(_data.Contains("ExTarget")){
                    _nSerialTpye = 3;
                }

                Singleton<MHSerialInterface>.Instance.OnRecv(_data, _nSerialTpye);
            }
        }
        else
        {
            if (_buffer_check)
            { 
                stringBuilder.Append(_char);
            }
        }
    }
    
    
    public void Connect()
    {
        ComPortInit();
    }

    public void Disconnect()
    {
        // The pending retry and polling are cancelled first so neither reopens the port after it
        // is closed.
        if( IsInvoking("Connect") ) { CancelInvoke("Connect"); }
        if( IsInvoking("SendData") ) { CancelInvoke("SendData"); }
        
        if (nu != null)
        {
            nu.CallStatic("NativeuartDisconnect");
        }
    }

    public void FullScreenCheck()
    {
        if (nu != null)
        {
            nu.CallStatic("FullScreenModeCheckCilck");
        }
    }

    internal void AppQuit()
    {
        if (nu != null)
        {
            nu.CallStatic("AppQuit");
        }
    }
}
