/*
 * A plain record with no behavior: thirteen string properties and one bool, 매도제외, all with public
 * getters and setters. Even counts and rates are held as text, and a property that was never set
 * stays null.
 */
namespace ZalsaDex
{
    /// <summary>
    /// 포지션별 주문 기록 (주문 파일에 저장)
    /// </summary>
    public class OrderModel
    {
        public string 종목코드 { get; set; }
        public string 포지션 { get; set; }
        public string 구분 { get; set; }
        public string 매매가능수량 { get; set; }
        public string 분할매수횟수 { get; set; }
        public string 분할매도횟수 { get; set; }
        public string 분할매수횟수이익 { get; set; }
        public string 분할매도횟수손실 { get; set; }
        public string 목표수익율 { get; set; }
        public string 스탑기준율 { get; set; }
        public string 목표수익율손실 { get; set; }
        public string 스탑기준율손실 { get; set; }
        public string 트레이딩뷰매수횟수 { get; set; }
        public bool 매도제외 { get; set; }
    }
}
