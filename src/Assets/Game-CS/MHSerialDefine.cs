/// <summary>
/// 시리얼 포트 열기 단계 (MHSerialInterface.CoProcOpen)
/// </summary>
public enum ENUM_SERIAL_OPEN
{
    None,
    Open,
    CheckPort,
    CheckingPort,
    End
}

/// <summary>
/// 시리얼 장치 종류 (MHSerial 의 nId)
/// </summary>
public enum ENUM_SERIAL_TYPE
{
    Sensor = 1,
    Keypad = 2
}
