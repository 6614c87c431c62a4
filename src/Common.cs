using System.Collections.Generic;

namespace ZalsaDex
{
    /// <summary>
    /// MainForm과 OkxAPI가 함께 쓰는 상태
    /// </summary>
    public static class Common
    {
        // 거래소 로그인 여부
        public static bool isLogin = false;

        // 보유 포지션별 주문 기록
        public static List<OrderModel> orderList = new List<OrderModel>();

        // 전체 USDT 무기한 종목
        public static List<OkxModel.OkxTicker> marketList = new List<OkxModel.OkxTicker>();

        // 거래대금 상위 종목, 보유 종목 코드
        public static List<string> coinHighList = new List<string>();
        public static List<string> coinAccountList = new List<string>();

        // 매수종목, 제외종목
        public static List<AutoConfigModel> autoConfigList = new List<AutoConfigModel>();
    }
}
