/*
 * Runs a popup that offers to buy either one character or a bundle that unlocks all of them. A
 * caller opens it through open with a Hashtable naming the character, a return GameObject and a
 * method name. open fills in the localized header and prices, spawns the character model and
 * scales the panel in. Purchase results arrive through static IAPManager events, which are
 * attached only while the component is enabled. A matching success or the exit button sends true
 * or false to the stored callback and scales the panel out, and endCloseRequester hides it when
 * that animation ends.
 */
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using System.Collections;
using UnityEngine;
using I2.Loc;
using SIS;
using UnityEngine.Purchasing;

[Serializable]
public class BuyAllCharacters : MonoBehaviour
{
	/// <summary>
	/// Together with returnFunc, this is the callback target read from open's Go and Func;
	/// exitButton and purchaseSuccessfull send the result here, and an empty returnFunc suppresses
	/// the call.
	/// </summary>
	private GameObject returnGO;

	private string returnFunc;

	public GameObject requesterGO;

	public UILabel headerText;

	public UILabel priceText;

	public UILabel priceUnlockAll;

	public CharacterList characterList;

	public RuntimeAnimatorController animalAnimations;

	/// <summary>
	/// Built in open from the bundle identifier, a '.', and the character name lowercased with its
	/// spaces removed; purchaseSuccessfull compares incoming ids against it.
	/// </summary>
	private string iapIdentifier;

	public GameObject chooserPanel;

	private string unlockAllBundleId;

	public BuyAllCharacters()
	{
		returnFunc = string.Empty;
		iapIdentifier = string.Empty;
		unlockAllBundleId = "com.dormeza.ludo3d.unlockall";
	}

	/// <summary>
	/// Handlers exist only while the component is enabled, and OnDisable removes them so a disabled
	/// instance leaves nothing on the static events.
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

	/// <summary>
	/// Reads the keys charName, callFrom, Go and Func; values that are not already the needed type
	/// are coerced through the Boo runtime.
	/// </summary>
	public virtual void open(Hashtable @params)
	{
		requesterGO.SetActive(true);
		object charNameValue = @params["charName"];
		if (!(charNameValue is string))
		{
			charNameValue = RuntimeServices.Coerce(charNameValue, typeof(string));
		}
		string charName = (string)charNameValue;
		object displayNameValue = @params["charName"];
		if (!(displayNameValue is string))
		{
			displayNameValue = RuntimeServices.Coerce(displayNameValue, typeof(string));
		}
		string displayName = (string)displayNameValue;
		// Example: 'Red Fox' becomes the term CHARNAME_RED_FOX, which is then translated.
		displayName = displayName.ToUpper();
		displayName = RuntimeServices.op_Addition("CHARNAME_", displayName.Replace(" ", "_"));
		displayName = LocalizationManager.GetTermTranslation(displayName);
		if (RuntimeServices.EqualityOperator(@params["callFrom"], "ResultScreen"))
		{
			headerText.text = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(LocalizationManager.GetTermTranslation("PURCHASE_CONTINUE_USING"), " '"), displayName), "'");
		}
		else
		{
			headerText.text = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(LocalizationManager.GetTermTranslation("USE"), " '"), displayName), "'");
		}
		object productNameValue = @params["charName"];
		if (!(productNameValue is string))
		{
			productNameValue = RuntimeServices.Coerce(productNameValue, typeof(string));
		}
		string productSuffix = (string)productNameValue;
		// Example: with a bundle identifier of a.b, 'Red Fox' gives the product id a.b.redfox.
		productSuffix = productSuffix.ToLower();
		productSuffix = productSuffix.Replace(" ", string.Empty);
		string bundleIdentifier = ((GameFunctions)GameObject.Find("GameFunctions").GetComponent(typeof(GameFunctions))).bundleIdentifier;
		iapIdentifier = RuntimeServices.op_Addition(RuntimeServices.op_Addition(bundleIdentifier, "."), productSuffix);
		// '1' is shown when the store controller has no product with this id.
		string price = "1";
		Product product = IAPManager.controller.products.WithID(iapIdentifier);
		if (!RuntimeServices.EqualityOperator(product, null))
		{
			price = product.metadata.localizedPriceString;
		}
		priceText.text = price;
		// price is set back to '1' in the else branch because it may still hold the
		// single-character price.
		product = IAPManager.controller.products.WithID(unlockAllBundleId);
		if (!RuntimeServices.EqualityOperator(product, null))
		{
			price = product.metadata.localizedPriceString;
		}
		else
		{
			price = "1";
		}
		priceUnlockAll.text = price;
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
		setCharacter(characterNameToId(charName));
		// Starts at scale 0.1 and tweens to full size over 0.6 s with easeOutBack; when the tween
		// completes, iTween calls animCharacter on this object.
		gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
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
	/// Replaces the displayed model by destroying the first child of SelectCharacter, then adding
	/// the prefab at id on the NGUI layer with animalAnimations and animationControllerCharChooser.
	/// Destroy only takes effect at the end of the frame.
	/// </summary>
	public virtual void setCharacter(int id)
	{
		GameObject parentGO = GameObject.Find("BuyAllCharacters/CharacterWidget/SelectCharacter");
		if (parentGO.transform.childCount > 0)
		{
			UnityEngine.Object.Destroy(parentGO.transform.GetChild(0).gameObject);
		}
		GameObject characterGO = NGUITools.AddChild(parentGO, characterList.characterPrefabs[id]);
		NGUITools.SetChildLayer(characterGO.transform, LayerMask.NameToLayer("NGUI"));
		((Animator)characterGO.GetComponent(typeof(Animator))).runtimeAnimatorController = animalAnimations;
		characterGO.AddComponent(typeof(animationControllerCharChooser));
		int depth = 2;
		Vector3 localPosition = characterGO.transform.localPosition;
		// Sets the model's local z to 2.
		localPosition.z = depth;
		characterGO.transform.localPosition = localPosition;
	}

	/// <summary>
	/// Checks every name and keeps the last index that matches; if nothing matches it returns 0, so
	/// the first prefab is shown. The loop is bounded by the prefab count, so characterNames needs
	/// at least that many entries.
	/// </summary>
	public virtual int characterNameToId(string findName)
	{
		int i = 0;
		int foundId = 0;
		while (i < characterList.characterPrefabs.Length)
		{
			if (findName == characterList.characterNames[i])
			{
				foundId = i;
			}
			i++;
		}
		return foundId;
	}

	public virtual void animCharacter()
	{
	}

	/// <summary>
	/// Starts the store purchase and shows a 'contacting store' message; the outcome arrives later
	/// through purchaseFailed or purchaseSuccessfull.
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

	public virtual void buttonPurchaseAll()
	{
		IAPManager.PurchaseProduct(unlockAllBundleId);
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
		// Reports false to the caller before closing.
		if (returnGO != null && returnFunc != string.Empty)
		{
			returnGO.SendMessage(returnFunc, false);
		}
		closeRequester();
	}

	public virtual void closeRequester()
	{
		// Shrinks the panel to 0.1 over 0.3 s. The requester is deactivated only in
		// endCloseRequester, after the tween completes.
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

	/// <summary>
	/// Callback from the error dialog's OK: puts the chooser panel back at y = 0 after
	/// purchaseFailed moved it to -3000.
	/// </summary>
	public virtual void showCharChooser()
	{
		if (chooserPanel.activeInHierarchy)
		{
			int targetY = 0;
			Vector3 localPosition = chooserPanel.transform.localPosition;
			localPosition.y = targetY;
			chooserPanel.transform.localPosition = localPosition;
		}
	}

	public virtual void purchaseFailed(string action)
	{
		Debug.Log(RuntimeServices.op_Addition("PURCHASE FAILED: ", action));
		// A user cancellation is only logged. Any other failure moves the chooser off-screen and
		// opens an error dialog, whose OK calls showCharChooser.
		if (action != "UserCancelled")
		{
			if (chooserPanel.activeInHierarchy)
			{
				int targetY = -3000;
				Vector3 localPosition = chooserPanel.transform.localPosition;
				localPosition.y = targetY;
				chooserPanel.transform.localPosition = localPosition;
			}
			Hashtable value = new Hash
			{
				{
					"Info",
					RuntimeServices.op_Addition(RuntimeServices.op_Addition(LocalizationManager.GetTermTranslation("IAP_ERROR"), ": "), action)
				},
				{
					"Go",
					gameObject
				},
				{
					"Func",
					"showCharChooser"
				}
			};
			GameObject.Find("Panel-RequesterInfoOK").SendMessage("open", value);
		}
	}

	public virtual void purchaseSuccessfull(string action)
	{
		Debug.Log(RuntimeServices.op_Addition("PURCHASE SUCCESSFULL: ", action));
		// Only this character's id or the bundle id closes the popup; a success event for any
		// other product is logged and otherwise ignored.
		if (action == iapIdentifier || action == unlockAllBundleId)
		{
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
