using System;
using Velrezo;

namespace Girl
{
    /// <summary>
    /// Study and housework give stars once their ready time in BonusInfo has passed, then wait an
    /// interval (minutes, from ConstantsConfig). The table bonus comes with each new day and is
    /// taken or given up through BonusUI.
    /// </summary>
    public class BonusPresenter : PresenterBase
    {
        public IStorageItem<BonusInfo> BonusInfo { get; protected set; }

        /// <summary>
        /// Set by GiveupBonus when it takes a bonus off the table: BonusUI closes, and so gives the
        /// bonus up, before it claims it.
        /// </summary>
        private bool bonusTaken;

        private ConstantsConfig Constants => Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>();

        public override void Initialize()
        {
            base.Initialize();
            BonusInfo = Game.StorageManager.GetOrCreate<BonusInfo>();
            if (BonusInfo.IsNullOrEmpty)
            {
                BonusInfo.Value = new BonusInfo();
                ResetBounsData();
            }
        }

        public int GetStudyResult()
        {
            return DateTime.Now >= BonusInfo.Value.Study ? Constants.GetStudy : 0;
        }

        public int GetHouseworkResult()
        {
            return DateTime.Now >= BonusInfo.Value.Housework ? Constants.GetHousework : 0;
        }

        public bool TryToStudy()
        {
            if (!Game.PresenterManager.Get<PlayerPresenter>().TryAddStart(GetStudyResult(), out _))
                return false;
            BonusInfo.Value.Study = DateTime.Now.AddMinutes(Constants.StudyInterval);
            BonusInfo.Save();
            Game.EventManager.Publish(GameEventArgs<GetStudyReward>.EventId, ReferencePool.Take<GetStudyReward>());
            return true;
        }

        public bool TryDoHousework()
        {
            if (!Game.PresenterManager.Get<PlayerPresenter>().TryAddStart(GetHouseworkResult(), out _))
                return false;
            BonusInfo.Value.Housework = DateTime.Now.AddMinutes(Constants.HouseworkInterval);
            BonusInfo.Save();
            Game.EventManager.Publish(GameEventArgs<GetHouseworkReward>.EventId, ReferencePool.Take<GetHouseworkReward>());
            return true;
        }

        /// <summary>
        /// Gives 100 + 10 per game day stars, three times that through the ad, for the bonus that
        /// the last GiveupBonus took off the table.
        /// </summary>
        public bool TryGetBonus(bool isAd, out string error)
        {
            error = "";
            if (!bonusTaken)
            {
                error = "今天没有奖励可以领取";
                return false;
            }

            var count = (100 + Game.PresenterManager.Get<PlayerPresenter>().GetGameDay() * 10) * (isAd ? 3 : 1);
            if (!Game.PresenterManager.Get<PlayerPresenter>().TryAddStart(count, out error))
                return false;
            bonusTaken = false;
            Game.EventManager.Publish(GameEventArgs<GetBonusEventArgs>.EventId, ReferencePool.Take<GetBonusEventArgs>());
            return true;
        }

        public void GiveupBonus()
        {
            bonusTaken = BonusInfo.Value.haveBonus;
            BonusInfo.Value.haveBonus = false;
            BonusInfo.Save();
        }

        /// <summary>
        /// A new run: study and housework ready now, no bonus on the table.
        /// </summary>
        public void ResetBounsData()
        {
            BonusInfo.Value.Study = DateTime.Now;
            BonusInfo.Value.Housework = DateTime.Now;
            BonusInfo.Value.haveBonus = false;
            bonusTaken = false;
            BonusInfo.Save();
        }
    }
}
