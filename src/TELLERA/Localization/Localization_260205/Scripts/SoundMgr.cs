/*
 * Plays button and effect sounds through two AudioSources, picking each clip from an inspector
 * array by the numeric value of an enum member. Each call unmutes the source, turns looping off
 * and replaces any clip already playing on that source. The arrays must be ordered to match the
 * enums and hold a clip at every index that is used.
 */
using UnityEngine;
using DG.Tweening;

public class SoundMgr : MonoBehaviour {

    public static SoundMgr Instance;
    [Header("UI 오디오클립")]
    public AudioClip[] UI_audioclip;
    [Header("EFT 오디오클립")]
    public AudioClip[] EFT_audioclip;
    public AudioSource UI_Sound;
    public AudioSource Eft_Sound;

    // Use this for initialization
    void Start()
    {
        if (Instance == null) Instance = this;
        else if (Instance != this) Destroy(gameObject);
    }

    public void Play_UIsound(eUI_SOUND eSound = eUI_SOUND.eUI_SOUND_BTN)
    {
        UI_Sound.clip = UI_audioclip[(int)eSound];
        UI_Sound.mute = false;
        UI_Sound.loop = false;
        UI_Sound.Play();
    }

    public void Play_MoveSound()
    {
        // Always plays the clip at the miss slot, index 1 of the UI array.
        UI_Sound.clip = UI_audioclip[(int)eUI_SOUND.eUI_SOUND_MISS];
        UI_Sound.mute = false;
        UI_Sound.loop = false;
        UI_Sound.Play();
    }

    public void Play_Eftsound(eEFT_SOUND eSound)
    {
        Eft_Sound.clip = EFT_audioclip[(int)eSound];
        Eft_Sound.mute = false;
        Eft_Sound.loop = false;
        Eft_Sound.Play();
    }

    public enum eUI_SOUND
    {
        eUI_SOUND_BTN,
        eUI_SOUND_MISS,
    }

    public enum eEFT_SOUND
    {
        eEFT_SOUND_HIT_C_1,
        eEFT_SOUND_HIT_C_2,
        eEFT_SOUND_BEEP,
        eEFT_SOUND_STANDBY,
        eEFT_SOUND_MISS,
        eEFT_SOUND_MissA1,
        eEFT_SOUND_Hit_A_2,
        eEFT_SOUND_Hit_SAND,
    }
}
