/*
 * Requests Android package information on Start and writes it to the log once it has loaded. Start
 * subscribes OnPackageInfoLoaded to the loader's static event before asking the loader singleton
 * to load, so the handler is attached when the result arrives. The handler unsubscribes first, so
 * later loads do not log again. Arrow is an empty component.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class Arrow : MonoBehaviour
{
	public Arrow()
	{
	}

	public virtual void Start()
	{
	}

	public virtual void Update()
	{
	}

	public virtual void Main()
	{
	}
}

[Serializable]
public class AppInfo : MonoBehaviour
{
	public AppInfo()
	{
	}

	public virtual void Start()
	{
		AndroidAppInfoLoader.ActionPacakgeInfoLoaded += OnPackageInfoLoaded;
		global::SA.Common.Pattern.Singleton<global::AndroidAppInfoLoader>.Instance.LoadPackageInfo();
	}

	public virtual void OnPackageInfoLoaded(global::PackageAppInfo PacakgeInfo)
	{
		AndroidAppInfoLoader.ActionPacakgeInfoLoaded -= OnPackageInfoLoaded;
		string info = string.Empty;
		// Each field becomes one line ending in a newline, except sharedUserLabel, so the logged
		// text has no trailing newline.
		info = RuntimeServices.op_Addition(info, RuntimeServices.op_Addition(RuntimeServices.op_Addition("versionName: ", PacakgeInfo.versionName), "\n"));
		info = RuntimeServices.op_Addition(info, RuntimeServices.op_Addition(RuntimeServices.op_Addition("versionCode: ", PacakgeInfo.versionCode), "\n"));
		info = RuntimeServices.op_Addition(info, RuntimeServices.op_Addition(RuntimeServices.op_Addition("packageName", PacakgeInfo.packageName), "\n"));
		info = RuntimeServices.op_Addition(info, RuntimeServices.op_Addition(RuntimeServices.op_Addition("lastUpdateTime:", Convert.ToString(PacakgeInfo.lastUpdateTime)), "\n"));
		info = RuntimeServices.op_Addition(info, RuntimeServices.op_Addition(RuntimeServices.op_Addition("sharedUserId", PacakgeInfo.sharedUserId), "\n"));
		info = RuntimeServices.op_Addition(info, RuntimeServices.op_Addition("sharedUserLabel", PacakgeInfo.sharedUserLabel));
		Debug.Log(RuntimeServices.op_Addition("App Info Loaded:\n", info));
	}

	public virtual void Main()
	{
	}
}
