/*
 * Boots the game and exposes its core modules as static properties. Awake initializes the shared
 * GameContext and resolves each module interface from it, so the statics are ready before any
 * Start runs. Start then loads configuration, red-dot, audio and UI data in parallel, creates the
 * main and scene UIs, and waits until both report a LoadComplete of 100 before hiding the
 * preloader and setting Initialized. Update drives the context every frame and OnDestroy disposes
 * it. Two further coroutines update remote Addressables content and wait for network reachability.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Velrezo;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Debug = UnityEngine.Debug;
using UniRx;

namespace Girl
{
    public class Game : MonoBehaviour
    {
        // !!! 最重要的游戏初始化类
        //主要是实现初始化管理器 
        //注意不要随意挪动他们的初始化顺序
        //如果发现关键引用变为null 尝试在项目属性-脚本执行顺序中 添加个更高的优先级
        public static readonly GameContext GameContext = new GameContext();
        [SerializeField] private Preloader preloader;
        public static IAudioManager AudioManager { get; private set; }
        public static IConfigManager ConfigManager { get; private set; }
        public static IPresenterManager PresenterManager { get; private set; }
        public static IEventManager EventManager { get; private set; }
        public static IStorageManager StorageManager { get; private set; }
        public static IUIManager UIManager { get; private set; }
        public static IRedDotSystem RedDotSystem { get; private set; }
        public static IInterpreter Interpreter { get; private set; }
        public static bool Initialized { get; protected set; }
        public static bool onNetwork { get; protected set; }

        /// <summary>
        /// Modules are fetched in Awake rather than Start so that other components' AfterInit or
        /// Start code can read the static properties. DontDestroyOnLoad keeps this object, and with
        /// it the context's Update and Dispose calls, alive across scene loads.
        /// </summary>
        protected virtual void Awake()
        {
            // 启动时先初始化上下文
            GameContext.Initialize();

            // 这里需要初始化且自动运行的
            StorageManager = GameContext.GetModule<IStorageManager>();
            AudioManager = GameContext.GetModule<IAudioManager>();
            ConfigManager = GameContext.GetModule<IConfigManager>();
            PresenterManager = GameContext.GetModule<IPresenterManager>();
            EventManager = GameContext.GetModule<IEventManager>();
            UIManager = GameContext.GetModule<IUIManager>();
            RedDotSystem = GameContext.GetModule<IRedDotSystem>();
            Interpreter = GameContext.GetModule<IInterpreter>();

            ClearSQl();
            DontDestroyOnLoad(gameObject);
        }

        // 注: 建议以下初始化代码写在协程中实现,目的是利用协程(异步)的方式,在加载重要资源时创建一个加载界面, 以免玩家无法忍受长时间的黑屏
        // 注: 无 GameObject 依赖的模块请在 Awake() 中初始化,写在序列化字段声明附近,让初始化显得不那么杂乱
        protected virtual IEnumerator Start()
        {
            Application.targetFrameRate = 30;
            Screen.autorotateToPortrait = true;//自动适配竖屏
            preloader.LoadingPercent(85);

            // All four initializations start at once. WhenAll completes only after every one has
            // finished, so the code that resumes after the yield sees config, red dots, audio and
            // UI ready.
            var taskList = new List<IObservable<Unit>>()
                {
                    ConfigManager.InitializeAsync("ConfigFiles").ToObservable(),
                    RedDotSystem.InitializeAsync("RedDot").ToObservable(),
                    AudioManager.InitializeAsync("Settings").ToObservable(),
                    UIManager.InitializeAsync("UIManager").ToObservable(),
                };
            yield return taskList.WhenAll().ToAwaitableEnumerator();

            preloader.LoadingPercent(90);
            // Runs only after the parallel module loads have finished, and before any UI that
            // reads presenters is shown.
            PresenterManager.Initialize();
            UIManager.Show<MainUI>();
            UIManager.Show<SceneManager>();
            // GetOrCreate returns the instances just shown; their LoadComplete values are polled
            // below.
            var mainUI = UIManager.GetOrCreate<MainUI>();
            var sceneUI = UIManager.GetOrCreate<SceneManager>();

            preloader.LoadingPercent(95);

            // Polled once per frame. If either UI never reaches 100, the preloader stays up and
            // Initialized stays false.
            yield return new WaitUntil(() => mainUI.LoadComplete >= 100 && sceneUI.LoadComplete >= 100);

            yield return preloader.Completed();
            Velrezo.Utility.SetActive(preloader.transform, false);
            Initialized = true;

            PlayerPrefs.SetInt("LevelTest", 0);   //巡航
        }

        protected virtual void Update()
        {
            GameContext.Update(Time.deltaTime);
        }

        protected virtual void OnDestroy()
        {
            GameContext.Dispose();
        }

        public void ClearSQl()
        {
        }

        /// <summary>
        /// 远程资源初始化
        /// </summary>
        /// <returns></returns>
        public IEnumerator InitializeRemoteAsset()
        {
            Debug.Log("检查更新");
            // Passing false turns off auto-release, so the handle is released by hand below. An
            // invalid handle ends the coroutine without initializing or downloading anything.
            AsyncOperationHandle<List<string>> upCatalog = Addressables.CheckForCatalogUpdates(false);
            yield return upCatalog;
            if (!upCatalog.IsValid())
            {
                yield break;
            }
            Addressables.Release(upCatalog);
            Debug.Log("加载更新");
            AsyncOperationHandle initializeOperation = Addressables.InitializeAsync();
            yield return initializeOperation;

            // Size in bytes of the content under the Remote label that is not already cached; a
            // result of zero skips the download.
            AsyncOperationHandle<long> getDownloadSize = Addressables.GetDownloadSizeAsync("Remote");
            yield return getDownloadSize;
            Debug.Log("预加载大小:" + getDownloadSize.Result);
            if (getDownloadSize.Result > 0)
            {
                downloadDependencies = Addressables.DownloadDependenciesAsync("Remote");
                // The timer fires immediately and then every second, logging download progress
                // until the subscription is disposed after the download completes.
                var progress = Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).SubscribeOnMainThread().Subscribe((e) =>
                {
                    var status = downloadDependencies.GetDownloadStatus();
                    Debug.Log($"下载进度{status.Percent} {status.DownloadedBytes} / {status.TotalBytes}");
                });
                yield return downloadDependencies;
                progress.Dispose();
                Addressables.Release(downloadDependencies);
                Debug.Log("加载完了");
            }
            Addressables.Release(getDownloadSize);
        }
        /// <summary>
        /// Kept as a field so the progress timer's callback can read the status of the active
        /// download.
        /// </summary>
        AsyncOperationHandle downloadDependencies;

        /// <summary>
        /// 检查有无网
        /// </summary>
        /// <returns></returns>
        public IEnumerator CheckNetworkStatus()
        {
            // Polls reachability once a second and shows the NetworkTips child of the preloader
            // while nothing is reachable. onNetwork stays false until a connection type is
            // reported.
            onNetwork = false;
            while (true)
            {
                Debug.Log("检查无网络:" + Application.internetReachability);

                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    break;
                }
                else
                {
                    Utility.SetActive(preloader.transform.Find("NetworkTips"), true);
                    Debug.Log("检查无网络，1秒后重新检查");
                    yield return new WaitForSeconds(1);
                }
            }
            Utility.SetActive(preloader.transform.Find("NetworkTips"), false);
            onNetwork = true;
        }
    }
}
