/*
 * Static app credentials read by AdsManager.Awake and placement ids passed to LoadVideo;
 * AdsThripleReward and AdsAddCapacity hold equal strings, so a pending request for one blocks the
 * other.
 */
namespace Girl
{
    public static class Advertise
    {
        public static string AppKey = "YOUR_APP_KEY";
        public static string AppID = "YOUR_APP_ID";

        public static string AdsStart = "YOUR_PLACEMENT_ID_START";

        public static string AdsLife = "YOUR_PLACEMENT_ID_LIFE";
        public static string AdsStamina = "YOUR_PLACEMENT_ID_STAMINA";
        public static string AdsDayBonus = "YOUR_PLACEMENT_ID_DAY_BONUS";
        public static string AdsThripleReward = "YOUR_PLACEMENT_ID_REWARD";
        public static string AdsAddCapacity = "YOUR_PLACEMENT_ID_REWARD";
    }
}
