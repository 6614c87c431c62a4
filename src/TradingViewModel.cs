namespace ZalsaDex
{
    /// <summary>
    /// 트레이딩뷰 신호 및 중계서버 제어 메시지
    /// </summary>
    public class TradingViewModel
    {
        public string type { get; set; }
        public string exchange { get; set; }
        public string ticker { get; set; }
        public string price { get; set; }
        public string position { get; set; }
        public string action { get; set; }
        public string timenow { get; set; }
    }
}
