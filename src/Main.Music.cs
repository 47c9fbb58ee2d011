using UnityEngine;

/// <summary>
/// All the logic here in the partial classes of Main can be called both runtime and before coding in editor.
/// To do that in "Before coding" case you need to check "All editor scripts active" flag of
/// ProceduralGrass_Editor.
/// </summary>
public partial class Main : MonoBehaviour
{
    /// <summary>
    /// Loads sound clips
    /// </summary>
    void SoundsLoad()
    {
        CarEngineSound = Resources.Load("Sounds/CarEngine") as AudioClip;
        CarSkidSound = Resources.Load("Sounds/CarSkid") as AudioClip;
        CheckPointSound = Resources.Load("Sounds/CheckPoint1") as AudioClip;
        CheckPoint2Sound = Resources.Load("Sounds/CheckPoint2") as AudioClip;
    }

    /// <summary>
    /// Loads music clips
    /// </summary>
    void MusicLoad()
    {
        //Add audio source to camera
        MusicSoundSource = Camera.main.gameObject.AddComponent<AudioSource>();

        for (int m = 0; m < MusicSound.Length; m++)
        {
            MusicSound[m] = Resources.Load("Sounds/Music" + (m+1).ToString()) as AudioClip;
        }
        //Music should not start immediately when game is started
        MusicSoundSource.playOnAwake = false;
        MusicSoundSource.loop = true;
    }
}
