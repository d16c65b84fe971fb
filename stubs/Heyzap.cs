// Stand-in for the Heyzap ads SDK: rewarded, interstitial and banner ads that keep their state and print what they do.
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;

        public static string PublisherId;
        public static bool Started;

        static HeyzapAds()
        {
            Engine.Resetting += () =>
            {
                PublisherId = null;
                Started = false;
            };
        }

        /// <summary>
        /// Only keeps the id; Fetch and Show never check Started, though the Heyzap SDK must be
        /// started before fetching or showing ads.
        /// </summary>
        public static void Start(string publisherId, int options)
        {
            PublisherId = publisherId;
            Started = true;
            Engine.Print("Ad: started");
        }
    }

    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string adState, string adTag);

        // Set by the host or a test: the next rewarded videos shown are skipped by the player.
        public static bool PlayerSkips;
        // Set by the host or a test: how many game seconds a fetch takes to bring a video.
        public static float FetchSeconds;

        static bool _available;
        static float _availableAt;
        static AdDisplayListener _listener;

        static HZIncentivizedAd()
        {
            Engine.Resetting += () =>
            {
                PlayerSkips = false;
                FetchSeconds = 0;
                _available = false;
                _listener = null;
            };
        }

        /// <summary>
        /// Fetching always succeeds, FetchSeconds of scaled game time later; the Heyzap SDK fetches
        /// over the network and can fail.
        /// </summary>
        public static void Fetch()
        {
            if (!_available)
            {
                _availableAt = Time.time + FetchSeconds;
            }
            _available = true;
            Engine.Print("Ad: rewarded video fetched");
        }

        public static bool IsAvailable()
        {
            return _available && Time.time >= _availableAt;
        }

        public static void SetDisplayListener(AdDisplayListener listener)
        {
            _listener = listener;
        }

        public static void Show()
        {
            if (!IsAvailable())
            {
                Engine.Print("Ad: no rewarded video to show");
                return;
            }
            _available = false;
            Engine.Print(PlayerSkips ? "Ad: rewarded video shown, skipped" : "Ad: rewarded video shown");
            if (_listener != null)
            {
                // The listener hears only the result, at once inside Show; the Heyzap SDK also
                // reports show and hide, and the result once the video closes.
                _listener(PlayerSkips ? "incentivized_result_incomplete" : "incentivized_result_complete", null);
            }
        }
    }

    public static class HZInterstitialAd
    {
        static bool _available;

        static HZInterstitialAd()
        {
            Engine.Resetting += () => _available = false;
        }

        public static void Fetch()
        {
            _available = true;
            Engine.Print("Ad: interstitial fetched");
        }

        public static bool IsAvailable()
        {
            return _available;
        }

        public static void Show()
        {
            if (!_available)
            {
                Engine.Print("Ad: no interstitial to show");
                return;
            }
            _available = false;
            Engine.Print("Ad: interstitial shown");
        }
    }

    public class HZBannerShowOptions
    {
        public const string POSITION_BOTTOM = "bottom";

        public string Position = POSITION_BOTTOM;
    }

    public static class HZBannerAd
    {
        public static bool Showing;
        public static string Position;

        static HZBannerAd()
        {
            Engine.Resetting += () =>
            {
                Showing = false;
                Position = null;
            };
        }

        public static void ShowWithOptions(HZBannerShowOptions showOptions)
        {
            Showing = true;
            Position = showOptions.Position;
            Engine.Print("Ad: banner shown at " + Position);
        }

        public static void Hide()
        {
            Showing = false;
            Engine.Print("Ad: banner hidden");
        }

        public static void Destroy()
        {
            Showing = false;
            Position = null;
            Engine.Print("Ad: banner destroyed");
        }
    }
}
