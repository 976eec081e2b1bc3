// Stand-in for the Unity Ads service (UnityEngine.Advertisements): no ad network; every ad plays
// to the end.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static void Show(string placementId, ShowOptions options) => options.resultCallback(ShowResult.Finished);
	}
}
