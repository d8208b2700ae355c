using UnityEngine;
#if UNITY_ANDROID
using UnityEngine.Android;
#endif
using System;
using System.Runtime.InteropServices;
using System.Text;

public class OnscreenKeyboardToggler : MonoBehaviour
{
    [SerializeField, Header("On-screen keyboard container (root GameObject)")]
    private GameObject keyboardContainer;

    [SerializeField, Header("Polling (Android/Windows)")]
    private float pollInterval = 1.0f;

    [SerializeField, Header("Editor options")]
    private bool showInEditor = false;

    private float _timer;

    // ---------------- Windows Raw Input (P/Invoke) ----------------

    private const uint RIM_TYPEMOUSE = 0;
    private const uint RIM_TYPEKEYBOARD = 1;
    private const uint RIM_TYPEHID = 2;

    private const uint RIDI_DEVICENAME = 0x20000007;

    [StructLayout(LayoutKind.Sequential)]
    private struct RAWINPUTDEVICELIST
    {
        public IntPtr hDevice;
        public uint dwType;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetRawInputDeviceList(IntPtr pRawInputDeviceList, ref uint puiNumDevices, uint cbSize);

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern uint GetRawInputDeviceInfo(IntPtr hDevice, uint uiCommand, StringBuilder pData, ref uint pcbSize);

    // --------------------------------------------------------------------

    private void Reset()
    {
        if (keyboardContainer == null)
        {
            // ★ 무슨 일이 있어도 on-screen 키보드 컨테이너가 자기 자신이니까
            // 기본값을 자신의 GameObject로 잡아 버린다.
            keyboardContainer = gameObject;
        }
    }


    private void OnEnable()
    {
        Refresh();
        _timer = 0f;
    }

    private void Update()
    {
        _timer += Time.unscaledDeltaTime;
        if (_timer >= pollInterval)
        {
            _timer = 0f;
            Refresh();
        }
    }
    
    public void Refresh()
    { 
        if (keyboardContainer == null)
        {
            return;
        }

        // Raw Input(user32) 은 Windows 에만 있다: 다른 플랫폼은 on-screen 키보드를 보인다
        bool realHardwareKeyboard = (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                                    && WindowsHasRealHardwareKeyboard();
        keyboardContainer.SetActive(!realHardwareKeyboard);
      
        Debug.Log($"[OKT][Windows] realHardwareKeyboard={realHardwareKeyboard} → OnScreen.SetActive({!realHardwareKeyboard})");
    }
    // ---------------- Windows Detection ----------------

    private static bool WindowsHasRealHardwareKeyboard()
    {
        uint count = 0;
        uint cbSize = (uint)Marshal.SizeOf(typeof(RAWINPUTDEVICELIST));

        // 1) 시스템에 보이는 모든 RawInput 디바이스 개수 가져오기
        uint result = GetRawInputDeviceList(IntPtr.Zero, ref count, cbSize);
        if (result != 0)
        {
            Debug.LogWarning("[OKT][Windows] GetRawInputDeviceList(count) failed: ret=" + result + ", lastErr=" + Marshal.GetLastWin32Error());
            return false;
        }

        if (count == 0)
        {
            Debug.Log("[OKT][Windows] No raw input devices.");
            return false;
        }

        IntPtr buffer = Marshal.AllocHGlobal((int)(cbSize * count));
        try
        {
            result = GetRawInputDeviceList(buffer, ref count, cbSize);
            if (result == uint.MaxValue)
            {
                Debug.LogWarning("[OKT][Windows] GetRawInputDeviceList(read) failed. Win32=" + Marshal.GetLastWin32Error());
                return false;
            }

            int realKb = 0;

            for (int i = 0; i < count; i++)
            {
                IntPtr elemPtr = new IntPtr(buffer.ToInt64() + i * (int)cbSize);
                RAWINPUTDEVICELIST dev = (RAWINPUTDEVICELIST)Marshal.PtrToStructure(elemPtr, typeof(RAWINPUTDEVICELIST));

                if (dev.dwType != RIM_TYPEKEYBOARD)
                {
                    continue;
                }

                uint nameSize = 0;
                GetRawInputDeviceInfo(dev.hDevice, RIDI_DEVICENAME, null, ref nameSize);
                if (nameSize == 0)
                {
                    continue;
                }

                StringBuilder sb = new StringBuilder((int)nameSize);
                if (GetRawInputDeviceInfo(dev.hDevice, RIDI_DEVICENAME, sb, ref nameSize) == uint.MaxValue)
                {
                    continue;
                }

                string devName = sb.ToString().ToUpperInvariant();

                // ★★★ 핵심 필터: "진짜 하드웨어" 키보드만 인정
                //  - RDP, VIRTUAL, ROOT 들은 무시
                //  - HID# 나 ACPI 쪽에 붙은 PnP 키보드만 인정
                if (devName.Contains("RDP"))            continue;
                if (devName.Contains("VIRTUAL"))        continue;
                if (devName.Contains("ROOT"))           continue;   // Hyper-V Original Root? 같은 경우

                if (!(devName.Contains("\\\\?\\HID#") || devName.Contains("ACPI")))
                    continue; // PnP 키보드가 아니면 무시

                realKb++;
            }

            Debug.Log("[OKT][Windows] realKb (filtered HID/ACPI only) = " + realKb);
            return realKb > 0;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }
}
