// Stand-in for Unity Ads: no ad is ready unless a test sets TestAnswer, which Show answers at once.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public static class Advertisement
    {
        public static ShowResult? TestAnswer;

        public static bool IsReady(string placementId = null)
        {
            return TestAnswer.HasValue;
        }

        // Showing an ad that is not ready fails.
        public static void Show(string placementId, Action<ShowResult> callback)
        {
            if (callback != null)
            {
                callback(TestAnswer ?? ShowResult.Failed);
            }
        }
    }
}
