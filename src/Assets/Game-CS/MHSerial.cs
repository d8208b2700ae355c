/*
 * Keeps a list of serial ports and polls them on one background thread, reading one byte per port
 * per pass and handing each text message that ends with '}' to one registered callback. Open adds
 * a port under its name with id -1 and check state 0, and callers later set the id and check state
 * to mark what the port is. Closing is deferred: Close and the methods built on it only mark an
 * entry, and the polling thread closes, disposes and removes it on a later pass. The list is
 * shared between callers and the polling thread under _lock. Release stops the loop and waits,
 * after which the thread closes every remaining port and empties the list.
 */
using UnityEngine;
using System.IO.Ports;
using System;
using System.Threading;
using System.Net.Json;

public class MHSerial
{
    /// <summary>
    /// The receive callback runs on the polling thread, not Unity's main thread, and gets the
    /// cleaned message text and the entry it came from.
    /// </summary>
    public delegate void OnCallbackRecv( string msg , SSerial serial );
    public delegate void OnCallbackSerial( int nByte );

    private Thread m_thread = null;

    /// <summary>
    /// Holds one handler at a time because SetCallbackRecv assigns rather than adds. While it is
    /// null, completed messages are dropped, but the buffer is still reset at each '}'.
    /// </summary>
    private event OnCallbackRecv CallbackRecv = null;
    
    /// <summary>
    /// Guards m_listSerial, which callers and the polling thread both read and change.
    /// </summary>
    private object _lock = new object();

    /// <summary>
    /// Checked by Run at the top of each pass. Release clears it to end the loop.
    /// </summary>
    private bool m_bRunThread = true;

    /// <summary>
    /// Entries in the order they were opened. Every lookup scans from the end, so when two entries
    /// share an id the newest one wins.
    /// </summary>
    private BetterList<SSerial> m_listSerial = new BetterList<SSerial>();

    /// <summary>
    /// The polling thread starts at once, before any callback can be set. Messages completed before
    /// SetCallbackRecv are dropped.
    /// </summary>
    public MHSerial()
    {
        m_bRunThread = true;

        m_thread = new Thread(new ThreadStart(Run));
        m_thread.Start();
    }

    /// <summary>
    /// Blocks in Join until Run returns, so once this returns every port has been closed and the
    /// list emptied. Calling it from inside the receive callback would make the polling thread wait
    /// on itself.
    /// </summary>
    public void Release()
    {
        m_bRunThread = false;
        m_thread.Join();
    }

    public void SetCallbackRecv(OnCallbackRecv callback)
    {
        CallbackRecv = callback;
    }

    /// <summary>
    /// Writes every entry's id and port name, newest first, then a separator line, all through the
    /// error log.
    /// </summary>
    public void Log()
    {
        for (int i = m_listSerial.size - 1; i >= 0; i--)
        {
            var serial = m_listSerial[i];
            Debug.LogError("nid : " + serial.nId + ", portname : " + serial.strPortName);
        }
        Debug.LogError("-------------------------------------------------------------");
    }

    /// <summary>
    /// Changes only the newest entry with this id. If no entry matches, nothing happens.
    /// </summary>
    public void SetCheckPort( int nId , int nCheckPort )
    {
        for (int i = m_listSerial.size - 1; i >= 0; i--)
        {
            var serial = m_listSerial[i];
            if (serial.nId == nId)
            {
                serial.nCheckPort = nCheckPort;
                break;
            }
        }
    }

    /// <summary>
    /// Returns -1 when no entry has this id, which a caller cannot tell apart from a stored check
    /// state of -1.
    /// </summary>
    public int GetCheckPort( int nId )
    {
        for (int i = m_listSerial.size - 1; i >= 0; i--)
        {
            var serial = m_listSerial[i];
            if (serial.nId == nId)
            {
                return serial.nCheckPort;
            }
        }
        return -1;
    }
    /// <summary>
    /// Names are matched with string.CompareTo, which compares by the current culture. A missing
    /// name gives -1.
    /// </summary>
    public int GetCheckPort( string portName )
    {
        lock (_lock)
        {
            for (int i = m_listSerial.size - 1; i >= 0; i--)
            {
                var serial = m_listSerial[i];
                if (0 == serial.strPortName.CompareTo(portName))
                {
                    return serial.nCheckPort;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Looks only at the newest entry with this id: the break stops the search even when that entry
    /// is inactive. It is active only when it is not marked for closing and its check state is 1.
    /// </summary>
    public bool IsActive( int nId )
    {
        lock (_lock)
        {
            for (int i = m_listSerial.size - 1; i >= 0; i--)
            {
                var serial = m_listSerial[i];
                if (serial.nId == nId)
                {
                    if (!serial.bClosing && 1 == serial.nCheckPort)
                        return true;
                    break;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The index stays valid only while _lock is held, because the polling thread may remove
    /// entries and shift the later ones.
    /// </summary>
    public int Find( int nId )
    {
        lock (_lock)
        {
            for (int i = m_listSerial.size - 1; i >= 0; i--)
            {
                if (m_listSerial[i].nId == nId)
                    return i;
            }
        }
        return -1;
    }

    public int Find(string strPortName)
    {
        lock (_lock)
        {
            for (int i = m_listSerial.size - 1; i >= 0; i--)
            {
                var serial = m_listSerial[i];
                if (0 == serial.strPortName.CompareTo(strPortName))
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Only marks the entry, and the polling thread does the real close. The index is not
    /// range-checked.
    /// </summary>
    public void Close(int i)
    {
        m_listSerial[i].bClosing = true;
    }

    public void CloseAll()
    {
        lock (_lock)
        {
            for (int i = m_listSerial.size - 1; i >= 0; i--)
            {
                Close(i);
            }
        }
    }

    /// <summary>
    /// Find takes _lock again, which works because lock is re-entrant for the thread that holds it.
    /// Holding the lock across both calls stops the index from shifting before Close uses it.
    /// </summary>
    public void ClosePort( string portName )
    {
        lock (_lock)
        {
            int nn = Find(portName);
            if (0 > nn)
                return;
            Close(nn);
        }
    }

    /// <summary>
    /// Fails for a null name and for a name already listed, including one marked for closing but
    /// not yet removed. The port is opened before it is added, so any exception leaves the list
    /// unchanged and returns false.
    /// </summary>
    public bool Open(string strPortName, int baudRate, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One)
    {
        if (strPortName == null)
            return false;
        if (0 <= Find(strPortName))
            return false;

        try
        {
            var serial = new SSerial();
            // An id of -1 and a check state of 0 mean the port is not yet identified. The receive
            // callback sets both once the device answers.
            serial.nId = -1;
            serial.nCheckPort = 0;
            serial.strPortName = strPortName;
            // The \\.\ prefix is the Windows device path form, which port names above COM9 need.
            serial.strRePortName = string.Format(@"\\.\{0}", strPortName);
            serial.serialPort = new System.IO.Ports.SerialPort(serial.strRePortName, baudRate, parity, dataBits, stopBits);
            serial.serialPort.Open();
            serial.baudRate = baudRate;
            serial.parity = parity;
            serial.dataBits = dataBits;
            serial.stopBits = stopBits;

            lock (_lock)
            {
                m_listSerial.Add(serial);
            }
            return true;
        }
        catch (Exception)
        {

        }
        return false;
    }

    /// <summary>
    /// Does nothing for a null command or for a port that is unknown, marked for closing or not
    /// open. The write happens under _lock, so the polling thread cannot dispose the port in the
    /// middle of it. Exceptions from Write reach the caller.
    /// </summary>
    public void Write( string portName, string cmd)
    {
        if (cmd == null)
            return;
        lock (_lock)
        {
            int nn = Find(portName);
            if (0 > nn)
                return;
            var serial = m_listSerial[nn];
            if (serial.bClosing)
                return;
            if (!serial.serialPort.IsOpen)
                return;

            serial.serialPort.Write(cmd);
        }
    }

    /// <summary>
    /// Each outer pass walks the list from the end to the start, handling at most one byte per
    /// port. Walking backward lets RemoveAt(n) drop an entry without moving the entries still to be
    /// visited. Nothing in the loop sleeps, so it runs without pause.
    /// </summary>
    private void Run()
    {
        int n = 0 ;
        int c = 0 ;
        var parser = new JsonTextParser();
        SSerial Serial;

        while (m_bRunThread)
        {
            lock (_lock)
            {
                // The size is read once per pass, so entries added during the pass wait until the
                // next one.
                n = m_listSerial.size;
            }
            
            // The decrement comes first, so n = 3 visits entries 2, 1 and 0 and then stops.
            while(0 <= --n)
            {
                lock (_lock)
                {
                    Serial = m_listSerial[n];
                }

                try
                {
                    if (Serial.bClosing)
                    {
                        lock (_lock)
                        {
                            if (Serial.serialPort != null)
                            {
                                Serial.serialPort.Close();
                                Serial.serialPort.Dispose();
                                Serial.serialPort = null;
                            }
                            m_listSerial.RemoveAt(n);
                        }
                        continue;
                    }

                    if (!Serial.serialPort.IsOpen)
                        continue;

                    // Ports with nothing waiting are skipped. Reading one byte per visit spreads
                    // the work evenly over the ports.
                    if (0 >= Serial.serialPort.BytesToRead)
                        continue;

                    c = Serial.serialPort.ReadByte();
                    // Each byte becomes one character with that code value, so bytes are never
                    // joined into multi-byte characters.
                    Serial.strBuilder.Append(Char.ConvertFromUtf32(c));

                    // 메시지는 '}' 로 끝난다 (조각으로 도착해도 끝까지 모아서 전달)
                    if ('}' == c)
                    {
                        if (null != CallbackRecv)
                        {
                            var msg = Serial.strBuilder.ToString();
                            // Tabs, carriage returns and line feeds are removed anywhere in the
                            // text, so "{\"a\":1,\r\n\"b\":2}" reaches the callback as
                            // "{\"a\":1,\"b\":2}".
                            msg = msg.Replace("\t", "");
                            msg = msg.Replace("\r", "");
                            msg = msg.Replace("\n", "");
                            CallbackRecv.Invoke(msg , Serial);
                        }
                        // The buffer is reset even when no callback is set, so one message never
                        // carries into the next.
                        Serial.strBuilder.Length = 0;
                    }
                }
                catch (Exception e)
                {
                    // On any exception the port name goes to MHSerialInterface.DisconnectCheck and
                    // the entry is marked, so the next pass closes and removes it.
                    Singleton<MHSerialInterface>.Instance.DisconnectCheck(Serial.strPortName);

                    Serial.bClosing = true;
                    Debug.LogError(e);
                }
            }
        }

        // Runs once the loop has ended, while Release is still waiting in Join.
        n = m_listSerial.size;
        while (0 <= --n)
        {
            Serial = m_listSerial[n];
            if (Serial.serialPort != null)
            {
                Serial.serialPort.Close();
                Serial.serialPort.Dispose();
                Serial.serialPort = null;
            }
        }
        m_listSerial.Clear();
        m_thread = null;
    }

}
