namespace Girl
{
    /// <summary>
    /// Count is the stock held for this car, and Level ties it to a tier.
    /// </summary>
    public class CarInfo
    {
        public int Id { get; set; }
        /// <summary>
        /// 说明
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public int Price { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// 对应等级
        /// </summary>
        public int Level { get; set; }
    }
}
