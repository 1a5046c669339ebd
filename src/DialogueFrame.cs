/*
 * Frame asset that adds dialogue text, a speaker name id, music and a sound effect.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "VN/Dialogue Frame")]
public class DialogueFrame : Frame
{
    public string Text;
    public string NameCharacterId;
    public AudioClip BackgroundMusic;
    public AudioClip SFX;
}
