/*
 * Declares player event argument types on GameEventArgs. PlayerStartEventArgs and
 * PlayerLifeEventArgs carry an Amount, and the other six carry no data.
 */
using Velrezo;
using UnityEngine;
namespace Girl
{
    public class PassLevelEventArgs : GameEventArgs<PassLevelEventArgs>
    {
    }

    public class PlayerGameDayEventArgs : GameEventArgs<PlayerGameDayEventArgs>
    {
    }

    public class PlayerStartEventArgs : GameEventArgs<PlayerStartEventArgs>
    {
        /// <summary>
        /// An unbounded int; its sign and meaning are set by whoever raises the event.
        /// </summary>
        public int Amount { get; set; }
    }

    public class PlayerLifeEventArgs : GameEventArgs<PlayerLifeEventArgs>
    {
        public int Amount { get; set; }
    }

    public class PlayerStartShortEventArgs : GameEventArgs<PlayerStartShortEventArgs>
    {
    }
    public class PlayerLifeShortEventArgs : GameEventArgs<PlayerLifeShortEventArgs>
    {
    }

    public class PlayerStaminaShortEventArgs : GameEventArgs<PlayerStaminaShortEventArgs>
    {
    }

    public class PlayerEndingEventArgs : GameEventArgs<PlayerEndingEventArgs> 
    {
    }

}
