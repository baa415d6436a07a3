/*
 * Builds and refreshes a closet screen that lists equipment from the role presenter and furniture
 * from the decorate presenter. Each item can get a main row under closetContent and a variant row
 * under seriesContent, and the rows are cached in four id-keyed maps. Equipment rows are built on
 * every show; furniture rows only when LoadFurnitureAsset is called, and both kinds share the same
 * containers. The two Set…ItemActive methods decide which kind is visible. Refresh methods read
 * presenter state and rewire each row's buttons; event callbacks re-run them over every cached
 * row, and BeforeClose removes red dots and drops the subscriptions.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Velrezo;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;


namespace Girl
{
    /// <summary>
    /// 新衣柜UI界面，用于装备管理和商店系统
    /// </summary>
    public class ClosetUI : BaseUI
    {
        /// <summary>
        /// Template cloned for both equipment and furniture main rows; both kinds land under
        /// closetContent.
        /// </summary>
        [AutoRef] private Transform equipItem; // 套件节点
        [AutoRef] private Transform closetContent; // 衣柜装备内容节点
        /// <summary>
        /// Template cloned for both equipment and furniture variant rows; both kinds land under
        /// seriesContent.
        /// </summary>
        [AutoRef] private Transform seriesItem; // 同套节点
        [AutoRef] private Transform seriesContent; // 同套内容节点
        [AutoRef] private Button hideSeries; // 隐藏同套按钮
        [AutoRef] private ScrollRect seriesScrollView; // 同套滚动视图

        /// <summary>
        /// Keyed by equipment id; holds a row only for equipment whose BuyCost is nonzero.
        /// </summary>
        private Dictionary<int, Transform> equipDct; // 套件列表
        /// <summary>
        /// Keyed by equipment id; holds a row for equipment with a nonzero BuyCost or a nonzero
        /// SeriesId, so it can contain ids that equipDct lacks.
        /// </summary>
        private Dictionary<int, Transform> seriesDct; // 同套列表
        /// <summary>
        /// Keyed by furniture id, filled only by LoadFurnitureAsset, with the same nonzero-BuyCost
        /// rule as equipDct.
        /// </summary>
        private Dictionary<int, Transform> furnitureDct; // 家具列表
        /// <summary>
        /// Keyed by furniture id, same BuyCost-or-SeriesId rule as seriesDct.
        /// </summary>
        private Dictionary<int, Transform> furniSeriDct; // 家具同套列表

        private RolePresenter rolePresenter;
        private DecoratePresenter decoratePresenter;

        /// <summary>
        /// Creates the maps once; later shows reuse the rows already stored in them instead of
        /// cloning new ones.
        /// </summary>
        protected override void AfterInit()
        {
            equipDct = new Dictionary<int, Transform>();
            seriesDct = new Dictionary<int, Transform>();
            furnitureDct = new Dictionary<int, Transform>();
            furniSeriDct = new Dictionary<int, Transform>();
            rolePresenter = Game.PresenterManager.Get<RolePresenter>();
            decoratePresenter = Game.PresenterManager.Get<DecoratePresenter>();

            hideSeries.onClick.AddListener(() => { Utility.SetActive(seriesScrollView, false); });
        }

        /// <summary>
        /// Rows are built or refreshed before the subscriptions, so no callback can run against
        /// half-filled maps. All three equipment events share one handler that refreshes every
        /// equipment row, and all three furniture events share the furniture handler.
        /// </summary>
        protected override void AfterShow()
        {
            LoadEquipAsset();
            // 装备购买事件订阅
            Game.EventManager.Subscribe(GameEventArgs<EquipBuyEventArgs>.EventId, EquipUpgradeEventCB);
            // 穿戴装备事件订阅
            Game.EventManager.Subscribe(GameEventArgs<RoleEquipEventArgs>.EventId, EquipUpgradeEventCB);
            // 装备升级事件订阅
            Game.EventManager.Subscribe(GameEventArgs<EquipUpgradeEventArgs>.EventId, EquipUpgradeEventCB);
            // 家具升级事件订阅
            Game.EventManager.Subscribe(GameEventArgs<FurnitureUpgradeEventArgs>.EventId, FurnitureUpgradeEventCB);
            // 家具购买事件订阅
            Game.EventManager.Subscribe(GameEventArgs<FurnitureBuyEventArgs>.EventId, FurnitureUpgradeEventCB);
            // 使用家具事件订阅
            Game.EventManager.Subscribe(GameEventArgs<UseFurnitureEventArgs>.EventId, FurnitureUpgradeEventCB);
        }


        /// <summary>
        /// The six Unsubscribe calls must stay paired with AfterShow's six Subscribe calls, using
        /// the same event ids and handlers.
        /// </summary>
        protected override void BeforeClose()
        {
            base.BeforeClose();
            RemoveRedDot();
            // 取消装备购买事件订阅
            Game.EventManager.Unsubscribe(GameEventArgs<EquipBuyEventArgs>.EventId, EquipUpgradeEventCB);
            // 取消穿戴装备事件订阅
            Game.EventManager.Unsubscribe(GameEventArgs<RoleEquipEventArgs>.EventId, EquipUpgradeEventCB);
            // 取消装备升级事件订阅
            Game.EventManager.Unsubscribe(GameEventArgs<EquipUpgradeEventArgs>.EventId, EquipUpgradeEventCB);
            // 取消家具升级事件订阅
            Game.EventManager.Unsubscribe(GameEventArgs<FurnitureUpgradeEventArgs>.EventId, FurnitureUpgradeEventCB);
            // 取消家具购买事件订阅
            Game.EventManager.Unsubscribe(GameEventArgs<FurnitureBuyEventArgs>.EventId, FurnitureUpgradeEventCB);
            // 取消使用家具事件订阅
            Game.EventManager.Unsubscribe(GameEventArgs<UseFurnitureEventArgs>.EventId, FurnitureUpgradeEventCB);
        }

        /// <summary>
        /// Makes two passes over EquipDct. The first builds or refreshes main rows, and the second
        /// builds variant rows that do not exist yet. Red dots are attached last, once equipDct is
        /// complete.
        /// </summary>
        private void LoadEquipAsset()
        {
            foreach (var info in rolePresenter.RoleInfo.Value.EquipDct.Values)
            {
                // A reused row is only refreshed; its Unlocked listener from creation is kept, so
                // no second listener is added.
                if (equipDct.ContainsKey(info.Id))
                {
                    StartCoroutine(RefreshClosetItem(equipDct[info.Id], info));
                    continue;
                }

                // Equipment with a BuyCost of 0 gets no main row, though it may still get a
                // variant row in the second pass.
                if (info.ConfData.BuyCost != 0)
                {
                    var item = Instantiate(equipItem, closetContent); // 创建套件节点 
                    item.Find<Text>("ItemName").text = info.ConfData.Name;
                    Utility.SetActive(item, true);

                    // Decides at click time from info.isBuy. The buy path refreshes this row
                    // directly. The upgrade path only plays a sound, so the row changes only if an
                    // event handled by EquipUpgradeEventCB follows.
                    item.Find<Button>("Unlocked").onClick.AddListener(() => // 购买或者升级
                    {
                        if (!info.isBuy)
                        {
                            if (!rolePresenter.TryBuyEquip(info.Id, out string warnTips)) // 购买套件
                            {
                                Game.UIManager.Show<WarnningPopupUI, string>(warnTips);
                                return;
                            }

                            StartCoroutine(RefreshClosetItem(item, info));
                        }
                        else
                        {
                            if (!rolePresenter.TryUpgradeEquip(info.Id, out string warnTips)) // 升级
                            {
                                Game.UIManager.Show<WarnningPopupUI, string>(warnTips);
                                // A failed upgrade plays the purify clip and a successful one the
                                // level-up clip.
                                Game.AudioManager.GetGroup<SEGroup>()?.Play("Resources/effect_purify.wav", 1f,
                                    0f, 1f,
                                    false, null);
                                return;
                            }
                            Game.AudioManager.GetGroup<SEGroup>()?.Play("Resources/effect_level_up.wav", 1f,
                                0f, 1f,
                                false, null);
                        }
                    });

                    // RefreshClosetItem has no yield return, so StartCoroutine runs it to the end
                    // at once. On the first load seriesDct is still empty here, so the icon comes
                    // from an Addressables load rather than a copy.
                    StartCoroutine(RefreshClosetItem(item, info));
                    equipDct.Add(info.Id, item);
                }
            }

            foreach (var data in rolePresenter.RoleInfo.Value.EquipDct.Values)
            {
                if (!seriesDct.ContainsKey(data.Id))
                {
                    // Example: BuyCost 0 with SeriesId 7 still gets a variant row; BuyCost 0 with
                    // SeriesId 0 gets none.
                    if (data.ConfData.BuyCost != 0 || data.ConfData.SeriesId != 0)
                    {
                        var item = Instantiate(seriesItem, seriesContent); // 创建套件节点 

                        // The sprite is set only when the asynchronous load completes, so the row
                        // shows the template image until then.
                        Addressables.LoadAssetAsync<Sprite>(data.ConfData.IconId).Completed +=
                            h => item.Find<Image>("ItemImg").sprite = h.Result;
                        item.Find<Text>("Locked/Condition").text = data.ConfData.Discription;

                        RefreshSeriesItem(item, data); // 刷新数据

                        seriesDct.Add(data.Id, item);
                    }
                }
            }

            // 初始化红点
            InitRedDot();
        }

        /// <summary>
        /// 设置装备节点显隐
        /// </summary>
        /// <param name="active"></param>
        public void SetEquipItemActive(bool active)
        {
            // The two kinds are always toggled opposite: true shows every equipment row and hides
            // every furniture row.
            equipDct.Values.Foreach(i => Utility.SetActive(i, active));
            furnitureDct.Values.Foreach(i => Utility.SetActive(i, !active));
        }

        /// <summary>
        /// 设置家具节点显隐
        /// </summary>
        /// <param name="active"></param>
        public void SetFurnitureItemActive(bool active)
        {
            // Mirror of SetEquipItemActive: true shows furniture rows and hides equipment rows.
            equipDct.Values.Foreach(i => Utility.SetActive(i, !active));
            furnitureDct.Values.Foreach(i => Utility.SetActive(i, active));
        }

        /// <summary>
        /// Mirrors LoadEquipAsset for furniture, but attaches red dots per row as it goes.
        /// </summary>
        public void LoadFurnitureAsset()
        {
            // This runs before any new row is cloned, so new furniture rows are activated
            // explicitly when they are created.
            SetFurnitureItemActive(true);
            foreach (var info in decoratePresenter.FurnitureInfo.Value.FurnitureDct.Values)
            {
                if (furnitureDct.ContainsKey(info.Id))
                {
                    StartCoroutine(RefreshFurnitureItem(furnitureDct[info.Id], info));
                    // RemoveRedDot took the dots when the closet closed, so they go back here.
                    AddFurnitureRedDots(furnitureDct[info.Id], info);
                    continue;
                }

                if (info.ConfData.BuyCost != 0)
                {
                    var item = Instantiate(equipItem, closetContent); // 创建套件节点 
                    item.Find<Text>("ItemName").text = info.ConfData.Name;
                    Utility.SetActive(item, true);

                    // Same buy-or-upgrade split as the equipment button. A successful upgrade
                    // refreshes the row only through FurnitureUpgradeEventCB, if a matching event
                    // is raised.
                    item.Find<Button>("Unlocked").onClick.AddListener(() => // 购买或者升级
                    {
                        if (!info.isBuy)
                        {
                            if (!decoratePresenter.TryBuyFurniture(info.Id, out string warnTips)) // 购买套件
                            {
                                Game.UIManager.Show<WarnningPopupUI, string>(warnTips);
                                return;
                            }

                            StartCoroutine(RefreshFurnitureItem(item, info));
                        }
                        else
                        {
                            if (!decoratePresenter.TryUpgradeFurniture(info.Id, out string warnTips)) // 升级
                            {
                                Game.UIManager.Show<WarnningPopupUI, string>(warnTips);
                                Game.AudioManager.GetGroup<SEGroup>()?.Play("Resources/effect_purify.wav", 1f,
                                    0f, 1f,
                                    false, null);
                                return;
                            }

                            Game.AudioManager.GetGroup<SEGroup>()?.Play("Resources/effect_level_up.wav", 1f,
                                0f, 1f,
                                false, null);
                        }
                    });

                    StartCoroutine(RefreshFurnitureItem(item, info));
                    furnitureDct.Add(info.Id, item);

                    // Furniture red dots are added here and when an existing node is refreshed,
                    // not in InitRedDot.
                    AddFurnitureRedDots(item, info);
                }
            }

            // Furniture variant rows are added to the same seriesContent as equipment variant
            // rows.
            foreach (var data in decoratePresenter.FurnitureInfo.Value.FurnitureDct.Values)
            {
                if (!furniSeriDct.ContainsKey(data.Id))
                {
                    if (data.ConfData.BuyCost != 0 || data.ConfData.SeriesId != 0)
                    {
                        var item = Instantiate(seriesItem, seriesContent); // 创建套件节点 

                        Addressables.LoadAssetAsync<Sprite>(data.ConfData.IconId).Completed +=
                            h => item.Find<Image>("ItemImg").sprite = h.Result;
                        item.Find<Text>("Locked/Condition").text = data.ConfData.Discription;

                        RefreshFurnitureSeriesItem(item, data); // 刷新数据

                        furniSeriDct.Add(data.Id, item);
                    }
                }
            }
        }

        /// <summary>
        /// The key is a fixed prefix plus the id, e.g. "升级家具" + 12.
        /// </summary>
        private void AddFurnitureRedDots(Transform item, DecorationInfo info)
        {
            // The upgrade dot goes on the Unlocked child, and the unlock and buy dots go on the
            // row itself. These are the two targets RemoveRedDot clears.
            Game.RedDotSystem.AddRedDot(item.Find("Unlocked"), RedDotType.NotifyFurnitureUpgrade + info.Id); // 衣柜升级家具红点
            Game.RedDotSystem.AddRedDot(item, RedDotType.NotifyFurnitureUnlock + info.Id); // 衣柜解锁家具红点
            // The buy dot is added only for furniture not yet bought.
            if (!info.isBuy)
                Game.RedDotSystem.AddRedDot(item, RedDotType.NotifyFurnitureBuy + info.Id); // 衣柜买家具红点
        }

        /// <summary>
        /// Selects the series head (Id equal to seriesId) plus every member whose SeriesId equals
        /// it. Example: for 100, items 100, 101 (SeriesId 100) and 102 (SeriesId 100) give three
        /// rows.
        /// </summary>
        private void ShowSeriesItem(int seriesId)
        {
            var series = rolePresenter.RoleInfo.Value.EquipDct.Values.Where(i =>
                i.ConfData.SeriesId == seriesId || i.Id == seriesId);

            Utility.SetActive(seriesScrollView, true);

            // Hides every active child of seriesContent, furniture variant rows included, so only
            // the chosen series stays visible.
            for (var i = 0; i < seriesContent.childCount; i++)
            {
                if (seriesContent.GetChild(i).gameObject.activeSelf)
                    Utility.SetActive(seriesContent.GetChild(i), false);
            }

            foreach (var info in series)
            {
                // Indexes seriesDct directly, so every selected id needs a variant row or this
                // throws KeyNotFoundException.
                if (!seriesDct[info.Id].gameObject.activeSelf)
                    Utility.SetActive(seriesDct[info.Id], true);
            }
        }

        /// <summary>
        /// Icon and equipped state come from the series head, EquipDct[SeriesId], not from
        /// equipInfo itself. The row then takes one of four states: locked, unlocked but not bought
        /// (buy), bought with the head not equipped (equip), or equipped (open variants).
        /// </summary>
        private IEnumerator RefreshClosetItem(Transform item, EquipInfo equipInfo)
        {
            // If the SeriesId is not a key in EquipDct, the row is left exactly as it was.
            if (!rolePresenter.RoleInfo.Value.EquipDct.ContainsKey(equipInfo.SeriesId))
                yield break;

            // HairTail rows are never updated here, so they keep their template or earlier state.
            if (equipInfo.ConfData.EquipType == EquipType.HairTail)
                yield break;

            var info = rolePresenter.RoleInfo.Value.EquipDct[equipInfo.SeriesId];

            // When the head has a variant row, its current sprite is copied, which may still be
            // the template image if that row's load has not finished.
            if (!seriesDct.ContainsKey(info.Id))
                Addressables.LoadAssetAsync<Sprite>(info.ConfData.IconId).Completed +=
                    h => item.Find<Image>("ItemImg").sprite = h.Result;
            else
                item.Find<Image>("ItemImg").sprite = seriesDct[info.Id].Find<Image>("ItemImg").sprite;

            if (!equipInfo.isUnlook) //未解锁
            {
                item.Find<Text>("useText").text = "";
                item.Find<Text>("ItemLv").text = ""; //等级
                item.Find<Text>("Locked/Condition").text = equipInfo.ConfData.Discription;
                Utility.SetActive(item.Find("Locked"), true);
                Utility.SetActive(item.Find("Unlocked"), false);
            }
            else
            {
                item.Find<Text>("ItemLv").text = $"{equipInfo.Level}级"; //等级
                Utility.SetActive(item.Find("Locked"), false);
                Utility.SetActive(item.Find("Unlocked"), true);

                if (!equipInfo.isBuy) //未购入
                {
                    item.Find<Text>("useText").text = "<color=#3CCE56>点击购买</color>";
                    item.Find<Text>("Unlocked/Price").text = equipInfo.ConfData.BuyCost.ToString();
                    // Each refresh clears the row's root Button before adding one listener, so
                    // repeated refreshes do not stack handlers. The Unlocked child button is
                    // separate and not touched.
                    item.GetComponent<Button>().onClick.RemoveAllListeners();
                    item.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        if (!rolePresenter.TryBuyEquip(equipInfo.Id, out string warnTips)) // 购买套件
                        {
                            Game.UIManager.Show<WarnningPopupUI, string>(warnTips);
                            return;
                        }

                        StartCoroutine(RefreshClosetItem(item, equipInfo));
                    });
                }
                else if (!info.isEquipped)
                {
                    item.Find<Text>("useText").text = "<color=#29C1F8>点击换装</color>";
                    // Shown price is BuyCost + UpgradeCost × Level; for example, 100 + 20 × 3 =
                    // 160.
                    item.Find<Text>("Unlocked/Price").text = (equipInfo.ConfData.BuyCost + equipInfo.ConfData.UpgradeCost * equipInfo.Level).ToString();
                    item.GetComponent<Button>().onClick.RemoveAllListeners();
                    item.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        Utility.SetActive(seriesScrollView, false);
                        // info is the head captured at refresh time, read again at click so a head
                        // equipped meanwhile makes the click only close the variant list.
                        if (info.isEquipped)
                            return;

                        if (!rolePresenter.TryEquipItem(equipInfo.Id, out string warnTips)) // 装备
                        {
                            Game.UIManager.Show<WarnningPopupUI, string>(warnTips);
                            return;
                        }

                        StartCoroutine(RefreshClosetItem(item, equipInfo));
                    });
                }
                else
                {
                    item.Find<Text>("useText").text = "<color=#D55AF8>点击换色</color>";
                    item.Find<Text>("Unlocked/Price").text = (equipInfo.ConfData.BuyCost + equipInfo.ConfData.UpgradeCost * equipInfo.Level).ToString();
                    item.GetComponent<Button>().onClick.RemoveAllListeners();
                    item.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // Passes this row's own id as the series id, matching the head and any
                        // item whose SeriesId equals it.
                        ShowSeriesItem(equipInfo.Id);
                    });
                }
            }
        }

        /// <summary>
        /// Locked variant rows only show the Locked overlay and return, keeping whatever listener
        /// an earlier refresh set.
        /// </summary>
        private void RefreshSeriesItem(Transform item, EquipInfo equipInfo)
        {
            Utility.SetActive(item.Find("Locked"), !equipInfo.isUnlook);

            if (!equipInfo.isUnlook)
                return;

            item.GetComponent<Button>().onClick.RemoveAllListeners();
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Clicking the head's own variant row does nothing; only true variants are
                // equipped.
                if (equipInfo.Id == equipInfo.SeriesId)
                    return;

                if (!rolePresenter.TryEquipItem(equipInfo.Id, out string warnTips)) // 装备
                {
                    Game.UIManager.Show<WarnningPopupUI, string>(warnTips);
                    return;
                }

                Debug.Log($"换装{equipInfo.ConfData.Name} 套件ID:{equipInfo.Id} 主件ID:{equipInfo.SeriesId}");

                if (!rolePresenter.RoleInfo.Value.EquipDct.ContainsKey(equipInfo.SeriesId))
                    return;

                var info = rolePresenter.RoleInfo.Value.EquipDct[equipInfo.SeriesId];
                // Indexes equipDct by SeriesId, which requires the head to have a main row
                // (nonzero BuyCost).
                StartCoroutine(RefreshClosetItem(equipDct[equipInfo.SeriesId], info)); //主页面
            });
        }

        /// <summary>
        /// 装备升级回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EquipUpgradeEventCB(object sender, GameEventArgs e)
        {
            // Ignores the event arguments and refreshes every cached row from current data. Each
            // cached id must still be a key in EquipDct, or the lookup throws.
            var equips = rolePresenter.RoleInfo.Value.EquipDct;

            foreach (var data in equipDct)
            {
                StartCoroutine(RefreshClosetItem(data.Value, equips[data.Key]));
            }

            foreach (var data in seriesDct)
            {
                RefreshSeriesItem(data.Value, equips[data.Key]);
            }
        }

        /// <summary>
        /// Same as ShowSeriesItem but over FurnitureDct and furniSeriDct; it also hides equipment
        /// variant rows.
        /// </summary>
        private void ShowFurnitureSeriesItem(int seriesId)
        {
            var series = decoratePresenter.FurnitureInfo.Value.FurnitureDct.Values.Where(i =>
                i.ConfData.SeriesId == seriesId || i.Id == seriesId);

            Utility.SetActive(seriesScrollView, true);

            for (var i = 0; i < seriesContent.childCount; i++)
            {
                if (seriesContent.GetChild(i).gameObject.activeSelf)
                    Utility.SetActive(seriesContent.GetChild(i), false);
            }

            foreach (var info in series)
            {
                if (!furniSeriDct[info.Id].gameObject.activeSelf)
                    Utility.SetActive(furniSeriDct[info.Id], true);
            }
        }

        /// <summary>
        /// Same four-state logic as RefreshClosetItem, with isUsed in place of isEquipped and no
        /// HairTail exception.
        /// </summary>
        private IEnumerator RefreshFurnitureItem(Transform item, DecorationInfo decorationInfo)
        {
            if (!decoratePresenter.FurnitureInfo.Value.FurnitureDct.ContainsKey(decorationInfo.SeriesId))
                yield break;

            var info = decoratePresenter.FurnitureInfo.Value.FurnitureDct[decorationInfo.SeriesId];

            if (!furniSeriDct.ContainsKey(info.Id))
                Addressables.LoadAssetAsync<Sprite>(info.ConfData.IconId).Completed +=
                    h => item.Find<Image>("ItemImg").sprite = h.Result;
            else
                item.Find<Image>("ItemImg").sprite = furniSeriDct[info.Id].Find<Image>("ItemImg").sprite;

            if (!decorationInfo.isUnlook) //未解锁
            {
                item.Find<Text>("useText").text = "";
                item.Find<Text>("ItemLv").text = ""; //等级
                item.Find<Text>("Locked/Condition").text = decorationInfo.ConfData.Discription;
                Utility.SetActive(item.Find("Locked"), true);
                Utility.SetActive(item.Find("Unlocked"), false);
            }
            else
            {
                item.Find<Text>("ItemLv").text = $"{decorationInfo.Level}级"; //等级
                Utility.SetActive(item.Find("Locked"), false);
                Utility.SetActive(item.Find("Unlocked"), true);

                if (!decorationInfo.isBuy) //未购入
                {
                    item.Find<Text>("useText").text = "<color=#3CCE56>点击购买</color>";
                    item.Find<Text>("Unlocked/Price").text = decorationInfo.ConfData.BuyCost.ToString();
                    item.GetComponent<Button>().onClick.RemoveAllListeners();
                    item.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        if (!decoratePresenter.TryBuyFurniture(decorationInfo.Id, out string warnTips)) // 购买套件
                        {
                            Game.UIManager.Show<WarnningPopupUI, string>(warnTips);
                            return;
                        }

                        StartCoroutine(RefreshFurnitureItem(item, decorationInfo));
                    });
                }
                else if (!info.isUsed)
                {
                    item.Find<Text>("useText").text = "<color=#29C1F8>点击使用</color>";
                    item.Find<Text>("Unlocked/Price").text = (decorationInfo.ConfData.BuyCost +
                                                   decorationInfo.ConfData.UpgradeCost * decorationInfo.Level)
                                                   .ToString();
                    item.GetComponent<Button>().onClick.RemoveAllListeners();
                    item.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        Utility.SetActive(seriesScrollView, false);
                        // Re-checks the head's isUsed at click time, because the captured info may
                        // have changed since this refresh.
                        if (info.isUsed)
                            return;

                        if (!decoratePresenter.TryUseItem(decorationInfo.Id, out string
                                warnTips)) // 装备
                        {
                            Game.UIManager.Show<WarnningPopupUI, string>(warnTips);
                            return;
                        }

                        StartCoroutine(RefreshFurnitureItem(item, decorationInfo));
                    });
                }
                else
                {
                    item.Find<Text>("useText").text = "<color=#D55AF8>点击更换</color>";
                    item.Find<Text>("Unlocked/Price").text = (decorationInfo.ConfData.BuyCost +
                                                    decorationInfo.ConfData.UpgradeCost * decorationInfo.Level)
                                                    .ToString();
                    item.GetComponent<Button>().onClick.RemoveAllListeners();
                    item.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // Opens the variant list for the series headed by this row's id.
                        ShowFurnitureSeriesItem(decorationInfo.Id);
                    });
                }
            }
        }

        /// <summary>
        /// Locked rows return after showing the overlay. Unlocked rows use the variant on click and
        /// then refresh the head's main row, which must exist in furnitureDct.
        /// </summary>
        private void RefreshFurnitureSeriesItem(Transform item, DecorationInfo decorationInfo)
        {
            Utility.SetActive(item.Find("Locked"), !decorationInfo.isUnlook);

            if (!decorationInfo.isUnlook)
                return;

            item.GetComponent<Button>().onClick.RemoveAllListeners();
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (decorationInfo.Id == decorationInfo.SeriesId)
                    return;

                if (!decoratePresenter.TryUseItem(decorationInfo.Id, out string warnTips)) // 装备
                {
                    Game.UIManager.Show<WarnningPopupUI, string>(warnTips);
                    return;
                }

                Debug.Log($"家具{decorationInfo.ConfData.Name} 套件ID:{decorationInfo.Id} 主件ID:{decorationInfo.SeriesId}");

                if (!decoratePresenter.FurnitureInfo.Value.FurnitureDct.ContainsKey(decorationInfo.SeriesId))
                    return;

                var info = decoratePresenter.FurnitureInfo.Value.FurnitureDct[decorationInfo.SeriesId];
                StartCoroutine(RefreshFurnitureItem(furnitureDct[decorationInfo.SeriesId], info)); //主页面
            });
        }

        /// <summary>
        /// 家具升级回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FurnitureUpgradeEventCB(object sender, GameEventArgs e)
        {
            // Refreshes every furniture main and variant row; cached ids must all still exist in
            // FurnitureDct.
            var furnitures = decoratePresenter.FurnitureInfo.Value.FurnitureDct;

            foreach (var data in furnitureDct)
            {
                StartCoroutine(RefreshFurnitureItem(data.Value, furnitures[data.Key]));
            }

            foreach (var data in furniSeriDct)
            {
                RefreshFurnitureSeriesItem(data.Value, furnitures[data.Key]);
            }
        }

        /// <summary>
        /// 初始化红点
        /// </summary>
        void InitRedDot()
        {
            // Equipment only, and only for ids with a main row. The buy dot is attached just for
            // items not yet bought at show time.
            foreach (var data in rolePresenter.RoleInfo.Value.EquipDct.Values)
            {
                if (equipDct.ContainsKey(data.Id))
                {
                    Game.RedDotSystem.AddRedDot(equipDct[data.Id].Find("Unlocked"), RedDotType.NotifyEquipUpgrade + data.Id); // 衣柜升级装备红点
                    Game.RedDotSystem.AddRedDot(equipDct[data.Id], RedDotType.NotifyEquipUnlock + data.Id); // 衣柜解锁装备红点
                    if (!data.isBuy)
                        Game.RedDotSystem.AddRedDot(equipDct[data.Id], RedDotType.NotifyEquipBuy + data.Id); // 衣柜买装备红点
                }
            }
        }

        /// <summary>
        /// 在页面关闭时删除所有页面红点
        /// </summary>
        void RemoveRedDot()
        {
            // Removes by target transform, once for the Unlocked child and once for the row, which
            // covers every dot type placed on each. Furniture rows are included even though only
            // LoadFurnitureAsset adds their dots.
            foreach (var data in rolePresenter.RoleInfo.Value.EquipDct.Values)
            {
                if (equipDct.ContainsKey(data.Id))
                {
                    Game.RedDotSystem.RemoveRedDot(equipDct[data.Id].Find("Unlocked")); // 衣柜升级装备红点
                    Game.RedDotSystem.RemoveRedDot(equipDct[data.Id]); // 衣柜买装备红点
                }
            }

            foreach (var dataF in decoratePresenter.FurnitureInfo.Value.FurnitureDct.Values)
            {
                if (furnitureDct.ContainsKey(dataF.Id))
                {
                    Game.RedDotSystem.RemoveRedDot(furnitureDct[dataF.Id].Find("Unlocked")); // 衣柜升级家具红点
                    Game.RedDotSystem.RemoveRedDot(furnitureDct[dataF.Id]); // 衣柜买家具红点
                }
            }
        }
    }
}
