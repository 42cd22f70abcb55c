/*
 * Keeps one persistent object across scene loads. It sets the frame rate to 30, retries store
 * setup once the network is online unless the shop is blocked, and shows the debug log on screen
 * when screen logging is on. The first instance to start sets the static Instance; any later copy
 * destroys its own component in Start.
 */
using System.Collections;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.Tools;
using UnityEngine;


public class ImmortalManager : MonoBehaviour
{
    public UIAtlas NewMenuAltas;
    public UIFont NeueLightDynamic;
    public UIFont HelueticaLight;
    public Material materialForAvatars;
    public Shader shaderForAvatars;
    public static ImmortalManager Instance { get; private set; }
    public static float timeOfOneFrame { get; private set; }
    /// <summary>
    /// Seconds between InitStore calls while the store is not ready.
    /// </summary>
    private float storeInitRetryInterval = 15;

    /// <summary>
    /// Static, so a copy brought in by a later scene sees it set and removes itself.
    /// </summary>
    static bool isImmortalManagerStarted = false;
    void Start()
    {
        if (isImmortalManagerStarted)
        {
            Destroy(this);
            return;
        }
        Instance = this;
        isImmortalManagerStarted = true;
        Application.targetFrameRate = 30;
        DontDestroyOnLoad(this);

        // Matches the 30 fps target: 1/30 is about 0.0333 seconds.
        timeOfOneFrame = 0.033333333f;

        if (!GameGlobals.blockShop)
        {
            StartStoreInitRetries();
        }
    }

    private void StartStoreInitRetries()
    {
        StartCoroutine(RetryStoreInit());
    }

    /// <summary>
    /// Waits every frame until the device is online, then calls InitStore again every
    /// storeInitRetryInterval seconds (15) until the store reports ready.
    /// </summary>
    IEnumerator RetryStoreInit()
    {
        while (!NetworkManager.Instance.IsOnline)
        {
            yield return null;
        }
        while (!PurchaseManager.Instance.isManagerReady)
        {
            Debug.Log("RetryStoreInit start");
            PurchaseManager.Instance.InitStore();
            yield return new WaitForSeconds(storeInitRetryInterval);
        } 
    }

    void OnApplicationPause(bool pauseStatus)
    {
    }

    static Vector2 _scrollPosition = Vector2.zero;
    void OnGUI()
    {
        if (Utils._useScreenLogs)
        {
            // The view is 800 by 200 pixels over content 2500 pixels tall, so long logs scroll.
            _scrollPosition = GUI.BeginScrollView(new Rect(0, 0, 800, 200), _scrollPosition, new Rect(0, 0, 850, 2500));
            GUI.Label(new Rect(0, 0, 800, 2500), Utils.DebugLogString.ToString());
            GUI.EndScrollView();
        }
    }
}
