using UnityEngine;

public class MusicBackground : MonoBehaviour
{
    /// <summary>
    /// Static and never reset, so only the first instance ever plays; later ones remove themselves.
    /// </summary>
    private static bool isMusicBackground = false;
    public static MusicBackground Instance  { get; private set; }

    AudioSource audioSource;
    void Start()
    {
        if (isMusicBackground) {
            // At once, or this frame's Update would run with no audio source; the whole object, so
            // its audio source does not stay beside the kept one.
            DestroyImmediate(gameObject);
            return;
        }

        Instance = this;
        isMusicBackground = true;

        audioSource = GetComponent<AudioSource>(); 
        audioSource.Play();
        audioSource.mute = !SoundsManager.Instance.isMusicOn;
        

        DontDestroyOnLoad(this);
    }

    void Update()
    {
        // While a result-screen player exists, this source is left untouched.
        if (MusicResultScreen.isMusicResultScreen)
            return;

        UpdateSetup();
    }

    public void UpdateSetup()
    {
        // Stops in GamePlay and MenuResult and restarts in any other scene. Mute is re-read every
        // frame, so a settings change applies at once.
        if((Application.loadedLevelName == "GamePlay") && audioSource.isPlaying)
        {
            audioSource.Stop();
        }else if(Application.loadedLevelName == "MenuResult"){
            audioSource.Stop();
        }else if( Application.loadedLevelName != "GamePlay" &&  ! audioSource.isPlaying){
            audioSource.Play();
        }
        audioSource.mute = !SoundsManager.Instance.isMusicOn;
    }
}
