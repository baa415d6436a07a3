/*
 * Integer setup values: the five stats that also appear on RoleInfo, plus ids named after
 * clothing, hair and furniture slots. It has no logic.
 */
namespace Girl
{
    public class RoleConfig
    {
        public int Stamina { get; set; }
        public int EQ { get; set; }
        public int Charm { get; set; }
        public int Love { get; set; }
        public int IQ { get; set; }
        public int FaceId { get; set; }
        public int ClothId { get; set; }
        public int HairFrontId { get; set; }
        public int HairTailId { get; set; }
        public int LegId { get; set; }
        public int ShoeId { get; set; }
        public int BedId { get; set; }
        public int ClockId { get; set; }
        public int DeskId { get; set; }
        public int PictureId { get; set; }
    }
}
