/*
 * Lists payment methods as buttons. Callers call Add once per method, and that fills three
 * parallel lists of method type, callback and cost in the same order. The index in the lists is
 * the button index that ChoosePaymentButton reports back. OnShow builds the buttons, and OnHide
 * empties the lists, so each showing needs fresh Add calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ChoosePaymentPopup : BasePopup
{
	List<AllopassType> paymentAvatars = new List<AllopassType>();
	List<Action> paymentCallbacks = new List<Action>();
    List<Action<AllopassType>> paymentCallbacksAllopass = new List<Action<AllopassType>>();
	List<string> paymentCosts = new List<string>();
	
    public UITable table;
    public GameObject PaymentChooseButton_Prefab;

    public void ClickedButton(int index)
    {
        // _isAllopass is set by any call to the Action<AllopassType> overload, and that picks
        // which callback list is indexed. The chosen callback gets the type stored at the same
        // index.
        if(_isAllopass)
        {
            paymentCallbacksAllopass[index](paymentAvatars[index]);
        }
        else
        {
            paymentCallbacks[index]();
        }
    }

	protected override void OnShow ()
	{
		base.OnShow ();
		SetAllButtons();
	}

	protected override void OnHide ()
	{
		// Unloads the textures that the buttons loaded, then clears every list. After this, a
		// ClickedButton call before the next Add would index past the end.
		Resources.UnloadUnusedAssets();
		paymentAvatars.Clear();
        paymentCallbacks.Clear();
        paymentCallbacksAllopass.Clear();
		paymentCosts.Clear();
		base.OnHide ();
	}

    public void Prepare(List<AllopassType> paymentAvatars, List<Action> paymentCallbacks)
    {
        this.paymentAvatars = paymentAvatars;
        this.paymentCallbacks = paymentCallbacks;
    }

    public void Add(AllopassType type, Action callback, string paymentCost = "X.XX")
    {
        paymentAvatars.Add(type);
        paymentCallbacks.Add(callback);
		paymentCosts.Add(paymentCost);
    }

    public void Add(AllopassType type, Action<AllopassType> callback, string paymentCost = "X.XX")
    {
		// This overload sets _isAllopass, and it stays true until the popup instance is gone.
		_isAllopass = true;
        paymentAvatars.Add(type);
        paymentCallbacksAllopass.Add(callback);
        paymentCosts.Add(paymentCost);
    }
	
	bool _isAllopass = false;

    void SetAllButtons()
    {
        // Destroys the old buttons immediately, so that Reposition only lays out the new ones.
        foreach(Transform trm in table.children)
        {
            if (trm != null)
                DestroyImmediate(trm.gameObject);
        }
		for(int i = 0; i < paymentAvatars.Count; i++)
		{
            var button = (GameObject)Instantiate(PaymentChooseButton_Prefab);
            // The three-digit suffix keeps the names in index order, so index 7 gives a name
            // ending in 007.
            button.name = button.name + i.ToString("D3");
            button.gameObject.transform.parent = this.table.gameObject.transform;
            button.gameObject.transform.localScale = new Vector3(0.5f, 0.5f, 1);
            SetTextureForButton(button.GetComponentInChildren<UITexture>(), paymentAvatars[i]);
			button.GetComponent<ChoosePaymentButton>().index = i;
			// The cost is shown with a euro sign, so the default text reads "X.XX €".
			button.GetComponentInChildren<UILabel>().text = 
				paymentCosts[i] + " €";
		}
        table.Reposition();
    }
    void SetTextureForButton(UITexture texture, AllopassType type)
    {
        // The texture comes from Resources under "Allopass/". A type with no case leaves the path
        // as just "Allopass/".
        string path = "Allopass/";
        switch (type)
        {
            case AllopassType.Hipay: path += "VISAHIPAY"; break;
            case AllopassType.Audiotel: path += "Audiotel"; break;
            case AllopassType.CreditCard: path += "CREDITCARD"; break;
            case AllopassType.InternetBox: path += "INTERNETPLUSBOX"; break;
            case AllopassType.InternetPlus: path += "INternetPLUS+Mobile"; break;
            case AllopassType.Neosurf: path += "NEOSURF"; break;
            case AllopassType.Paysafecard: path += "PAYSAFECARD"; break;
            case AllopassType.SMS: path += "SMS"; break;
        }
        texture.mainTexture = Resources.Load(path, typeof(Texture2D)) as Texture2D;
    }
}
