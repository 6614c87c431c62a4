/*
 * A plain data holder. The constructor copies the instrument code, name and position into settable
 * properties, with no checks on null or empty values.
 */
namespace ZalsaDex
{
    /// <summary>
    /// 물타기, 불타기, 분할손절 차단 목록 항목
    /// </summary>
    public class ItemInfo
    {
        public string itemCode { get; set; }
        public string itemName { get; set; }
        public string position { get; set; }

        public ItemInfo(string itemCode, string itemName, string position)
        {
            this.itemCode = itemCode;
            this.itemName = itemName;
            this.position = position;
        }
    }
}
