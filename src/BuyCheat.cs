/*
 * Grants one token through TokenManager whenever GetSzmal is called.
 */
using UnityEngine;
using System;

public class BuyCheat : MonoBehaviour
{
    private static Action m_complete;
	
	public void GetSzmal ()
    {
        TokenManager.Instance.AddTokens(1, null, () =>
        {
        });
	}

}
