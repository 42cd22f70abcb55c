/*
 * Passes its index to the ChoosePaymentPopup on its grandparent transform.
 */
using UnityEngine;

public class ChoosePaymentButton : MonoBehaviour
{
	public int index;

	void Click()
	{
		transform.parent.parent.GetComponent<ChoosePaymentPopup>().ClickedButton(index);
	}
}
