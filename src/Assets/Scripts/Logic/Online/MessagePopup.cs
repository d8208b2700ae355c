using UnityEngine;

/// <summary>
/// 로비 메시지 팝업 (OnlineLobbyUI 에 연결만 되어 있음)
/// </summary>
public class MessagePopup : MonoBehaviour
{
}
