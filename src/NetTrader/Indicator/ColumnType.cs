/*
 * Six price-series columns, numbered Open 0 through AdjClose 5.
 */
namespace NetTrader.Indicator
{
    public enum ColumnType
    {
        Open = 0,
        High = 1,
        Low = 2,
        Close = 3,
        Volume = 4,
        AdjClose = 5
    }
}
