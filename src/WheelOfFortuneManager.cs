/*
 * Drives the wheel-of-fortune scene. The static InvokeWheelOfFortune methods record a return scene
 * or a callback and whether the spin is daily, then load the scene and send an analytics tag.
 * After the intro, the wheel is unblocked once the one-time tutorial is done. When the wheel
 * stops, a popup shows the reward, tokens are credited, and the continue/replay buttons appear. A
 * further spin is bought through IAP product 7.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System;

using Assets.Scripts.Common;
using Assets.Scripts.GamePlay.Globals;

/// <summary>
/// Wheel of fortune manager.
/// </summary>
public class WheelOfFortuneManager : MonoBehaviour
{
    /// <summary>
    /// The instance of WheelOfFortune manager.
    /// </summary>
    public static WheelOfFortuneManager Instance { get; private set; }

    /// <summary>
    /// The wheel controller.
    /// </summary>
    public FortuneWheelController wheelController = null;

    public AudioClip tickSound;

    public GameObject ButtonsContinueReplay = null;
    public GameObject ButtonSpin = null;

    public IntroAnimation introAnimation;

    private int countSpin = 0;


    /// <summary>
    /// Gets the spin button value.
    /// </summary>
    /// <value>The spin button value.</value>
    public static float SpinButtonValue
    {
        get
        {
            // Random.Range with int arguments excludes the upper bound, so this yields 20 to 24,
            // converted to float.
            return UnityEngine.Random.Range(20, 25);
        }
    }

    /// <summary>
    /// callback and returnDirection are static so that they survive the scene load started by the
    /// Invoke methods.
    /// </summary>
    private static Action callback;

    [HideInInspector]
    public static bool isDailySpin = false;

    private static string returnDirection = "MenuMain";
    public static void InvokeWheelOfFortune(string returnScene, bool isDaily = false)
    {
        // This overload clears any earlier callback, so ContinueButton falls back to loading
        // returnScene. The callback overload below leaves returnDirection as it was.
        callback = null;
        returnDirection = returnScene;

        isDailySpin = isDaily;
        ScreenFlowManager.LoadLevel("WheelFortune", isDaily);
        if (isDaily)
            ATInternet.Instance.HitTag("wheel-of-fortune");
        else
            ATInternet.Instance.HitTag("jouer::competition::wheel-of-fortune");
    }

    public static void InvokeWheelOfFortune(Action callback, bool isDaily = false)
    {
        WheelOfFortuneManager.callback = callback;

        isDailySpin = isDaily;
        ScreenFlowManager.LoadLevel("WheelFortune", isDaily);

        if (isDaily)
            ATInternet.Instance.HitTag("wheel-of-fortune");
        else
            ATInternet.Instance.HitTag("jouer::competition::wheel-of-fortune");
    }

    public void IntroAnimationsFinished()
    {
        StartCoroutine(DelayPopup());
    }

    IEnumerator DelayPopup()
    {
        yield return new WaitForSeconds(1.0f);

        // On the first visit the tutorial flag is written as true before the help is shown, and
        // the wheel stays blocked until the help's callback runs. On later visits the wheel is
        // unblocked at once.
        if (!ServiceManager.Instance.DecodeBool(ProfileManager.Instance.ProfileHashtable, "getFirstTutoWheelOfFortune"))
        {
            ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue("getFirstTutoWheelOfFortune", true.ToString()));
            TopHUD.Instance.HelpCallbacked(() => { wheelController.IsBlockCompletely = false; });
        }
        else
        {
            wheelController.IsBlockCompletely = false;
        }
    }

    public GameObject Button_BuyMoreWeb = null;

    public GameObject Button_BuyMore = null;

    private GameObject buyMoreSpin
    {
        get
        {
            return Button_BuyMore;
        }
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        // Instance is assigned in Start, so other code cannot reach this scene's manager through
        // Instance until Start has run.
        Instance = this;

        buyMoreSpin.SetActive(true);

        UILabel lblPrice = buyMoreSpin.GetComponentsInChildren<UILabel>(true).Where(x => x.name == "Label-Cost").First();
        // The price label shows product index 7 from PurchaseManager's IapProducts, which is the
        // same index that UnlockSpin buys.
        lblPrice.text = PurchaseManager.Instance.IapProducts[7].RealPrice;
    }


    /// <summary>
    /// Blocks the spin.
    /// </summary>
    public void BlockSpin()
    {
        wheelController.IsBlockSpin = true;
        ButtonSpin.SetActive(false);
    }

    bool isUnlockSpinTrigger = false;

    /// <summary>
    /// Unlocks the spin.
    /// </summary>
    public void UnlockSpin()
    {
        // The flag stops repeated taps from starting overlapping purchase requests. It is cleared
        // in both branches of the result callback.
        if (isUnlockSpinTrigger == true)
            return;

        isUnlockSpinTrigger = true;

        PurchaseManager.Instance.BuyRequest(7, (iAPResult) =>
        {
            if (iAPResult == true)
            {
                Flurry.LogEvent("IAP_Wheel_2nd_Spin", new System.Collections.Generic.Dictionary<string, string>() { { "Player_Lvl", ProfileManager.Instance.GetRank.ToString() } });

                buyMoreSpin.SetActive(false);
                wheelController.IsBlockSpin = false;
                // A successful purchase re-enables spinning, hides the continue/replay buttons and
                // the buy button, and shows the spin button again.
                wheelController.callbackManager = false;
                ButtonsContinueReplay.SetActive(false);
                ButtonSpin.SetActive(true);

                isUnlockSpinTrigger = false;
            }
            else
            {
                isUnlockSpinTrigger = false;
            }
        }, false, AllopassType.SMS);
    }

    /// <summary>
    /// Called when the wheel stops on a piece: shows the reward popup and grants the tokens.
    /// </summary>
    public void WheelStops(int choosePieceWheel, int tokens)
    {
        WheelFortunePopup popup = PopupManager.Instance.GetPopup<WheelFortunePopup>();
        // The popup's confirm action credits the tokens. The continue/replay buttons and the
        // refreshed price appear only in TokenManager's completion callback.
        popup.FillUp(tokens.ToString(), () =>
        {
            ATInternet.Instance.HitTag("wheel-of-fortune", "2", tokens.ToString());
            TokenManager.Instance.AddTokens(tokens, null, () =>
            {
                ButtonsContinueReplay.SetActive(true);
                UILabel lblPrice = buyMoreSpin.GetComponentsInChildren<UILabel>(true).Where(x => x.name == "Label-Cost").First();
                lblPrice.text = PurchaseManager.Instance.IapProducts[7].RealPrice;
            });

            TopHUD.Instance.helpButton.enabled = true;
        });


        // The post-increment compares the old count, so the description is hidden only on the
        // second stop, when the count was 1.
        if (countSpin++ == 1)
            popup.HideDescription();

        PopupManager.Instance.ShowPopup<WheelFortunePopup>();
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (PopupManager.Instance.HasActivePopups())
            {
                PopupManager.Instance.HideCurrentPopup();
            }
            else
            {
                // Escape ignores any stored callback and always loads returnDirection.
                ScreenFlowManager.LoadLevel(returnDirection);
            }
        }
    }

    /// <summary>
    /// Continues the button.
    /// </summary>
    public void ContinueButton()
    {
        // If a callback was stored by the callback overload, it replaces the scene load; otherwise
        // returnDirection is loaded.
        if (callback != null)
        {
            callback();
        }
        else
        {
            ScreenFlowManager.LoadLevel(returnDirection);
        }
    }
}
