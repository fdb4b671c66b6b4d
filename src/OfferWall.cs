/*
 * Creates a Java offerwall plugin object through Unity's Android bridge, passing the wallet name.
 */
using UnityEngine;


public class Offerwall
{
    private AndroidJavaObject aObj;


    public Offerwall(string walletElementName)
    {

        aObj = new AndroidJavaObject("com.vmax.unity.plugin.android.OfferwallPlugin",
			new object[1] {
				walletElementName
            });
    }
}
