/*
 * Runs a purchase dialog for the premium boards product. open shows the store price, keeps the
 * caller's GameObject and method name, and scales the dialog in. The buy button starts the store
 * purchase; results come back through store events, subscribed only while this component is
 * enabled. A failure other than a user cancel shows an error box and leaves the dialog open. A
 * success for this product shows an unlocked message, reports true to the caller and scales the
 * dialog out, while exit reports false; closing ends in endCloseRequester, which hides
 * requesterGO.
 */
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using System.Collections;
using UnityEngine;
using SIS;
using I2.Loc;
using UnityEngine.Purchasing;

[Serializable]
public class BuyPremiumBoards : MonoBehaviour
{
	/// <summary>
	/// The caller's reply target, set by open; exitButton and purchaseSuccessfull reply only when
	/// both it and returnFunc are set.
	/// </summary>
	private GameObject returnGO;

	private string returnFunc;

	public GameObject requesterGO;

	public UILabel priceText;

	private string iapIdentifier;

	public BuyPremiumBoards()
	{
		returnFunc = string.Empty;
		// The product id is fixed here rather than built from the bundle identifier.
		iapIdentifier = "com.dormeza.ludo3d.unlockpremiumboards";
	}

	/// <summary>
	/// Pairing these with the removals in OnDisable keeps the handlers from being added twice when
	/// the component is re-enabled.
	/// </summary>
	public virtual void OnEnable()
	{
		IAPManager.purchaseFailedEvent += purchaseFailed;
		IAPManager.purchaseSucceededEvent += purchaseSuccessfull;
	}

	public virtual void OnDisable()
	{
		IAPManager.purchaseFailedEvent -= purchaseFailed;
		IAPManager.purchaseSucceededEvent -= purchaseSuccessfull;
	}

	public virtual void open(Hashtable @params)
	{
		requesterGO.SetActive(true);
		// "1" is shown when the store has no product for this id.
		string price = "1";
		Product product = IAPManager.controller.products.WithID(iapIdentifier);
		if (!RuntimeServices.EqualityOperator(product, null))
		{
			price = product.metadata.localizedPriceString;
		}
		priceText.text = price;
		// Go and Func are coerced when not already the right type and are kept until the next
		// open.
		object goValue = @params["Go"];
		if (!(goValue is GameObject))
		{
			goValue = RuntimeServices.Coerce(goValue, typeof(GameObject));
		}
		returnGO = (GameObject)goValue;
		object funcValue = @params["Func"];
		if (!(funcValue is string))
		{
			funcValue = RuntimeServices.Coerce(funcValue, typeof(string));
		}
		returnFunc = (string)funcValue;
		// Starting at one tenth scale lets the tween grow the dialog to full size over 0.6
		// seconds.
		gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		// The oncomplete callback names animCharacter, a method this class does not define.
		iTween.ScaleTo(gameObject, new Hash
		{
			{
				"scale",
				Vector3.one
			},
			{
				"time",
				0.6f
			},
			{
				"islocal",
				true
			},
			{
				"easetype",
				"easeOutBack"
			},
			{
				"oncompletetarget",
				gameObject
			},
			{
				"oncomplete",
				"animCharacter"
			}
		});
	}

	/// <summary>
	/// The outcome arrives later through purchaseSucceededEvent or purchaseFailedEvent, not from
	/// this call.
	/// </summary>
	public virtual void buttonPurchase()
	{
		IAPManager.PurchaseProduct(iapIdentifier);
		Hashtable value = new Hash
		{
			{
				"Info",
				LocalizationManager.GetTermTranslation("CONTACTING_STORE")
			},
			{
				"Placement",
				"Bottom"
			}
		};
		GameObject.Find("Panel-QuickMessage").SendMessage("open", value);
	}

	public virtual void exitButton()
	{
		if (returnGO != null && returnFunc != string.Empty)
		{
			returnGO.SendMessage(returnFunc, false);
		}
		closeRequester();
	}

	public virtual void closeRequester()
	{
		// Shrinks back to one tenth over 0.3 seconds; requesterGO is hidden only once the tween
		// finishes.
		iTween.ScaleTo(gameObject, new Hash
		{
			{
				"scale",
				new Vector3(0.1f, 0.1f, 0.1f)
			},
			{
				"time",
				0.3f
			},
			{
				"islocal",
				true
			},
			{
				"easetype",
				"easeInQuad"
			},
			{
				"oncompletetarget",
				gameObject
			},
			{
				"oncomplete",
				"endCloseRequester"
			}
		});
	}

	public virtual void endCloseRequester()
	{
		requesterGO.SetActive(false);
	}

	public virtual void purchaseFailed(string action)
	{
		Debug.Log(RuntimeServices.op_Addition("PURCHASE FAILED: ", action));
		// The caller is not told of a failure, so the user can buy again or exit.
		if (action != "UserCancelled")
		{
			Hashtable value = new Hash
			{
				{
					"Info",
					RuntimeServices.op_Addition(RuntimeServices.op_Addition(LocalizationManager.GetTermTranslation("IAP_ERROR"), ": "), action)
				}
			};
			GameObject.Find("Panel-RequesterInfoOK").SendMessage("open", value);
		}
	}

	public virtual void purchaseSuccessfull(string action)
	{
		Debug.Log(RuntimeServices.op_Addition("PURCHASE SUCCESSFULL: ", action));
		// Only the premium boards product is handled; successes for other products leave this
		// dialog open.
		if (action == iapIdentifier)
		{
			Hashtable value = new Hash
			{
				{
					"Info",
					LocalizationManager.GetTermTranslation("BOARD_PREMIUM_UNLOCKED")
				},
				{
					"Placement",
					"Top"
				}
			};
			// Shows the unlocked message before the caller is told and the dialog closes.
			GameObject.Find("Panel-QuickMessage").SendMessage("open", value);
			if (returnGO != null && returnFunc != string.Empty)
			{
				returnGO.SendMessage(returnFunc, true);
			}
			closeRequester();
		}
	}

	public virtual void Main()
	{
	}
}
