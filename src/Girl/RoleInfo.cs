/*
 * Holds a role's five int stats, which share their names with the ones
 * ConversationItemController.Check reads, together with eight named equipment slots and an
 * int-keyed equipment dictionary.
 */
using System.Collections.Generic;

namespace Girl
{
    public class RoleInfo
    {
        /// <summary>
        /// 体力
        /// </summary>
        public int Stamina { get; set; }
        /// <summary>
        /// 情商
        /// </summary>
        public int EQ { get; set; }
        /// <summary>
        /// 魅力
        /// </summary>
        public int Charm { get; set; }
        /// <summary>
        /// 爱情
        /// </summary>
        public int Love { get; set; }
        /// <summary>
        /// 智商
        /// </summary>
        public int IQ { get; set; }


        public EquipInfo FaceEquip { get; set; }
        public EquipInfo ClothEquip { get; set; }
        public EquipInfo HairTailEquip { get; set; }
        public EquipInfo HairFrontEquip { get; set; }
        public EquipInfo HandEquip { get; set; }
        public EquipInfo ShoeEquip { get; set; }
        public EquipInfo LegEquip { get; set; }    
        public EquipInfo GrassesEquip { get; set; }

        /// <summary>
        /// Nothing here keeps this dictionary consistent with the named slot properties above.
        /// </summary>
        public Dictionary<int, EquipInfo> EquipDct { get; set; }
    }

}
