using System;
using UnityEngine;

/// <summary>
/// The characters a player can choose: a prefab and a name for each, at the same index.
/// </summary>
[Serializable]
public class CharacterList : MonoBehaviour
{
	public GameObject[] characterPrefabs;

	public string[] characterNames;
}

/// <summary>
/// Added to a character shown in a chooser dialog.
/// </summary>
[Serializable]
public class animationControllerCharChooser : MonoBehaviour
{
}

[Serializable]
public class guiController : MonoBehaviour
{
	/// <summary>
	/// Online usernames end in "#" and a code; this gives the name without them.
	/// </summary>
	public virtual string stripUsernameCode(string username)
	{
		int codeStart = username.LastIndexOf('#');
		return codeStart >= 0 ? username.Substring(0, codeStart) : username;
	}
}

[Serializable]
public class OnlinePlay : MonoBehaviour
{
	/// <summary>
	/// The signed-in player's online name; empty until the player goes online.
	/// </summary>
	public static string username = string.Empty;
}
