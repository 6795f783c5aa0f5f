// Stand-in for the AppLovin SDK's Unity plugin (global class AppLovin): interstitials load and
// play at once; events go, each on a later frame, to onAppLovinEventReceived(string) on the
// object named in SetUnityAdListener, SendMessage-style as the plugin does.
using UnityEngine;

public class AppLovin
{
	private static string listener;

	public static void InitializeSdk()
	{
	}

	public static void SetUnityAdListener(string gameObjectToNotify)
	{
		listener = gameObjectToNotify;
	}

	public static void PreloadInterstitial()
	{
		Send("LOADEDINTER");
	}

	public static void ShowInterstitial()
	{
		Send("DISPLAYEDINTER", "HIDDENINTER");
	}

	private static void Send(string ev, string next = null)
	{
		Host.Post(() =>
		{
			GameObject go = GameObject.Find(listener);
			if (go != null)
			{
				go.SendMessage("onAppLovinEventReceived", ev);
			}
			if (next != null)
			{
				Send(next);
			}
		});
	}
}
