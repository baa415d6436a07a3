using System.Collections.Generic;
namespace Girl
{
    /// <summary>
    /// The four named slots hold what is placed. FurnitureDct holds the decorations by id.
    /// </summary>
    public class FurnitureInfo
    {       
        /// <summary>
        /// 床
        /// </summary>
        public DecorationInfo Bed { get; set; }
        /// <summary>
        /// 画
        /// </summary>
        public DecorationInfo Picture { get; set; }
        /// <summary>
        /// 书桌
        /// </summary>
        public DecorationInfo Desk { get; set; }
        /// <summary>
        /// 钟表
        /// </summary>
        public DecorationInfo Clock { get; set; }

        public Dictionary<int, DecorationInfo> FurnitureDct { get; set; }
    }
}
