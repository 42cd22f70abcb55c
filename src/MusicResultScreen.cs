/*
 * Plays a win or lose clip on the result screen and keeps one registered copy through the static
 * Instance, whose non-null state is what isMusicResultScreen reports. A second copy destroys
 * itself in Start. RemoveThisSound destroys the object and clears Instance so a later copy can
 * register.
 */
using UnityEngine;

public class MusicResultScreen : MonoBehaviour
{
    public static MusicResultScreen Instance { get; private set; }
    public static bool isMusicResultScreen { get { return Instance != null; } }


    AudioSource audioSource;

    public AudioClip win;
    public AudioClip lose;

    public void SetMusicAndPlay(bool isWin)
    {
        if(audioSource.isPlaying)
            return;

        audioSource.clip = isWin ? win : lose;
        // The win clip loops; the lose clip plays once.
        audioSource.loop = isWin;
        audioSource.Play();
    }

    void Start()
    {
        if (isMusicResultScreen) {
            DestroyObject(gameObject);
            return;
        }

        Instance = this;
        audioSource = GetComponent<AudioSource>();
        audioSource.Play();
        audioSource.mute = !SoundsManager.Instance.isMusicOn;
    }

    public void KeepThisSound(){
        DontDestroyOnLoad(this);
    }

    public void RemoveThisSound(){
        Destroy(this.gameObject);
        Instance = null;
    }
}
