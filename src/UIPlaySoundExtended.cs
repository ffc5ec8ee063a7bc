using UnityEngine;

/// <summary>
/// The click sound of an NGUI control: plays audioClip when the object is clicked. Callers swap
/// the clip to change the sound.
/// </summary>
public class UIPlaySoundExtended : MonoBehaviour
{
    public AudioClip audioClip;

    void OnClick()
    {
        if (!enabled || audioClip == null) return;
        var source = GetComponent<AudioSource>();
        if (source == null) source = gameObject.AddComponent<AudioSource>();
        source.PlayOneShot(audioClip);
    }
}
