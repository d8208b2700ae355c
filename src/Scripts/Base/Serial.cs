/// <summary>
/// Groups one serial port's identifiers, line settings, port object and receive buffer as public
/// fields, with no behaviour of its own.
/// </summary>
public class SSerial
{
    public int nId; // 유니크 아이디

    public bool bClosing;

    public int nCheckPort;

    public string strPortName;      //포트네임
    public string strRePortName;      //포트네임

    /// <summary>
    /// Has no initializer, so it stays null until assigned.
    /// </summary>
    public System.IO.Ports.SerialPort serialPort;

    public int baudRate;
    public System.IO.Ports.Parity parity;
    public int dataBits;
    public System.IO.Ports.StopBits stopBits;

    public System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();   // 포트별 수신 버퍼
}
