using System;

namespace ZalsaDex
{
    /// <summary>
    /// 종목별 마지막 주문 (중복 주문 판정)
    /// </summary>
    public class OrderInfo
    {
        public string orderString { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
