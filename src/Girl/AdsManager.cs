/*
 * Runs rewarded video ads through the AnyThink SDK. Awake starts the SDK and a location check, and
 * LoadVideo is the entry point, which records one pending request per placement in advertiseDict.
 * ATCallbackListener turns SDK callbacks into events. The AdsManager handlers for those events
 * take the pending request out, run its success or fail callback on the main thread, close the
 * loading screen and start a new load for that placement. loadedAds tracks placements the SDK has
 * reported loaded. A loaded placement is shown at once; otherwise a coroutine loads it behind a
 * loading screen and waits for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AnyThinkAds.Api;
using ExcelForUnity;
using UnityEngine;
using UniRx;
using Random = System.Random;

namespace Girl
{
    /// <summary>
    /// Shows the GDPR consent dialog only when the SDK reports the user in the EU and no consent
    /// level has been set yet; any other location leaves consent alone.
    /// </summary>
    public class GetLocationListener : ATGetUserLocationListener
    {
        public void didGetUserLocation(int location)
        {
            Debug.Log("Developer callback didGetUserLocation(): " + location);
            if (location == ATSDKAPI.kATUserLocationInEU)
            {
                if (ATSDKAPI.getGDPRLevel() == ATSDKAPI.UNKNOWN)
                {
                    ATSDKAPI.showGDPRAuth();
                }
            }
        }
    }

    /// <summary>
    /// Adapts the SDK's rewarded video callbacks into C# events keyed by placement id. Each
    /// callback logs first. The failure events pass a fixed message instead of the SDK's code and
    /// message, which are only logged.
    /// </summary>
    class ATCallbackListener : ATRewardedVideoListener
    {
        public event Action<string> AdLoadedEvent;

        public event Action<string> AdShowEvent;

        public event Action<string> AdClickEvent;

        public event Action<string> AdRewardEvent;

        public event Action<string, string> AdLoadFailEvent;
        public event Action<string, string> AdShowFailEvent;

        public event Action<string, bool> AdCloseEvent;

        public void onRewardedVideoAdLoaded(string placementId)
        {
            Debug.Log("广告加载完毕------");
            AdLoadedEvent?.Invoke(placementId);
        }

        public void onRewardedVideoAdLoadFail(string placementId, string code, string message)
        {
            Debug.Log("广告加载失败------:code" + code + "--message:" + message);
            AdLoadFailEvent?.Invoke(placementId, "广告加载失败");
        }

        public void onRewardedVideoAdPlayStart(string placementId, ATCallbackInfo callbackInfo)
        {
            Debug.Log("广告开始播放------");
        }

        /// <summary>
        /// AdShowEvent fires when playback ends, not on reward; the reward is reported separately
        /// through onReward and AdRewardEvent.
        /// </summary>
        public void onRewardedVideoAdPlayEnd(string placementId, ATCallbackInfo callbackInfo)
        {
            Debug.Log("广告播放结束------");
            AdShowEvent?.Invoke(placementId);
        }

        public void onRewardedVideoAdPlayFail(string placementId, string code, string message)
        {
            Debug.Log("广告播放失败------code:" + code + "---message:" + message);
            AdShowFailEvent?.Invoke(placementId, "广告播放失败");
        }

        public void onRewardedVideoAdPlayClosed(string placementId, bool isReward, ATCallbackInfo callbackInfo)
        {
            Debug.Log("广告被关闭------isReward:" + isReward);
            AdCloseEvent?.Invoke(placementId, isReward);
        }

        public void onRewardedVideoAdPlayClicked(string placementId, ATCallbackInfo callbackInfo)
        {
            Debug.Log("广告被点击------");
            AdClickEvent?.Invoke(placementId);
        }

        public void onReward(string placementId, ATCallbackInfo callbackInfo)
        {
            Debug.Log("发放奖励------");
            AdRewardEvent?.Invoke(placementId);
        }
    }

    /// <summary>
    /// Pending request for one placement: the callbacks LoadVideo received, either of which may be
    /// null, kept until a reward, failure or close handler takes them out.
    /// </summary>
    public class AdvertiseWrapper
    {
        public string id;

        public Action success;
        public Action<string> fail;
    }

    public class AdsManager : MonoBehaviour
    {
        [Header("应用信息")] [SerializeField] string androidID;
        [Header("应用信息")] [SerializeField] string IOSID;
        [Header("应用信息")] [SerializeField] string appKey;
        [Header("开关调式")] [SerializeField] bool debug;
        /// <summary>
        /// advertiseDict holds at most one pending request per placement id; whether an id is
        /// present is also how the loading coroutine learns that a request is still alive.
        /// </summary>
        private Dictionary<string, AdvertiseWrapper> advertiseDict = new ();
        /// <summary>
        /// Placements the SDK has reported loaded and not yet shown; CallAndLoadNext removes an id
        /// as it shows it, so each load serves one show.
        /// </summary>
        private HashSet<string> loadedAds = new ();

        private ATCallbackListener callbackListener;

        public static AdsManager Instance { get; private set; }

        /// <summary>
        /// Instance points at whichever AdsManager woke last; the location listener is registered
        /// before initSDK.
        /// </summary>
        public void Awake()
        {
            Instance = this;
            ATSDKAPI.setLogDebug(debug);
            ATSDKAPI.getUserLocation(new GetLocationListener());
            ATSDKAPI.initSDK(Advertise.AppID, Advertise.AppKey);
        }

        /// <summary>
        /// The listener is created and handed to the SDK only on the first call, so these handlers
        /// receive no SDK callbacks before some code calls LoadVideo. A second call for a placement
        /// that is still pending is rejected through the new caller's fail, and the first request's
        /// callbacks stay untouched.
        /// </summary>
        public void LoadVideo(string placementId, Action success = null, Action<string> fail = null)
        {
            if (callbackListener == null)
            {
                callbackListener = new ATCallbackListener();
                callbackListener.AdRewardEvent += OnAdSuccess;
                callbackListener.AdLoadFailEvent += OnAdLoadFail;
                callbackListener.AdShowFailEvent += OnAdShowFail;
                callbackListener.AdLoadedEvent += OnAdLoadSuccess;
                callbackListener.AdCloseEvent += OnAdClose;
                ATRewardedVideo.Instance.setListener(callbackListener);
            }
            
            if (advertiseDict.ContainsKey(placementId))
            {
                fail?.Invoke("广告进行中");
                return;
            }
            // 每次广告调用都会生成一个回调对象， 讲这个对象障碍放入Monobehaviour中可以对应调用正确的回调方法
            advertiseDict[placementId] = new AdvertiseWrapper()
            {
                id = placementId,
                success = success,
                fail = fail,
            };
            
            // Example: the first request for a placement finds it not loaded and goes through the
            // coroutine. Once a handler has called loadVideoAd again and OnAdLoadSuccess has added
            // the id, the next request shows at once.
            if (!loadedAds.Contains(placementId))
            {
                MainThreadDispatcher.StartCoroutine(ShowAndLoadNextAsync(placementId, loadedAds));
            }
            else
            {
                CallAndLoadNext(placementId, loadedAds);
            } 
        }

        private void OnAdLoadSuccess(string placementId)
        {
            loadedAds.Add(placementId);
        }

        /// <summary>
        /// The wrapper is taken out before posting, so a new LoadVideo for the same placement is
        /// accepted immediately. The captured wrapper still runs its success on the main thread,
        /// after which the next ad for the placement starts loading.
        /// </summary>
        private void OnAdSuccess(string placementId)
        {
            AdvertiseWrapper wrapper = null;
            if (advertiseDict.ContainsKey(placementId))
            {
                wrapper = advertiseDict[placementId];
                advertiseDict.Remove(placementId);
            }

            MainThreadDispatcher.Post(_ =>
            {
                wrapper?.success?.Invoke();
                Debug.Log($"广告成功 {placementId} {advertiseDict.ContainsKey(placementId)} {wrapper?.success == null}");
                Game.UIManager.Close<AdsLoadingUI>();
                ATRewardedVideo.Instance.loadVideoAd(placementId, new Dictionary<string, string>());
            }, null);
        }

        /// <summary>
        /// Removing the request here also ends the coroutine's wait, which then stops without the
        /// warning popup because fail has already been called; the load is requested again right
        /// away.
        /// </summary>
        private void OnAdLoadFail(string placementId, string error)
        {
            AdvertiseWrapper wrapper = null;
            if (advertiseDict.ContainsKey(placementId))
            {
                wrapper = advertiseDict[placementId];
                advertiseDict.Remove(placementId);
            }

            MainThreadDispatcher.Post(_ =>
            {
                wrapper?.fail?.Invoke(error);
                Debug.Log($"广告加载失败 {placementId} {advertiseDict.ContainsKey(placementId)} {wrapper?.fail == null}   {error}");
                Game.UIManager.Close<AdsLoadingUI>();
                ATRewardedVideo.Instance.loadVideoAd(placementId, new Dictionary<string, string>());
            }, null);
        }

        /// <summary>
        /// Same steps as a load failure, for an ad that reached playback and failed there.
        /// </summary>
        private void OnAdShowFail(string placementId, string error)
        {
            AdvertiseWrapper wrapper = null;
            if (advertiseDict.ContainsKey(placementId))
            {
                wrapper = advertiseDict[placementId];
                advertiseDict.Remove(placementId);
            }

            MainThreadDispatcher.Post(_ =>
            {
                wrapper?.fail?.Invoke(error);
                Debug.Log($"广告显示失败 {placementId} {advertiseDict.ContainsKey(placementId)} {wrapper?.fail == null}   {error}");
                Game.UIManager.Close<AdsLoadingUI>();
                ATRewardedVideo.Instance.loadVideoAd(placementId, new Dictionary<string, string>());
            }, null);
        }

        /// <summary>
        /// Close drops the pending request without calling success or fail, so success runs only if
        /// onReward arrived before the close.
        /// </summary>
        private void OnAdClose(string placementId, bool isReward)
        {
            if (advertiseDict.ContainsKey(placementId))
            {
                advertiseDict.Remove(placementId);
            }

            MainThreadDispatcher.Post(_ =>
            {
                Debug.Log("广告被跳过 " + placementId);
                Game.UIManager.Close<AdsLoadingUI>();
                ATRewardedVideo.Instance.loadVideoAd(placementId, new Dictionary<string, string>());
            }, null);
        }

        /// <summary>
        /// After the wait there are three outcomes. If a callback already ended the request, it
        /// just stops. If the request is still pending but not loaded, which is the timeout, it
        /// drops the request and shows a warning popup without calling fail. If the ad is loaded,
        /// it shows it.
        /// </summary>
        private IEnumerator ShowAndLoadNextAsync(string placementId, ICollection<string> loadedAds)
        {
            Game.UIManager.Show<AdsLoadingUI>(false);
            ATRewardedVideo.Instance.loadVideoAd(placementId, new Dictionary<string, string>());
            var startTime = Time.time;
            // Time.time is scaled game time. If waiting starts at 3.0, it gives up once the time
            // passes 13.0, and it never advances while Time.timeScale is 0. A request that a
            // failure callback has already ended stops the wait; its fail has been reported.
            yield return new WaitUntil(() => loadedAds.Contains(placementId) || !advertiseDict.ContainsKey(placementId) || (Time.time - startTime) > 10);
            Game.UIManager.Close<AdsLoadingUI>();
            if (!advertiseDict.ContainsKey(placementId))
                yield break;
            if (!loadedAds.Contains(placementId))
            {
                advertiseDict.Remove(placementId);
                Game.UIManager.Show<WarnningPopupUI, string>("广告加载失败", false);
                yield break;
            }

            CallAndLoadNext(placementId, loadedAds);
        }

        /// <summary>
        /// Removing the id right after showAd makes the next LoadVideo wait for a fresh load, which
        /// each of the reward, failure and close handlers starts.
        /// </summary>
        private void CallAndLoadNext(string placementId, ICollection<string> loadedAds)
        {
            ATRewardedVideo.Instance.showAd(placementId);
            loadedAds.Remove(placementId);
        }
    }
}
