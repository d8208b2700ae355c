/*
 * Connects serial devices to the game and hands their input to the main thread. StartA creates the
 * queues and an MHSerial, registers OnRecv, and starts the coroutines. CoProcOpen opens free ports
 * one at a time at 115200 baud, sends a query, and waits up to about 3 s for OnRecv to mark the
 * reply as a sensor ("DEV"), a keypad ("ARCADE") or a reject. On the polling thread, OnRecv turns
 * sensor messages into positions and keypad messages into key strings and queues them.
 * CoProcSensor and CoProcKeypad each take at most one item per frame and pass it to the registered
 * touch or keypad callback. StartA must run before the other methods, since they use m_serial and
 * the queues.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Net.Json;
using System.IO.Ports;

public class MHSerialInterface : Singleton<MHSerialInterface>
{
    public delegate void OnCallbackTouch(float x, float y, bool ismouse);
    public delegate void OnCallbackKeypad(string keys);
    public delegate void OnCallbackError(int code);
    public delegate void OnCallbackJson(JsonObject json);

    /// <summary>
    /// Set false by Release and by DisconnectCheck when the sensor's port fails.
    /// </summary>
    public bool bIsConnectSensor = false;

    public bool bIsConnectKeypad = false;

    /// <summary>
    /// Static, so it lasts across Release. It becomes true when the sensor sends its key message,
    /// and until then both OnRecv overloads may send "S\n" to the sensor.
    /// </summary>
    public static bool bIsSeriaPort = false;

    /// <summary>
    /// Holds the first value of the sensor's key message.
    /// </summary>
    public static string strMachineID = "";

    public static string userID = "";

    public struct SRecvSensor
    {
        public float
            x,
            y;
    }

    public struct SRecvKeypad
    {
        public string keys;
    }

    public struct SRecvError
    {
        public int ErrorCode;
    }

    public struct SRecvJson
    {
        public JsonObject json;
    }

    private MHSerial m_serial = null;

    private event OnCallbackTouch CallbackTouchEnded = null;
    private event OnCallbackKeypad CallbackKeypadBegan = null;
    private event OnCallbackError CallbackErrorEnded = null;
    private event OnCallbackJson CallbackJson = null;

    /// <summary>
    /// Filled on the polling thread by OnRecv and emptied on the main thread by CoProcSensor. Both
    /// sides lock the queue object itself.
    /// </summary>
    private Queue<SRecvSensor> m_listRecvSensor = null;
    private Queue<SRecvKeypad> m_listRecvKeypad = null;

    private Queue<SRecvError> m_listRecvError = null;

    private Queue<SRecvJson> m_listRecvJson = null;

    /// <summary>
    /// The step in CoProcOpen: Open scans and opens a port, CheckPort sends the query, CheckingPort
    /// waits for the answer and then goes back to Open, and End stops the coroutine.
    /// </summary>
    private ENUM_SERIAL_OPEN m_eStepOpen = ENUM_SERIAL_OPEN.Open;

    /// <summary>
    /// While false, CoProcOpen stays in the Open step and scans for no ports.
    /// </summary>
    private bool m_bActive = false;

    /// <summary>
    /// The queues are created before MHSerial, so its thread never finds a null queue when the
    /// callback runs. The math config is applied first, from the Warning instance's JSON.
    /// </summary>
    public void StartA()
    {
        Singleton<NewMath>.Instance.SetMathConfig(SingletonA<Warning>.Instance.m_json);

        m_listRecvSensor = new Queue<SRecvSensor>();
        m_listRecvKeypad = new Queue<SRecvKeypad>();
        m_listRecvError = new Queue<SRecvError>();
        m_listRecvJson = new Queue<SRecvJson>();

        m_bActive = true;
        m_serial = new MHSerial();
        m_serial.SetCallbackRecv( OnRecv );

        StartCoroutine(CoProcOpen());
        StartCoroutine(CoProcArcadeCheckSerial());
        StartCoroutine(CoProcSensor());
        StartCoroutine(CoProcKeypad());
    }

    /// <summary>
    /// Stopping coroutines first keeps CoProcOpen from touching m_serial after it is released.
    /// m_serial.Release waits for the polling thread to end, so OnRecv cannot run after the queues
    /// are set to null.
    /// </summary>
    public void Release( )
    {
        StopAllCoroutines();   // StartA 가 다시 시작한다
        m_bActive = false;
        m_eStepOpen = ENUM_SERIAL_OPEN.End;
        if (m_serial != null)
        {
            m_serial.Release();
            m_serial = null;
        }
        if (m_listRecvSensor != null)
        {
            m_listRecvSensor.Clear();
            m_listRecvSensor = null;
        }
        if (m_listRecvKeypad != null)
        {
            m_listRecvKeypad.Clear();
            m_listRecvKeypad = null;
        }

        bIsConnectSensor = false;
        bIsConnectKeypad = false;
    }

    /// <summary>
    /// This setter and the three that follow each replace the previous handler.
    /// </summary>
    public void SetCallbackTouchEnded(OnCallbackTouch callback)
    {
        CallbackTouchEnded = callback;
    }

    public void SetCallbackKeypadBegan(OnCallbackKeypad callback)
    {
        CallbackKeypadBegan = callback;
    }

    public void SetCallbackErrorCode(OnCallbackError callback)
    {
        CallbackErrorEnded = callback;
    }

    public void SetCallbackJsonData(OnCallbackJson callback)
    {
        CallbackJson = callback;
    }

    /// <summary>
    /// True only when the newest port marked with this type is open, not closing and has passed
    /// identification.
    /// </summary>
    public bool IsActive( ENUM_SERIAL_TYPE type )
    {
        return m_serial.IsActive((int)type);
    }

    /// <summary>
    /// Passing false marks every port for closing and keeps CoProcOpen from opening new ones.
    /// Passing true lets scanning start again.
    /// </summary>
    public void SetActive( bool bFlag )
    {
        m_bActive = bFlag;
        if (!m_bActive)
        {
            m_serial.CloseAll();
        }
    }

    IEnumerator CoProcOpen()
    {
        int baudRate = 115200;
        float fTimeOutCheckingPort = 0.0f;
        string strPortName = null;
        while (true)
        {
            yield return null;
            if (ENUM_SERIAL_OPEN.Open == m_eStepOpen)
            {
                if (m_bActive)
                {
                    strPortName = null;

                    var ports = System.IO.Ports.SerialPort.GetPortNames();
                    // Picks the first port other than COM1 that is not already open. With COM1,
                    // COM3 and COM4 present and COM3 open, COM4 is chosen. If every candidate is
                    // open, strPortName keeps the last one, and Open then fails on it and retries
                    // after 1 s.
                    foreach (var port in ports)
                    {
                        if (0 != port.CompareTo("COM1"))
                        {
                            strPortName = port;
                            if (-1 == m_serial.Find(strPortName))
                            {
                                break;
                            }
                        }
                    }

                    // No port other than COM1 exists, so it waits 3 s before scanning again.
                    if (strPortName == null)
                    {
                        yield return new WaitForSeconds(3.0f);
                        continue;
                    }
                    if (!m_serial.Open(strPortName, baudRate))
                    {
                        yield return new WaitForSeconds(1.0f);
                        continue;
                    }

                    m_eStepOpen = ENUM_SERIAL_OPEN.CheckPort;
                }
            }
            else if (ENUM_SERIAL_OPEN.CheckPort == m_eStepOpen)
            {
                // Sends the query in two forms one frame apart. The answer reaches OnRecv on the
                // polling thread, which sets the port's check state.
                m_serial.Write(strPortName, "Q\n");
                yield return null;
                m_serial.Write(strPortName, "{Q}\n");
                yield return null;

                // Marks when the 3 s wait for an answer starts.
                fTimeOutCheckingPort = Time.time;
                m_eStepOpen = ENUM_SERIAL_OPEN.CheckingPort;
            }
            else if (ENUM_SERIAL_OPEN.CheckingPort == m_eStepOpen)
            {
                // -1 means OnRecv rejected the reply or the entry is already gone after a read
                // error, and either way the port is closed and scanning starts again. 1 means the
                // port was identified and stays open while the next port is looked for. 0 keeps
                // waiting; for example, with no answer after 3.2 s the port is closed.
                int nCheckPort = m_serial.GetCheckPort(strPortName);
                if (-1 == nCheckPort)
                {
                    m_serial.ClosePort(strPortName);
                    m_eStepOpen = ENUM_SERIAL_OPEN.Open;
                    yield return new WaitForSeconds(1.0f);
                }
                else if (1 == nCheckPort)
                {
                    m_eStepOpen = ENUM_SERIAL_OPEN.Open;
                    yield return new WaitForSeconds(1.0f);
                }
                else if (3.0f < (Time.time - fTimeOutCheckingPort))
                {
                    m_serial.ClosePort(strPortName);
                    m_eStepOpen = ENUM_SERIAL_OPEN.Open;
                    Debug.LogError("CheckingPort timeout");
                }
            }
            else if (ENUM_SERIAL_OPEN.End == m_eStepOpen)
            {
                break;
            }
        }
        // Reached only after the End step breaks the loop.
        m_eStepOpen = ENUM_SERIAL_OPEN.None;
    }

    /// <summary>
    /// Runs on MHSerial's polling thread. The first message from a port that is not yet identified
    /// sets its role, and that message is not handled any further. A port with neither marker gets
    /// -1, and CoProcOpen then closes it. The identified port names are kept for SendData.
    /// </summary>
    public void OnRecv( string msg, SSerial serial )
    {
        if (0 == serial.nCheckPort)
        {
            if (msg.Contains("DEV"))
            {
                serial.nCheckPort = 1;
                serial.nId = (int)ENUM_SERIAL_TYPE.Sensor;
                strSensorName = serial.strPortName;
                if (!bIsSeriaPort)
                {
                    // Sends "S\n" right after the sensor is identified, unless a key message has
                    // already set bIsSeriaPort.
                    SendData((int)ENUM_SERIAL_TYPE.Sensor, "S\n");
                }
                Debug.LogError("OnRecv sensor");
            }
            else if (msg.Contains("ARCADE"))
            {
                serial.nCheckPort = 1;
                serial.nId = (int)ENUM_SERIAL_TYPE.Keypad;
                strArcadeName = serial.strPortName;
                Debug.LogError("OnRecv keypad");
            }
            else
            {
                serial.nCheckPort = -1;
                Debug.LogError("OnRecv fail : " + msg);
            }
        }
        else if ((int)ENUM_SERIAL_TYPE.Sensor == serial.nId)
        {
            // A null from Validate drops the message. E1, ERR, key, reset-code and hit-count
            // messages are each used up in that order, and only the rest are read as positions.
            var json = MHSerialMsgSensor.Validate(msg);
            if (null == json)
                return;

            if (MHSerialMsgSensor.IsE1(json))
            {
                // Only for device versions below 424 is the error also counted in MHLogManager.
                if (MHSerialMsgSensor.nDevVer < 424)
                {
                    MHLogManager.AddError();
                }
                return;
            }

            if (MHSerialMsgSensor.IsERR(json))
            {
                return;
            }

            if (MHSerialMsgSensor.IsKey(json))
            {
                strMachineID = MHSerialMsgSensor.GetValue(json, 0);
                bIsSeriaPort = true;
                return;
            }

            if (MHSerialMsgSensor.IsResetCode(json))
                return;
            if (MHSerialMsgSensor.IsHitCount(json))
                return;
            // Called for its side effect. Its return value is not used.
            MHSerialMsgSensor.GetTemp(json);
            var xy = MHSerialMsgSensor.ToPosition(json);
            if (null == xy)
                return;

            SRecvSensor recv;
            recv.x = (float)xy[0];
            recv.y = (float)xy[1];
            // Locks the same queue object that CoProcSensor locks while it takes items out.
            lock (m_listRecvSensor)
            {
                m_listRecvSensor.Enqueue(recv);
            }
            // For device versions below 424 each position is also counted as a detection, and
            // every position message is logged.
            if (MHSerialMsgSensor.nDevVer < 424)
            {
                MHLogManager.AddDetection();
            }
            MHLogManager.AddLog(msg);
        }
        else if ((int)ENUM_SERIAL_TYPE.Keypad == serial.nId)
        {
            // Validate may change the text. Messages that still contain "ARCADE", like the
            // identification reply, are dropped and never reach the keypad callback.
            msg = MHSerialMsgKeypad.Validate(msg);
            if (null == msg)
                return;
            if (msg.Contains("ARCADE"))
                return;
            SRecvKeypad recv;
            recv.keys = msg;
            lock (m_listRecvKeypad)
            {
                m_listRecvKeypad.Enqueue(recv);
            }
        }
    }

    /// <summary>
    /// Takes the device type directly as an int, so there is no identification step. Every valid
    /// sensor message sends "S\n" through NativeInternaluart until a key message sets bIsSeriaPort,
    /// and "DEV" messages are skipped.
    /// </summary>
    public void OnRecv(string msg, int serial)
    {
        if ((int)ENUM_SERIAL_TYPE.Sensor == serial)
        {
            var json = MHSerialMsgSensor.Validate(msg);
            if (null == json)
                return;

            if (!bIsSeriaPort)
            {
                Singleton<NativeInternaluart>.Instance.SendData("S\n");
            }

            if (MHSerialMsgSensor.IsDev(json))
                return;
            if (MHSerialMsgSensor.IsE1(json))
            {
                if (MHSerialMsgSensor.nDevVer < 424)
                {
                    MHLogManager.AddError();
                }
                return;
            }
            if (MHSerialMsgSensor.IsERR(json))
            {
                return;
            }
            if (MHSerialMsgSensor.IsKey(json))
            {
                strMachineID = MHSerialMsgSensor.GetValue(json, 0);
                bIsSeriaPort = true;
                return;
            }
            if (MHSerialMsgSensor.IsResetCode(json))
                return;
            if (MHSerialMsgSensor.IsHitCount(json))
                return;
            MHSerialMsgSensor.GetTemp(json);
            var xy = MHSerialMsgSensor.ToPosition(json);
            if (null == xy)
                return;

            SRecvSensor recv;
            recv.x = (float)xy[0];
            recv.y = (float)xy[1];
            m_listRecvSensor.Enqueue(recv);
            if (MHSerialMsgSensor.nDevVer < 424)
            {
                MHLogManager.AddDetection();
            }
            MHLogManager.AddLog(msg);
        }
        else if ((int)ENUM_SERIAL_TYPE.Keypad == serial)
        {
            msg = MHSerialMsgKeypad.Validate(msg);
            if (null == msg)
                return;
            if (msg.Contains("ARCADE"))
                return;
            SRecvKeypad recv;
            recv.keys = msg;
            m_listRecvKeypad.Enqueue(recv);
        }
    }

    /// <summary>
    /// Takes at most one position per frame. The continue inside the lock releases it and goes back
    /// to the yield. The callback runs outside the lock, and always with ismouse false.
    /// </summary>
    IEnumerator CoProcSensor()
    {
        while (true)
        {
            yield return null;
            // The queue is null before StartA creates it and after Release.
            if (null == m_listRecvSensor)
                continue;
            SRecvSensor recv;
            lock (m_listRecvSensor)
            {
                if (0 == m_listRecvSensor.Count)
                    continue;
                recv = m_listRecvSensor.Dequeue();
            }
            if (CallbackTouchEnded != null)
                CallbackTouchEnded(recv.x, recv.y , false);
        }
    }

    /// <summary>
    /// Works the same way as CoProcSensor, but for key strings and the keypad callback.
    /// </summary>
    IEnumerator CoProcKeypad()
    {
        while (true)
        {
            yield return null;
            if (null == m_listRecvKeypad)
                continue;
            SRecvKeypad recv;
            lock (m_listRecvKeypad)
            {
                if (0 == m_listRecvKeypad.Count)
                    continue;
                recv = m_listRecvKeypad.Dequeue();
            }
            if (CallbackKeypadBegan != null)
                CallbackKeypadBegan(recv.keys);
        }
    }

    /// <summary>
    /// Maps the type to the port name remembered when that port was identified. Before
    /// identification the name is null, which matches no entry, so nothing is sent. Other type
    /// values are ignored.
    /// </summary>
    public void SendData( int i, string data )
    {
        if ((int)ENUM_SERIAL_TYPE.Sensor == i)
        {
            m_serial.Write(strSensorName, data);
        }
        else if ((int)ENUM_SERIAL_TYPE.Keypad == i)
        {
            m_serial.Write(strArcadeName, data);
        }
    }

    /// <summary>
    /// Set in OnRecv when a port is identified and never cleared in this class.
    /// </summary>
    private string strSensorName = null;
    private string strArcadeName = null;

    /// <summary>
    /// Once a keypad port is known, sends "{Q}\n" to it every 2 s.
    /// </summary>
    IEnumerator CoProcArcadeCheckSerial()
    {
        var wait = new WaitForSeconds(2.0f);
        while (true)
        {
            if (strArcadeName != null)
            {
                SendData((int)ENUM_SERIAL_TYPE.Keypad, "{Q}\n");
            }
            yield return wait;
        }
    }

    /// <summary>
    /// 연결확인
    /// </summary>
    public void DisconnectCheck( string port )
    {
        // Called from MHSerial's polling thread when reading a port throws. The sensor name is
        // checked first, and only the matching flag is cleared while the stored name stays.
        if (strSensorName != null && strSensorName.Equals(port))
        {
            Debug.Log("sensor error");
            bIsConnectSensor = false;
        }
        else if (strArcadeName != null && strArcadeName.Equals(port))
        {
            Debug.Log("arcade error");
            bIsConnectKeypad = false;
        }
    }

}
