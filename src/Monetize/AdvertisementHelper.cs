using System;
using UnityEngine.Advertisements;

namespace Monetize
{
    public static class AdvertisementHelper
    {
        /// <summary>
        /// Shows the ad and passes its result to callback; false, with no callback, when no ad is ready.
        /// </summary>
        public static bool Show(string id, Action<ShowResult> callback)
        {
            if (!Advertisement.IsReady(id))
            {
                return false;
            }
            Advertisement.Show(id, callback);
            return true;
        }
    }
}
