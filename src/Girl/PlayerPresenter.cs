/*
 * Holds the player's saved progress and stats and is the single place that changes them.
 * Initialize loads three storage items, seeds PlayerInfo on first run, clears daily ad limits on a
 * new calendar day and starts a timer that keeps the next-day red dot current. The TryAdd methods
 * share one pattern: a zero change does nothing and returns false, a change that would go below
 * zero returns false with an error, and otherwise the value is updated, saved and an event
 * carrying the requested change is published. Role stats are clamped to 0 to 100; stars and lives
 * are not clamped.
 */
namespace Girl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Velrezo;
    using UniRx;
    using UnityEngine;

    public class PlayerPresenter : PresenterBase
    {
        public IStorageItem<PlayerInfo> PlayerInfo { get; protected set; }

        public IStorageItem<BuyCarInfo> BuyCarInfo { get; protected set; }

        public IStorageItem<RoleInfo> RoleInfo { get; protected set; }

        public List<AchievementDef> Achievements
        {
            get
            {
                if (PlayerInfo.IsNullOrEmpty)
                    return new List<AchievementDef>();
                return BuyCarInfo.Value.Achievements;
            }
        }

        protected IDisposable countdownTimer;

        /// <summary>
        /// Storage items are fetched under fixed keys, so every PlayerPresenter reads and writes
        /// the same saved records.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            this.PlayerInfo = Game.StorageManager.GetOrCreate<PlayerInfo>("PlayerInfo");
            this.RoleInfo = Game.StorageManager.GetOrCreate<RoleInfo>("RoleInfo");
            this.BuyCarInfo = Game.StorageManager.GetOrCreate<BuyCarInfo>("BuyCarInfo");
            if (PlayerInfo.IsNullOrEmpty)
            {
                var constantsConfig = Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>();
                // First-run values: game day 1, stars and lives from ConstantsConfig, and the
                // guide flag on.
                PlayerInfo.Value = new PlayerInfo();
                PlayerInfo.Value.GameDay = 1;
                PlayerInfo.Value.Start = constantsConfig.Start;
                PlayerInfo.Value.Life = constantsConfig.Life;
                PlayerInfo.Value.isGuide = true;
                PlayerInfo.Value.Today = DateTime.Now;
                PlayerInfo.Save();
            }

            // Resets the daily ad limits on the first launch of a later calendar day.
            if (DateTime.Now.Date > PlayerInfo.Value.Today)
            {
                PlayerInfo.Value.AdStartLimit = 0;
                PlayerInfo.Value.AdLifeLimit = 0;
                PlayerInfo.Value.AdStaminaLimit = 0;
                // Today stores the full time, so on the same day its value is later than today's
                // midnight and the reset check stays false until the date changes.
                PlayerInfo.Value.Today = DateTime.Now;
                PlayerInfo.Save();
            }

            // Disposing the earlier timer first keeps a repeated Initialize from running two
            // timers.
            countdownTimer?.Dispose();
            countdownTimer = RegisterTimer(0, 1, _ => { Game.RedDotSystem.HandleEvent(GanGoNextDay(), RedDotType.NotifyNextDay); });
        }

        public int GetGameDay()
        {
            return PlayerInfo.Value.GameDay;
        }

        public int GetStart()
        {
            return PlayerInfo.Value.Start;
        }

        public int GetLife()
        {
            return PlayerInfo.Value.Life;
        }

        public int GetStamina()
        {
            return RoleInfo.Value.Stamina;
        }

        public int GetEQ()
        {
            return RoleInfo.Value.EQ;
        }

        public int GetCharm()
        {
            return RoleInfo.Value.Charm;
        }

        public int GetLove()
        {
            return RoleInfo.Value.Love;
        }

        public int GetIQ()
        {
            return RoleInfo.Value.IQ;
        }

        /// <summary>
        /// The next day opens only when stamina is 50 or less, for example 50 passes and 51 does
        /// not.
        /// </summary>
        public bool GanGoNextDay()
        {
            return GetStamina() <= 50;
        }

        /// <summary>
        /// Advances the day only under the stamina rule, refills stamina, flags a new daily bonus
        /// and publishes a day change; past day 7 it also ends the game.
        /// </summary>
        public bool TryAddGameDay(out string error)
        {
            error = "";
            if (!GanGoNextDay())
            {
                error = "体力低于50方可进入下一天";
                return false;
            }

            PlayerInfo.Value.GameDay++;
            // Adding 100 and clamping to 100 sets stamina to full whatever its value was.
            TryAddStamina(100, out error);
            PlayerInfo.Save();
            var bonusInfo = Game.StorageManager.GetOrCreate<BonusInfo>();
            bonusInfo.Value.haveBonus = true;
            bonusInfo.Save();
            Game.EventManager.Publish<PlayerGameDayEventArgs>(null);
            // A day counter above 7 ends the game, whose reset drops the daily bonus again.
            if (GetGameDay() > 7)
            {
                Game.PresenterManager.Get<GameEndPresenter>().GameEnding();
                return true;
            }
            return true;
        }

        /// <summary>
        /// Stars may only be spent down to zero: with 3 stars, adding -4 fails, raises the shortage
        /// event and leaves the count unchanged.
        /// </summary>
        public bool TryAddStart(int value, out string error)
        {
            Debug.Log($"TryAddStart:{value}");
            error = "";
            if (value == 0)
            {
                return false;
            }

            if (GetStart() + value < 0)
            {
                Game.EventManager.Publish<PlayerStartShortEventArgs>(null);
                error = "星星数量不足！";
                return false;
            }

            this.PlayerInfo.Value.Start += value;
            this.PlayerInfo.Save();
            // The event carries the requested change, which for stars always equals the actual
            // change since there is no clamp.
            Game.EventManager.Publish(GameEventArgs<PlayerStartEventArgs>.EventId, ReferencePool.Take<PlayerStartEventArgs>(i => i.Amount = value));

            return true;
        }

        public bool TryAddLife(int value, out string error)
        {
            Debug.Log($"TryAddLife:{value}");
            error = "";
            if (value == 0)
            {
                return false;
            }

            if (GetLife() + value < 0)
            {
                Game.EventManager.Publish<PlayerLifeShortEventArgs>(null);
                error = "红心不足！";
                return false;
            }

            // Lives have no upper bound here, only the check against going below zero.
            this.PlayerInfo.Value.Life += value;
            this.PlayerInfo.Save();
            Game.EventManager.Publish(GameEventArgs<PlayerLifeEventArgs>.EventId, ReferencePool.Take<PlayerLifeEventArgs>(i => i.Amount = value));
            return true;
        }

        /// <summary>
        /// Only stars, lives and stamina publish a shortage event on a failed spend; the other
        /// stats just return the error.
        /// </summary>
        public bool TryAddStamina(int value, out string error)
        {
            error = "";
            if (value == 0)
            {
                return false;
            }

            if (GetStamina() + value < 0)
            {
                error = "体力不足";
                Game.EventManager.Publish<PlayerStaminaShortEventArgs>(null);
                return false;
            }

            Debug.Log($"TryAddStamina:{value}");

            // Clamped to 0 to 100, so with stamina 95 adding 10 stores 100 while the published
            // amount is still 10.
            this.RoleInfo.Value.Stamina = Mathf.Clamp(this.RoleInfo.Value.Stamina += value, 0, 100);
            this.RoleInfo.Save();
            Game.EventManager.Publish(GameEventArgs<RoleStaminaEventArgs>.EventId,
                                      ReferencePool.Take<RoleStaminaEventArgs>(i => i.Amount = value));
            return true;
        }

        public bool TryAddEQ(int value, out string error)
        {
            error = "";
            if (value == 0)
            {
                return false;
            }

            if (GetEQ() + value < 0)
            {
                error = "情商不能低于0";
                return false;
            }

            Debug.Log($"TryAddEQ:{value}");

            // With EQ 95 adding 10 stores 100; the event still reports 10, so listeners see the
            // request rather than the stored change.
            this.RoleInfo.Value.EQ = Mathf.Clamp(this.RoleInfo.Value.EQ + value, 0, 100);
            this.RoleInfo.Save();
            Game.EventManager.Publish(GameEventArgs<RoleEQEventArgs>.EventId,
                                      ReferencePool.Take<RoleEQEventArgs>(i => i.Amount = value));
            return true;
        }

        public bool TryAddCharm(int value, out string error)
        {
            error = "";
            if (value == 0)
            {
                return false;
            }

            if (GetCharm() + value < 0)
            {
                error = "魅力不能低于0";
                return false;
            }

            Debug.Log($"TryAddCharm:{value}");

            this.RoleInfo.Value.Charm = Mathf.Clamp(this.RoleInfo.Value.Charm + value, 0, 100);
            this.RoleInfo.Save();
            Game.EventManager.Publish(GameEventArgs<RoleCharmEventArgs>.EventId,
                                      ReferencePool.Take<RoleCharmEventArgs>(i => i.Amount = value));
            return true;
        }

        public bool TryAddLove(int value, out string error)
        {
            error = "";
            if (value == 0)
            {
                return false;
            }

            if (GetLove() + value < 0)
            {
                error = "好感不能低于0";
                return false;
            }

            Debug.Log($"TryAddLove:{value}");

            this.RoleInfo.Value.Love = Mathf.Clamp(this.RoleInfo.Value.Love + value, 0, 100);
            this.RoleInfo.Save();
            Game.EventManager.Publish(GameEventArgs<RoleLoveEventArgs>.EventId,
                                      ReferencePool.Take<RoleLoveEventArgs>(i => i.Amount = value));
            return true;
        }

        public bool TryAddIQ(int value, out string error)
        {
            error = "";
            if (value == 0)
            {
                return false;
            }

            if (GetIQ() + value < 0)
            {
                error = "知识不能低于0";
                return false;
            }

            Debug.Log($"TryAddIQ:{value}");
            this.RoleInfo.Value.IQ = Mathf.Clamp(this.RoleInfo.Value.IQ + value, 0, 100);
            this.RoleInfo.Save();
            Game.EventManager.Publish(GameEventArgs<RoleIQEventArgs>.EventId,
                                      ReferencePool.Take<RoleIQEventArgs>(i => i.Amount = value));
            return true;
        }

        /// <summary>
        /// Restores game day, lives and all role stats from config and saves both records; stars,
        /// ad limits and the guide flag are left as they are.
        /// </summary>
        public void ResetPlayerData()
        {
            var constantsConfig = Game.ConfigManager.Get<GlobalConf>().GetData<ConstantsConfig>();
            var roleConf = Game.ConfigManager.Get<GlobalConf>().GetData<RoleConfig>();
            this.PlayerInfo.Value.GameDay = 1;
            this.PlayerInfo.Value.Life = constantsConfig.Life;
            this.RoleInfo.Value.Stamina = roleConf.Stamina;
            this.RoleInfo.Value.EQ = roleConf.EQ;
            this.RoleInfo.Value.Charm = roleConf.Charm;
            this.RoleInfo.Value.Love = roleConf.Love;
            this.RoleInfo.Value.IQ = roleConf.IQ;
            this.PlayerInfo.Save();
            this.RoleInfo.Save();

            Game.EventManager.Publish<PlayerGameDayEventArgs>(null);
        }
    }
}
