// Stands in for the AnyThink ad SDK (AnyThinkAds.Api), plainly: no ad service; a load reports loaded on a
// later frame, a show plays the ad to its end with the reward, and the player is not in the EU.
using System.Collections.Generic;
using UniRx;

namespace AnyThinkAds.Api
{
    public interface ATGetUserLocationListener
    {
        void didGetUserLocation(int location);
    }

    public interface ATRewardedVideoListener
    {
        void onRewardedVideoAdLoaded(string placementId);
        void onRewardedVideoAdPlayStart(string placementId, ATCallbackInfo callbackInfo);
        void onRewardedVideoAdPlayEnd(string placementId, ATCallbackInfo callbackInfo);
        void onReward(string placementId, ATCallbackInfo callbackInfo);
        void onRewardedVideoAdPlayClosed(string placementId, bool isReward, ATCallbackInfo callbackInfo);
    }

    public class ATCallbackInfo
    {
    }

    public static class ATSDKAPI
    {
        public const int kATUserLocationInEU = 1, kATUserLocationOutOfEU = 2, UNKNOWN = 2;

        public static void setLogDebug(bool debug) { }

        public static void getUserLocation(ATGetUserLocationListener listener) => listener.didGetUserLocation(kATUserLocationOutOfEU);

        public static void initSDK(string appId, string appKey) { }

        public static int getGDPRLevel() => UNKNOWN;

        public static void showGDPRAuth() { }
    }

    public class ATRewardedVideo
    {
        public static readonly ATRewardedVideo Instance = new();
        ATRewardedVideoListener listener;

        public void setListener(ATRewardedVideoListener listener) => this.listener = listener;

        public void loadVideoAd(string placementId, Dictionary<string, string> extra) =>
            MainThreadDispatcher.Post(_ => listener.onRewardedVideoAdLoaded(placementId), null);

        /// <summary>
        /// All four callbacks run back to back in one frame tick with one info object, unlike a
        /// real ad, which plays for a while between start and end.
        /// </summary>
        public void showAd(string placementId) => MainThreadDispatcher.Post(_ =>
        {
            var info = new ATCallbackInfo();
            listener.onRewardedVideoAdPlayStart(placementId, info);
            listener.onRewardedVideoAdPlayEnd(placementId, info);
            listener.onReward(placementId, info);
            listener.onRewardedVideoAdPlayClosed(placementId, true, info);
        }, null);
    }
}
