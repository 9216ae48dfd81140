// Stand-in for Unity Ads: no ad is ready unless a test sets TestAnswer, which Show answers on the next frame.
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

        internal static Action _Answer;

        public static bool IsReady(string placementId = null)
        {
            return TestAnswer.HasValue;
        }

        // Showing an ad that is not ready fails. The answer comes on the next frame, after the ad has
        // closed, as the game waits for it.
        public static void Show(string placementId, Action<ShowResult> callback)
        {
            ShowResult result = TestAnswer ?? ShowResult.Failed;
            _Answer = callback == null ? null : () => callback(result);
        }

        internal static void _Deliver()
        {
            Action answer = _Answer;
            _Answer = null;
            answer?.Invoke();
        }
    }
}
