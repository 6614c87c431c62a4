/*
 * Holds one item of the JSON array that backs the buy list and the exclude list. The constructor
 * sets all six properties at once.
 */
namespace ZalsaDex
{
    /// <summary>
    /// 매수종목, 제외종목 (자동 설정 파일의 JSON 배열 항목)
    /// </summary>
    public class AutoConfigModel
    {
        /// <summary>
        /// exceptButton_Click stores "제외종목" here. List removals match on this value together with
        /// 종목코드.
        /// </summary>
        public string 구분 { get; set; }
        public bool 사용여부 { get; set; }
        public string 종목코드 { get; set; }
        public string 종목명 { get; set; }
        public string 레버리지 { get; set; }
        public string 롱숏 { get; set; }

        public AutoConfigModel(string 구분, bool 사용여부, string 종목코드, string 종목명, string 레버리지, string 롱숏)
        {
            this.구분 = 구분;
            this.사용여부 = 사용여부;
            this.종목코드 = 종목코드;
            this.종목명 = 종목명;
            this.레버리지 = 레버리지;
            this.롱숏 = 롱숏;
        }
    }
}
