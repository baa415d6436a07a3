/*
 * Declares six event argument types with no payload. The first three names have no EventArgs
 * suffix, unlike the others.
 */
using Velrezo;
namespace Girl
{
    public class GetStudyReward : GameEventArgs<GetStudyReward>
    {
    }
    public class GetHouseworkReward : GameEventArgs<GetHouseworkReward>
    {
    }

    public class GetResetReward : GameEventArgs<GetResetReward>
    {
    }

    public class FinishDailyTaskEventArgs : GameEventArgs<FinishDailyTaskEventArgs>
    {
    }

    public class GetTaskRewardEventArgs : GameEventArgs<GetTaskRewardEventArgs>
    {
    }

    public class GetBonusEventArgs : GameEventArgs<GetBonusEventArgs>
    {       
    }
}
