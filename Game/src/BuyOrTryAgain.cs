/*
 * Runs a popup for continuing with a character, offering three ways: buy it, spend 100 coins, or
 * watch a rewarded video for one game. open reads charName, Go and Func, builds the product id,
 * shows the price and the model, then picks which sections to show. The coin section appears when
 * funds reach 100; otherwise the video section appears only if a rewarded video is ready. Each
 * path ends by sending true or false to the caller's method. IAP results arrive through static
 * events that are attached only while the component is enabled.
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
public class BuyOrTryAgain : MonoBehaviour
{
	private GameObject returnGO;

	private string returnFunc;

	public GameObject requesterGO;

	public UILabel headerText;

	public UILabel priceText;

	public UILabel use100coins;

	public UILabel lookVideo;

	public CharacterList characterList;

	public RuntimeAnimatorController animalAnimations;

	/// <summary>
	/// After open, at most one of coinSection and videoSection is active.
	/// </summary>
	public GameObject coinSection;

	public GameObject videoSection;

	/// <summary>
	/// Set in open to the bundle identifier plus '.' plus the lowercased character name with its
	/// spaces removed.
	/// </summary>
	private string iapIdentifier;

	public BuyOrTryAgain()
	{
		returnFunc = string.Empty;
		iapIdentifier = string.Empty;
	}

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
		displayName = displayName.ToUpper();
		displayName = RuntimeServices.op_Addition("CHARNAME_", displayName.Replace(" ", "_"));
		displayName = LocalizationManager.GetTermTranslation(displayName);
		// The header always uses PURCHASE_CONTINUE_USING here; there is no callFrom branch.
		headerText.text = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(LocalizationManager.GetTermTranslation("PURCHASE_CONTINUE_USING"), " '"), displayName), "'");
		object productNameValue = @params["charName"];
		if (!(productNameValue is string))
		{
			productNameValue = RuntimeServices.Coerce(productNameValue, typeof(string));
		}
		string productSuffix = (string)productNameValue;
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
		// Example: with 100 coins the coin offer is shown. With 99 coins the code checks for a
		// video, and if none is ready neither section is shown, leaving only the purchase.
		if (DBManager.GetFunds("Coins") >= 100)
		{
			coinSection.SetActive(true);
			videoSection.SetActive(false);
			use100coins.text = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(LocalizationManager.GetTermTranslation("USE100COINS"), " '"), displayName), "' "), LocalizationManager.GetTermTranslation("FOR_ONE_GAME")), " ?");
		}
		else
		{
			coinSection.SetActive(false);
			if (GoogleMobileAd.IsRewardedVideoReady)
			{
				videoSection.SetActive(true);
				lookVideo.text = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(LocalizationManager.GetTermTranslation("VIDEO_LOOKAT"), " '"), displayName), "' "), LocalizationManager.GetTermTranslation("FOR_ONE_GAME")), " ?");
			}
			else
			{
				videoSection.SetActive(false);
			}
		}
		gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		// This tween has no oncomplete callback, unlike the one in closeRequester.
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
			}
		});
	}

	/// <summary>
	/// Replaces the first child of SelectCharacter with the prefab at id on the NGUI layer, using
	/// animalAnimations and animationControllerCharChooser. The old child is only destroyed at the
	/// end of the frame.
	/// </summary>
	public virtual void setCharacter(int id)
	{
		GameObject parentGO = GameObject.Find("BuyOrTryAgain/CharacterWidget/SelectCharacter");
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
		localPosition.z = depth;
		characterGO.transform.localPosition = localPosition;
	}

	/// <summary>
	/// Returns the last index whose name matches, or 0 if none does. The loop is bounded by the
	/// prefab count.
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

	/// <summary>
	/// Asks CoinHandler by message to deduct 100, reports true and closes. Funds are not checked
	/// again here; open shows this option only when the balance is 100 or more.
	/// </summary>
	public virtual void buttonUse100Coins()
	{
		GameObject.Find("CoinHandler").SendMessage("useCoins", 100);
		if (returnGO != null && returnFunc != string.Empty)
		{
			returnGO.SendMessage(returnFunc, true);
		}
		closeRequester();
	}

	/// <summary>
	/// The video request carries returnGO with canGameBeRestartedWithSameCharactersYes as its
	/// callback, so the reward goes straight to the caller. This popup reports false at once and
	/// hides without animation.
	/// </summary>
	public virtual void buttonLookvideo()
	{
		GameObject.Find("GameFunctions").SendMessage("showRewardedVideo", new Hash
		{
			{
				"Go",
				returnGO
			},
			{
				"Func",
				"canGameBeRestartedWithSameCharactersYes"
			}
		});
		if (returnGO != null && returnFunc != string.Empty)
		{
			returnGO.SendMessage(returnFunc, false);
		}
		requesterGO.SetActive(false);
	}

	/// <summary>
	/// Handles a video result sent to this object. Success reports true and closes; failure hides
	/// the popup and opens a 600 by 400 info dialog whose OK calls enableRequester to show it
	/// again.
	/// </summary>
	public virtual void resultsFromVideoRewards(bool success)
	{
		if (success)
		{
			if (returnGO != null && returnFunc != string.Empty)
			{
				returnGO.SendMessage(returnFunc, true);
			}
			closeRequester();
		}
		else
		{
			requesterGO.SetActive(false);
			Hashtable value = new Hash
			{
				{
					"Info",
					LocalizationManager.GetTermTranslation("VIDEO_REWARD_FAILED")
				},
				{
					"Go",
					gameObject
				},
				{
					"Func",
					"enableRequester"
				},
				{
					"Width",
					600
				},
				{
					"Height",
					400
				}
			};
			GameObject.Find("Panel-RequesterInfoOK").SendMessage("open", value);
		}
	}

	public virtual void enableRequester()
	{
		requesterGO.SetActive(true);
	}

	public virtual void exitButton()
	{
		// Reports false to the caller before the closing animation.
		if (returnGO != null && returnFunc != string.Empty)
		{
			returnGO.SendMessage(returnFunc, false);
		}
		closeRequester();
	}

	public virtual void closeRequester()
	{
		// Shrinks the panel to 0.1 over 0.3 s, then endCloseRequester deactivates requesterGO.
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
		// A cancellation is only logged; any other error opens an info dialog that has no
		// callback.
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

	/// <summary>
	/// Handles any success event received while enabled, without comparing its id to iapIdentifier;
	/// it reports true and closes.
	/// </summary>
	public virtual void purchaseSuccessfull(string action)
	{
		Debug.Log(RuntimeServices.op_Addition("PURCHASE SUCCESSFULL: ", action));
		if (returnGO != null && returnFunc != string.Empty)
		{
			returnGO.SendMessage(returnFunc, true);
		}
		closeRequester();
	}

	public virtual void Main()
	{
	}
}
