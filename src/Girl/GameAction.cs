using System;

namespace Girl
{
    /// <summary>
    /// One step of a level script. It calls OnComplete when the script may go on.
    /// </summary>
    public interface GameAction
    {
        void RunAction(Action OnComplete);
    }
}
