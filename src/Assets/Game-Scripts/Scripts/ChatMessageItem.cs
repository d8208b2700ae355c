/*
 * Fills the time, name and message fields of one chat line. Each field is optional and is skipped
 * when not assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ChatMessageItem : MonoBehaviour
{
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text messageText;

    public void Setup(string playerName, string message, Color nameColor, long timestamp)
    {
        // 시간 표시
        if (timeText != null)
        {
            var timeString = "";
            if (timestamp > 0)
            {
                // A timestamp of zero or less leaves the time empty. Positive values are read as
                // Unix milliseconds and shown in local time as year-month-day hour:minute.
                var time = DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime;
                timeString = time.ToString("yyyy-MM-dd HH:mm");
            }

            timeText.text = timeString;
        }
        // 닉네임 표시
        if (nameText != null)
        {
            nameText.text = playerName;
            nameText.color = nameColor;
        }

        // 메시지 표시
        if (messageText != null)
        {
            // The message is shown after a colon and a space.
            messageText.text = $": {message}";
        }
    }
}
