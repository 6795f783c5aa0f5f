// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): an ad is always ready and
// every view reports Finished on a later frame.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool IsReady(string placementId)
		{
			return true;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Host.Post(() => showOptions.resultCallback?.Invoke(ShowResult.Finished));
		}
	}
}
