/*
 * Holds integer tuning values, such as starting amounts, intervals, ad limits, round, capacity and
 * money settings, and costs. It has no logic, so the meaning and unit of each value depend on the
 * code that reads it.
 */
namespace Girl
{
    public class ConstantsConfig
    {
        public int Start { get; set; }
        public int Life { get; set; }
        public int StudyInterval { get; set; }
        public int HouseworkInterval { get; set; }
        public int ResetInterval { get; set; }
        public int GetStudy { get; set; }
        public int GetHousework { get; set; }
        public int GetReset { get; set; }
        /// <summary>
        /// The three ad limits share their names with fields in PlayerInfo, but nothing in this
        /// class links the two.
        /// </summary>
        public int AdStartLimit { get; set; }
        public int AdLifeLimit { get; set; }
        public int AdStaminaLimit { get; set; }
        public int AdStart { get; set; }
        public int AdLife { get; set; }
        public int AdStamina { get; set; }
        public int NextDayCostStamina { get; set; }
        public int Round { get; set; }
        public int AddRound { get; set; }
        public int InitCapacity { get; set; }
        public int AddRoundLimit { get; set; }
        public int CapacityLimit { get; set; }
        public int AddCapacity { get; set; }
        public int AddCapacityPrice { get; set; }
        public int AddMoney { get; set; }

        public int InitMoney { get; set; }
        public int AddMoneyLimit { get; set; }
        public int BuyCarNeedStamina { get; set; }
    }
}
