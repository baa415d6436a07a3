/*
 * Declares event argument types that each derive from GameEventArgs over their own class. Most
 * carry no data: GoToStateArgs carries a StateId, ChangePriceEventArgs a Message, and
 * BuyCarSucceesEventArgs a CarId.
 */
using Velrezo;
using UnityEngine;
namespace Girl
{
    public class OnBuyCarArgs : GameEventArgs<OnBuyCarArgs>
    {
    }

    public class OnRestartBuyCarArgs : GameEventArgs<OnRestartBuyCarArgs>
    {
    }

    public class BuyCarOverEventArgs : GameEventArgs<BuyCarOverEventArgs>
    {
    }

    public class GoToStateArgs : GameEventArgs<GoToStateArgs>
    {
        /// <summary>
        /// A plain int id for the target state; nothing here checks its range.
        /// </summary>
        public int StateId { get; set; }
    }

    public class MoneyChangeEventArgs : GameEventArgs<MoneyChangeEventArgs>
    {
    }

    public class AddCapacityEventArgs : GameEventArgs<AddCapacityEventArgs>
    {
    }

    public class ChangePriceEventArgs : GameEventArgs<ChangePriceEventArgs>
    {
        public string Message { get; set; }
    }

    public class BuyCarSucceesEventArgs : GameEventArgs<BuyCarSucceesEventArgs>
    {
        public int CarId { get; set; }
    }
}
