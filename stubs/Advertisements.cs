// Stand-in for Unity Ads (the ad service these machines lack): every ad is ready and watched to the end.
using System;

namespace UnityEngine.Advertisements {
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions {
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement {
		public static bool IsReady() {
			return true;
		}

		public static bool IsReady(string placementId) {
			return true;
		}

		public static void Show() {
			Show(null, null);
		}

		public static void Show(string placementId, ShowOptions options) {
			Debug.Log("Advertisement: showing " + (placementId ?? "default ad"));
			options?.resultCallback?.Invoke(ShowResult.Finished);
		}
	}
}
