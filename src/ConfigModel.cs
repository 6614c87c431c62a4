/*
 * Holds a flat set of program settings as one mutable bag of auto-properties, with no constructor,
 * validation or behaviour of its own. Almost every value, including flags, counts, rates, times
 * and key text, is a string, so whatever fills or reads the model must convert it to and from
 * text. The only typed members are isEncrypted and configVersion. Property names are its only
 * keys, so renaming one breaks any reader or writer that maps by name, such as a JSON serializer.
 */
namespace ZalsaDex
{
    /// <summary>
    /// Every string property starts as null until assigned, so a partly filled instance mixes null
    /// with set values and readers must handle null for any setting.
    /// </summary>
    public class ConfigModel
    {



        /// <summary>
        /// Holds a second text payload beside the individual fields; nothing in this class keeps it
        /// in step with them.
        /// </summary>
        public string jsonString { get; set; }
        public string autoStartCheckBox { get; set; }
        /// <summary>
        /// Numeric settings are kept as text, so a value such as "10" or "0.5" is only a number
        /// after the caller parses it, and parsing can fail on empty or malformed text.
        /// </summary>
        public string onceAmountNumericUpDown { get; set; }
        public string totalCountNumericUpDown { get; set; }
        public string autoBuyCheckBox { get; set; }
        public string waterCheckBox { get; set; }
        public string waterCountNumericUpDown { get; set; }
        public string waterRateNumericUpDown { get; set; }
        /// <summary>
        /// Time settings are also plain strings; their format is whatever the writing code
        /// produced, and this class does not check it.
        /// </summary>
        public string buyTimePicker1 { get; set; }
        public string buyPositionComboBox { get; set; }
        public string buyHogaNumericUpDown { get; set; }
        public string waterResetBuyCheckBox { get; set; }
        public string waterProfitNumericUpDown { get; set; }
        public string autoSellCheckBox { get; set; }
        /// <summary>
        /// Suffixed names such as sellTypeCheckBox2 and sellTypeCheckBox3 are separate, unrelated
        /// properties here; the digit adds no grouping or ordering.
        /// </summary>
        public string sellTypeCheckBox2 { get; set; }
        public string divideCheckBox { get; set; }
        public string takeProfitNumericUpDown { get; set; }
        public string startProfitNumericUpDown { get; set; }
        public string stopProfitNumericUpDown { get; set; }
        public string stopLossCheckBox { get; set; }
        public string stopLossNumericUpDown { get; set; }
        public string sellHogaNumericUpDown { get; set; }
        public string timeSellCheckBox { get; set; }
        public string delaySellCheckBox { get; set; }
        public string timeSellNumericUpDown { get; set; }
        public string delaySellNumericUpDown { get; set; }
        public string buyTimeCheckBox { get; set; }
        public string takeProfitCheckBox { get; set; }
        /// <summary>
        /// The divide settings form parallel five-slot series (check, count, rate and later amount)
        /// sharing the suffixes 1 to 5; the shared digit is the only link between slots, and
        /// nothing here makes a filled count imply a filled rate.
        /// </summary>
        public string divideCheckBox1 { get; set; }
        public string divideCheckBox2 { get; set; }
        public string divideCheckBox3 { get; set; }
        public string divideCheckBox4 { get; set; }
        public string divideCheckBox5 { get; set; }
        public string divideCountNumericUpDown1 { get; set; }
        public string divideCountNumericUpDown2 { get; set; }
        public string divideCountNumericUpDown3 { get; set; }
        public string divideCountNumericUpDown4 { get; set; }
        public string divideCountNumericUpDown5 { get; set; }
        public string divideRateNumericUpDown1 { get; set; }
        public string divideRateNumericUpDown2 { get; set; }
        public string divideRateNumericUpDown3 { get; set; }
        public string divideRateNumericUpDown4 { get; set; }
        public string divideRateNumericUpDown5 { get; set; }
        /// <summary>
        /// Token and chat id text are stored the same way as any other setting, as plain string
        /// properties.
        /// </summary>
        public string telegramCheckBox { get; set; }
        public string telegramTokenTextBox { get; set; }
        public string telegramChatIdTextBox { get; set; }
        /// <summary>
        /// The water series repeats the five-slot pattern with check, count, rate and percent
        /// properties, each slot independent of the others.
        /// </summary>
        public string waterCheckBox1 { get; set; }
        public string waterCheckBox2 { get; set; }
        public string waterCheckBox3 { get; set; }
        public string waterCheckBox4 { get; set; }
        public string waterCheckBox5 { get; set; }
        public string waterCountNumericUpDown1 { get; set; }
        public string waterCountNumericUpDown2 { get; set; }
        public string waterCountNumericUpDown3 { get; set; }
        public string waterCountNumericUpDown4 { get; set; }
        public string waterCountNumericUpDown5 { get; set; }
        public string waterRateNumericUpDown1 { get; set; }
        public string waterRateNumericUpDown2 { get; set; }
        public string waterRateNumericUpDown3 { get; set; }
        public string waterRateNumericUpDown4 { get; set; }
        public string waterRateNumericUpDown5 { get; set; }
        public string waterPercentNumericUpDown1 { get; set; }
        public string waterPercentNumericUpDown2 { get; set; }
        public string waterPercentNumericUpDown3 { get; set; }
        public string waterPercentNumericUpDown4 { get; set; }
        public string waterPercentNumericUpDown5 { get; set; }
        /// <summary>
        /// A radio-button pair is saved as two separate strings, so this class cannot stop both
        /// from reading as selected or both as cleared.
        /// </summary>
        public string waterRadioButton1 { get; set; }
        public string waterRadioButton2 { get; set; }
        public string useOnecAmoutCheckBox { get; set; }
        public string sellRateAllCheckBox { get; set; }
        public string toolTipShowCheckBox { get; set; }
        public string buyCancelCheckBox { get; set; }
        public string sellCancelCheckBox { get; set; }
        /// <summary>
        /// Wait durations are stored as text like every other number; their unit is set by the code
        /// that reads them.
        /// </summary>
        public string buyWaitSecondNumericUpDown { get; set; }
        public string sellWaitSecondNumericUpDown { get; set; }
        /// <summary>
        /// Key and pass phrase text sit in ordinary string properties; the class itself neither
        /// encrypts nor masks them, and the isEncrypted flag below is only a recorded value.
        /// </summary>
        public string upbitSecretKeyTextBox { get; set; }
        public string upbitAccessKeyTextBox { get; set; }
        public string passPhraseTextBox { get; set; }
        public string buyItemUseCheckBox { get; set; }
        public string buyItemLevergeUseCheckBox { get; set; }
        public string exceptItemUseCheckBox { get; set; }
        public string searchAccountTermNumericUpDown { get; set; }
        public string searchAccountTermCheckBox { get; set; }
        /// <summary>
        /// Combo-box choices are kept as their text, so a reader comparing against fixed options
        /// must match the exact stored string.
        /// </summary>
        public string rsiMinuteComboBox { get; set; }
        public string rsiTermCheckBox { get; set; }
        public string rsiTermNumericUpDown { get; set; }
        public string divideResetSellCheckBox { get; set; }
        public string divideResetSellNumericUpDown { get; set; }
        public string buyTime2CheckBox { get; set; }
        public string buyTime2Picker1 { get; set; }
        public string buyTime2Picker2 { get; set; }
        public string allSellCheckBox { get; set; }
        /// <summary>
        /// Date and time values here follow the same rule as the other picker fields: plain strings
        /// in a format chosen elsewhere.
        /// </summary>
        public string allSellDateTimePicker { get; set; }
        public string allSellNumericUpDown { get; set; }
        public string lowRsiBuyCheckBox { get; set; }
        public string lowRsiRateStartNumericUpDown { get; set; }
        public string lowRsiRateEndNumericUpDown { get; set; }
        public string leverageNumericUpDown { get; set; }
        public string optionBuyComboBox { get; set; }
        public string buyCancelDirectCheckBox { get; set; }
        public string optionSellComboBox { get; set; }
        public string sellCancelDirectCheckBox { get; set; }
        public string stockLeverageNumericUpDown { get; set; }
        /// <summary>
        /// Another radio pair for the divide settings, again two independent strings with no
        /// exclusivity enforced.
        /// </summary>
        public string divideRadioButton1 { get; set; }
        public string divideRadioButton2 { get; set; }
        /// <summary>
        /// Amount slots 1 to 5 extend the divide series beside the earlier count and rate slots.
        /// </summary>
        public string divideAmountNumericUpDown1 { get; set; }
        public string divideAmountNumericUpDown2 { get; set; }
        public string divideAmountNumericUpDown3 { get; set; }
        public string divideAmountNumericUpDown4 { get; set; }
        public string divideAmountNumericUpDown5 { get; set; }
        public string marginModeComboBox { get; set; }
        public string waterReverseCheckBox { get; set; }
        public string waterReverseComboBox { get; set; }
        public string tradingviewReverseCheckBox { get; set; }
        public string approveKeyTextBox { get; set; }
        public string tradingviewCheckBox { get; set; }
        public string tradingviewRadioButton1 { get; set; }
        public string tradingviewRadioButton2 { get; set; }
        public string tradingviewPercentNumericUpDown { get; set; }
        public string tradingviewCountNumericUpDown { get; set; }
        public string tradingviewMaxCheckBox { get; set; }
        public string tradingviewMaxNumericUpDown { get; set; }
        public string tradingviewMaxCountCheckBox { get; set; }
        public string tradingviewMaxCountNumericUpDown { get; set; }
        /// <summary>
        /// isEncrypted and configVersion are the only non-string members; an instance whose setters
        /// were never called holds false and 0, so a model missing these fields looks unencrypted
        /// and version 0.
        /// </summary>
        public bool isEncrypted { get; set; }
        /// <summary>
        /// Whole-number version tag; nothing in this class compares or upgrades it, so its meaning
        /// rests on the code that reads it.
        /// </summary>
        public int configVersion { get; set; }
        /// <summary>
        /// The waterUp settings mirror the water series: a master check, five check slots, five
        /// count, rate and percent slots, then a radio pair.
        /// </summary>
        public string waterUpCheckBox { get; set; }
        public string waterUpCheckBox1 { get; set; }
        public string waterUpCheckBox2 { get; set; }
        public string waterUpCheckBox3 { get; set; }
        public string waterUpCheckBox4 { get; set; }
        public string waterUpCheckBox5 { get; set; }
        public string waterUpCountNumericUpDown1 { get; set; }
        public string waterUpCountNumericUpDown2 { get; set; }
        public string waterUpCountNumericUpDown3 { get; set; }
        public string waterUpCountNumericUpDown4 { get; set; }
        public string waterUpCountNumericUpDown5 { get; set; }
        public string waterUpRateNumericUpDown1 { get; set; }
        public string waterUpRateNumericUpDown2 { get; set; }
        public string waterUpRateNumericUpDown3 { get; set; }
        public string waterUpRateNumericUpDown4 { get; set; }
        public string waterUpRateNumericUpDown5 { get; set; }
        public string waterUpPercentNumericUpDown1 { get; set; }
        public string waterUpPercentNumericUpDown2 { get; set; }
        public string waterUpPercentNumericUpDown3 { get; set; }
        public string waterUpPercentNumericUpDown4 { get; set; }
        public string waterUpPercentNumericUpDown5 { get; set; }
        public string waterUpRadioButton1 { get; set; }
        public string waterUpRadioButton2 { get; set; }
        /// <summary>
        /// The divideLoss settings mirror the divide series with check, count, rate and amount
        /// slots 1 to 5 and a closing radio pair.
        /// </summary>
        public string divideLossCheckBox { get; set; }
        public string divideLossCheckBox1 { get; set; }
        public string divideLossCheckBox2 { get; set; }
        public string divideLossCheckBox3 { get; set; }
        public string divideLossCheckBox4 { get; set; }
        public string divideLossCheckBox5 { get; set; }
        public string divideLossCountNumericUpDown1 { get; set; }
        public string divideLossCountNumericUpDown2 { get; set; }
        public string divideLossCountNumericUpDown3 { get; set; }
        public string divideLossCountNumericUpDown4 { get; set; }
        public string divideLossCountNumericUpDown5 { get; set; }
        public string divideLossRateNumericUpDown1 { get; set; }
        public string divideLossRateNumericUpDown2 { get; set; }
        public string divideLossRateNumericUpDown3 { get; set; }
        public string divideLossRateNumericUpDown4 { get; set; }
        public string divideLossRateNumericUpDown5 { get; set; }
        public string divideLossAmountNumericUpDown1 { get; set; }
        public string divideLossAmountNumericUpDown2 { get; set; }
        public string divideLossAmountNumericUpDown3 { get; set; }
        public string divideLossAmountNumericUpDown4 { get; set; }
        public string divideLossAmountNumericUpDown5 { get; set; }
        public string divideLossRadioButton1 { get; set; }
        public string divideLossRadioButton2 { get; set; }
        /// <summary>
        /// The waterReverse radio pair, percent and count extend the earlier waterReverse check and
        /// combo properties.
        /// </summary>
        public string waterReverseRadioButton1 { get; set; }
        public string waterReverseRadioButton2 { get; set; }
        public string waterReversePercentNumericUpDown { get; set; }
        public string waterReverseCountNumericUpDown { get; set; }
        /// <summary>
        /// This third sell-type flag comes with its own start and stop profit values, kept apart
        /// from the unsuffixed startProfit and stopProfit properties.
        /// </summary>
        public string sellTypeCheckBox3 { get; set; }
        public string startProfitNumericUpDown3 { get; set; }
        public string stopProfitNumericUpDown3 { get; set; }
        /// <summary>
        /// The buy-all and sell-all flags close the model as two more text-held switches.
        /// </summary>
        public string autoBuyAllCheckBox { get; set; }
        public string autoSellAllCheckBox { get; set; }
    }
}
