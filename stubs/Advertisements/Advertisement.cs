// Stand-in for Unity Ads: an ad is ready and, once shown, answers Finished on the next frame (the
// user watched it to the end); a test's own call may set another answer, or null for no ad.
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
        public static ShowResult? TestAnswer = ShowResult.Finished;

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
