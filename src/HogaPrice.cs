namespace ZalsaDex
{
    /// <summary>
    /// 호가 가격 계산 유틸리티 (MainForm이 생성만 하고 멤버는 쓰지 않음)
    /// </summary>
    public class HogaPrice
    {
    }
}
