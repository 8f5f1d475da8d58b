// Stand-in for the Heyzap ad SDK, an ad service that is not rebuilt here. There is no network, so a
// fetched video counts as loaded LoadSeconds of game time after Fetch; each ad shown prints a line.
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        internal static bool started;

        public static void Start(string publisherId, int options)
        {
            started = true;
        }
    }

    public static class HZVideoAd
    {
        public const float LoadSeconds = 2f;

        // NaN while no video is loaded or loading.
        private static float loadedAt = float.NaN;

        public static void Fetch()
        {
            if (HeyzapAds.started && !IsAvailable())
                loadedAt = Time.time + LoadSeconds;
        }

        public static bool IsAvailable()
        {
            return loadedAt <= Time.time;
        }

        public static void Show()
        {
            if (IsAvailable())
            {
                Debug.Log("Heyzap: video ad shown");
                loadedAt = float.NaN;
            }
        }
    }

    public static class HZInterstitialAd
    {
        public static void Show()
        {
            Debug.Log("Heyzap: interstitial ad shown");
        }
    }
}
