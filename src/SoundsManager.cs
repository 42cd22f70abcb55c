/// <summary>
/// Holds the sound and music on/off flags and saves each to ES under its key whenever it is set.
/// The static constructor creates the single Instance on first use of the class and loads both
/// flags, defaulting to true. It loads them through the setters, so the loaded values are saved
/// straight back.
/// </summary>
public class SoundsManager
{
    public static string keyValueSound = "soundsInGame";
    public static string keyValueMusic = "musicInGame";

    static SoundsManager()
    {
        if(Instance == null){
            Instance = new SoundsManager();
        }
        Instance.isSoundOn = ES.Load<bool>( keyValueSound, true );
        Instance.isMusicOn = ES.Load<bool>( keyValueMusic, true );
    }

    public static SoundsManager Instance { get; private set; }

    private bool _isSoundOn = true;
    public bool isSoundOn{
        get{ return _isSoundOn; }
        set{ 
            _isSoundOn = value; 
            ES.Save( keyValueSound , value );
        }
    }

    private bool _isMusicOn = true;
    public bool isMusicOn{
        get{ return _isMusicOn; }
        set{ 
            _isMusicOn = value; 
            ES.Save( keyValueMusic , value );
        }
    }
}
