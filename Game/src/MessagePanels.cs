using System;
using System.Collections;
using UnityEngine;
using SIS;

/// <summary>
/// "Panel-QuickMessage": a short message shown at the top or the bottom of the screen. It hides
/// itself showSeconds after it opens; a newer message starts that time again.
/// </summary>
[Serializable]
public class QuickMessage : MonoBehaviour
{
	public GameObject window;

	public UILabel infoText;

	public float showSeconds = 2f;

	public virtual void open(Hashtable @params)
	{
		window.SetActive(true);
		infoText.text = (string)@params["Info"];
		Vector3 localPosition = window.transform.localPosition;
		localPosition.y = (string)@params["Placement"] == "Top" ? 250 : -250;
		window.transform.localPosition = localPosition;
		StopAllCoroutines();
		StartCoroutine(hideLater());
	}

	private IEnumerator hideLater()
	{
		yield return new WaitForSeconds(showSeconds);
		window.SetActive(false);
	}
}

/// <summary>
/// "Panel-RequesterInfoOK": a message box whose OK button closes it and, when the opener gave Go
/// and Func, sends Func to Go.
/// </summary>
[Serializable]
public class RequesterInfoOK : MonoBehaviour
{
	public GameObject window;

	public UILabel infoText;

	private GameObject returnGO;

	private string returnFunc = string.Empty;

	public virtual void open(Hashtable @params)
	{
		returnGO = (GameObject)@params["Go"];
		returnFunc = (string)@params["Func"] ?? string.Empty;
		window.SetActive(true);
		infoText.text = (string)@params["Info"];
	}

	public virtual void buttonOK()
	{
		window.SetActive(false);
		if (returnGO != null && returnFunc != string.Empty) returnGO.SendMessage(returnFunc);
	}
}

/// <summary>
/// "CoinHandler": spends the player's saved coins.
/// </summary>
[Serializable]
public class CoinHandler : MonoBehaviour
{
	public virtual void useCoins(int amount)
	{
		DBManager.IncreaseFunds("Coins", -amount);
		Debug.Log("Coins: " + DBManager.GetFunds("Coins"));
	}
}

/// <summary>
/// "Panel-UpdateAvailable": tells the player that a newer version is out, and whether the update
/// is forced or flexible.
/// </summary>
[Serializable]
public class UpdateAvailable : MonoBehaviour
{
	public GameObject window;

	public UILabel updateTypeText;

	public virtual void updateAvailable(string updateType)
	{
		window.SetActive(true);
		updateTypeText.text = updateType;
	}
}
