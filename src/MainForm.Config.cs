/*
 * Saves the form's settings to a file, keeping key and token inputs either masked or shown in full
 * while their real values stay in private fields rather than in the text boxes. ApplyKeyMask
 * switches a box between an editable full view and a read-only masked view, and
 * SyncVisibleKeyValues relies on that ReadOnly flag to tell which boxes hold real text. saveConfig
 * runs the sync first, then builds one JSON object from control states plus the six secret fields
 * passed through CommonFunction.EncryptField. It then writes the text to
 * Constants.CONFIG_FILE_PATH, calls loadConfig and reports success in messageTextBox.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalsaDex
{
    public partial class MainForm
    {
        /// <summary>
        /// 키 입력란의 마스킹 표시 상태를 갱신
        /// </summary>
        private void ApplyKeyMask(TextBox tb, System.Windows.Forms.Button btn, string value, bool visible, int showStart = 0, int showEnd = 0)
        {
            // An empty or null value is never masked, even when visible is false, so the box stays
            // editable and the user can type a first key into it. Example: value "ABC" with
            // visible false takes the else branch, while value "" with visible false lands here
            // and shows an empty editable box.
            if (visible || string.IsNullOrEmpty(value))
            {
                // ReadOnly doubles as the marker that the box holds the real value;
                // SyncVisibleKeyValues copies text back only from boxes where this is false, so it
                // must be cleared here.
                tb.ReadOnly = false;
                // When visible is false this branch was reached only because value is empty, so an
                // empty string is shown instead of the value itself.
                tb.Text = visible ? value : "";
                // Restores the normal text colour in case the box was grey from an earlier masked
                // state.
                tb.ForeColor = System.Drawing.SystemColors.WindowText;
                // While the box shows its full value the button offers to hide it again; "숨기기"
                // means hide.
                btn.Text = "숨기기";
            }
            else
            {
                // Making the masked box read-only keeps the user from editing the masked text, and
                // tells SyncVisibleKeyValues not to copy it over the real value.
                tb.ReadOnly = true;
                // The box displays only the result of CommonFunction.GetMaskedValue; showStart and
                // showEnd are passed through unchanged and default to 0 when the caller omits
                // them.
                tb.Text = CommonFunction.GetMaskedValue(value, showStart, showEnd);
                // Grey text sets the masked state apart from the editable state, which uses
                // WindowText.
                tb.ForeColor = System.Drawing.Color.Gray;
                // In the masked state the button offers to reveal the value; "보기" means show.
                btn.Text = "보기";
            }
        }

        /// <summary>
        /// 저장 직전: 편집 중인(언마스킹된) 입력값을 메모리 필드에 반영
        /// </summary>
        private void SyncVisibleKeyValues()
        {
            // Each of these six lines copies a box only when it is editable, meaning it shows the
            // real value. A read-only box holds masked text, so its field is left as it is;
            // copying it would replace the stored key with its masked form.
            if (!accessKeyTextBox.ReadOnly) _accessKeyValue = accessKeyTextBox.Text;
            if (!secretKeyTextBox.ReadOnly) _secretKeyValue = secretKeyTextBox.Text;
            if (!passPhraseTextBox.ReadOnly) _passPhraseValue = passPhraseTextBox.Text;
            if (!telegramTokenTextBox.ReadOnly) _tokenValue = telegramTokenTextBox.Text;
            if (!telegramChatIdTextBox.ReadOnly) _chatIdValue = telegramChatIdTextBox.Text;
            // The six fields updated here are the same six that saveConfig encrypts, so every
            // secret that can be edited in place is synced before it is written.
            if (!approveKeyTextBox.ReadOnly) _approveKeyValue = approveKeyTextBox.Text;
        }

        /// <summary>
        /// Handler for the save button; all syncing, encrypting, writing and reporting happens in
        /// saveConfig.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {
            // Any exception thrown inside saveConfig reaches this handler uncaught, because
            // neither method has a try block.
            saveConfig();
        }

        /// <summary>
        /// Writes every setting on the form to the configuration file, then calls loadConfig and
        /// reports success. The steps run in a fixed order: sync, build, write, reload, report. If
        /// any step throws, the later steps are skipped and no success message appears.
        /// </summary>
        private void saveConfig()
        {
            // Must run before the JSON is built. Otherwise a key edited in an unmasked box would
            // not reach its private field, and the older field value would be encrypted and saved
            // instead.
            SyncVisibleKeyValues();
            // Each property name is the key under which that setting is stored, so renaming a key
            // changes the file format even if the control keeps its name. Check boxes and radio
            // buttons store bools, NumericUpDown controls store their decimal Value, and time
            // pickers and combo boxes store their display Text. "toolTipShowCheckBox" takes the
            // _toolTipEnabled field rather than a control's state. The six secrets are read from
            // their private fields, not from the text boxes, and pass through
            // CommonFunction.EncryptField. The last two properties, isEncrypted true and
            // configVersion 2, are written unchanged on every save.
            string configJson = JsonConvert.SerializeObject(new JObject(
                                    new JProperty("autoStartCheckBox", autoStartCheckBox.Checked),
                                    new JProperty("onceAmountNumericUpDown", onceAmountNumericUpDown.Value),
                                    new JProperty("totalCountNumericUpDown", totalCountNumericUpDown.Value),
                                    new JProperty("autoBuyCheckBox", autoBuyCheckBox.Checked),
                                    new JProperty("waterCheckBox", waterCheckBox.Checked),
                                    new JProperty("buyTimePicker1", buyTimePicker1.Text),
                                    new JProperty("buyPositionComboBox", buyPositionComboBox.Text),
                                    new JProperty("waterResetBuyCheckBox", waterResetBuyCheckBox.Checked),
                                    new JProperty("waterProfitNumericUpDown", waterProfitNumericUpDown.Value),
                                    new JProperty("autoSellCheckBox", autoSellCheckBox.Checked),
                                    new JProperty("sellTypeCheckBox2", sellTypeCheckBox2.Checked),
                                    new JProperty("divideCheckBox", divideCheckBox.Checked),
                                    new JProperty("takeProfitNumericUpDown", takeProfitNumericUpDown.Value),
                                    new JProperty("startProfitNumericUpDown", startProfitNumericUpDown.Value),
                                    new JProperty("stopProfitNumericUpDown", stopProfitNumericUpDown.Value),
                                    new JProperty("stopLossCheckBox", stopLossCheckBox.Checked),
                                    new JProperty("stopLossNumericUpDown", stopLossNumericUpDown.Value),
                                    new JProperty("takeProfitCheckBox", takeProfitCheckBox.Checked),
                                    new JProperty("buyTimeCheckBox", buyTimeCheckBox.Checked),
                                    new JProperty("divideCheckBox1", divideCheckBox1.Checked),
                                    new JProperty("divideCheckBox2", divideCheckBox2.Checked),
                                    new JProperty("divideCheckBox3", divideCheckBox3.Checked),
                                    new JProperty("divideCheckBox4", divideCheckBox4.Checked),
                                    new JProperty("divideCheckBox5", divideCheckBox5.Checked),
                                    new JProperty("divideCountNumericUpDown1", divideCountNumericUpDown1.Value),
                                    new JProperty("divideCountNumericUpDown2", divideCountNumericUpDown2.Value),
                                    new JProperty("divideCountNumericUpDown3", divideCountNumericUpDown3.Value),
                                    new JProperty("divideCountNumericUpDown4", divideCountNumericUpDown4.Value),
                                    new JProperty("divideCountNumericUpDown5", divideCountNumericUpDown5.Value),
                                    new JProperty("divideRateNumericUpDown1", divideRateNumericUpDown1.Value),
                                    new JProperty("divideRateNumericUpDown2", divideRateNumericUpDown2.Value),
                                    new JProperty("divideRateNumericUpDown3", divideRateNumericUpDown3.Value),
                                    new JProperty("divideRateNumericUpDown4", divideRateNumericUpDown4.Value),
                                    new JProperty("divideRateNumericUpDown5", divideRateNumericUpDown5.Value),
                                    new JProperty("telegramCheckBox", telegramCheckBox.Checked),
                                    new JProperty("telegramTokenTextBox", CommonFunction.EncryptField(_tokenValue)),
                                    new JProperty("telegramChatIdTextBox", CommonFunction.EncryptField(_chatIdValue)),
                                    new JProperty("waterCheckBox1", waterCheckBox1.Checked),
                                    new JProperty("waterCheckBox2", waterCheckBox2.Checked),
                                    new JProperty("waterCheckBox3", waterCheckBox3.Checked),
                                    new JProperty("waterCheckBox4", waterCheckBox4.Checked),
                                    new JProperty("waterCheckBox5", waterCheckBox5.Checked),
                                    new JProperty("waterCountNumericUpDown1", waterCountNumericUpDown1.Value),
                                    new JProperty("waterCountNumericUpDown2", waterCountNumericUpDown2.Value),
                                    new JProperty("waterCountNumericUpDown3", waterCountNumericUpDown3.Value),
                                    new JProperty("waterCountNumericUpDown4", waterCountNumericUpDown4.Value),
                                    new JProperty("waterCountNumericUpDown5", waterCountNumericUpDown5.Value),
                                    new JProperty("waterRateNumericUpDown1", waterRateNumericUpDown1.Value),
                                    new JProperty("waterRateNumericUpDown2", waterRateNumericUpDown2.Value),
                                    new JProperty("waterRateNumericUpDown3", waterRateNumericUpDown3.Value),
                                    new JProperty("waterRateNumericUpDown4", waterRateNumericUpDown4.Value),
                                    new JProperty("waterRateNumericUpDown5", waterRateNumericUpDown5.Value),
                                    new JProperty("waterPercentNumericUpDown1", waterPercentNumericUpDown1.Value),
                                    new JProperty("waterPercentNumericUpDown2", waterPercentNumericUpDown2.Value),
                                    new JProperty("waterPercentNumericUpDown3", waterPercentNumericUpDown3.Value),
                                    new JProperty("waterPercentNumericUpDown4", waterPercentNumericUpDown4.Value),
                                    new JProperty("waterPercentNumericUpDown5", waterPercentNumericUpDown5.Value),
                                    new JProperty("waterRadioButton1", waterRadioButton1.Checked),
                                    new JProperty("waterRadioButton2", waterRadioButton2.Checked),
                                    new JProperty("toolTipShowCheckBox", _toolTipEnabled),
                                    new JProperty("buyCancelCheckBox", buyCancelCheckBox.Checked),
                                    new JProperty("sellCancelCheckBox", sellCancelCheckBox.Checked),
                                    new JProperty("buyWaitSecondNumericUpDown", buyWaitSecondNumericUpDown.Value),
                                    new JProperty("sellWaitSecondNumericUpDown", sellWaitSecondNumericUpDown.Value),
                                    new JProperty("upbitAccessKeyTextBox", CommonFunction.EncryptField(_accessKeyValue)),
                                    new JProperty("upbitSecretKeyTextBox", CommonFunction.EncryptField(_secretKeyValue)),
                                    new JProperty("passPhraseTextBox", CommonFunction.EncryptField(_passPhraseValue)),
                                    new JProperty("searchAccountTermNumericUpDown", searchAccountTermNumericUpDown.Value),
                                    new JProperty("searchAccountTermCheckBox", searchAccountTermCheckBox.Checked),
                                    new JProperty("divideResetSellCheckBox", divideResetSellCheckBox.Checked),
                                    new JProperty("divideResetSellNumericUpDown", divideResetSellNumericUpDown.Value),
                                    new JProperty("buyTime2CheckBox", buyTime2CheckBox.Checked),
                                    new JProperty("buyTime2Picker1", buyTime2Picker1.Text),
                                    new JProperty("buyTime2Picker2", buyTime2Picker2.Text),
                                    new JProperty("allSellCheckBox", allSellCheckBox.Checked),
                                    new JProperty("allSellDateTimePicker", allSellDateTimePicker.Text),
                                    new JProperty("timeSellCheckBox", timeSellCheckBox.Checked),
                                    new JProperty("timeSellNumericUpDown", timeSellNumericUpDown.Value),
                                    new JProperty("allSellNumericUpDown", allSellNumericUpDown.Value),
                                    new JProperty("leverageNumericUpDown", leverageNumericUpDown.Value),
                                    new JProperty("optionBuyComboBox", optionBuyComboBox.Text),
                                    new JProperty("buyCancelDirectCheckBox", buyCancelDirectCheckBox.Checked),
                                    new JProperty("optionSellComboBox", optionSellComboBox.Text),
                                    new JProperty("sellCancelDirectCheckBox", sellCancelDirectCheckBox.Checked),
                                    new JProperty("stockLeverageNumericUpDown", stockLeverageNumericUpDown.Value),
                                    new JProperty("buyItemUseCheckBox", buyItemUseCheckBox.Checked),
                                    new JProperty("buyItemLevergeUseCheckBox", buyItemLeverageUseCheckBox.Checked),
                                    new JProperty("exceptItemUseCheckBox", exceptItemUseCheckBox.Checked),
                                    new JProperty("divideRadioButton1", divideRadioButton1.Checked),
                                    new JProperty("divideRadioButton2", divideRadioButton2.Checked),
                                    new JProperty("divideAmountNumericUpDown1", divideAmountNumericUpDown1.Value),
                                    new JProperty("divideAmountNumericUpDown2", divideAmountNumericUpDown2.Value),
                                    new JProperty("divideAmountNumericUpDown3", divideAmountNumericUpDown3.Value),
                                    new JProperty("divideAmountNumericUpDown4", divideAmountNumericUpDown4.Value),
                                    new JProperty("divideAmountNumericUpDown5", divideAmountNumericUpDown5.Value),
                                    new JProperty("marginModeComboBox", marginModeComboBox.Text),
                                    new JProperty("waterReverseCheckBox", waterReverseCheckBox.Checked),
                                    new JProperty("waterReverseComboBox", waterReverseComboBox.Text),
                                    new JProperty("tradingviewReverseCheckBox", tradingviewReverseCheckBox.Checked),
                                    new JProperty("approveKeyTextBox", CommonFunction.EncryptField(_approveKeyValue)),
                                    new JProperty("tradingviewCheckBox", tradingviewCheckBox.Checked),
                                    new JProperty("tradingviewRadioButton1", tradingviewRadioButton1.Checked),
                                    new JProperty("tradingviewRadioButton2", tradingviewRadioButton2.Checked),
                                    new JProperty("tradingviewPercentNumericUpDown", tradingviewPercentNumericUpDown.Value),
                                    new JProperty("tradingviewCountNumericUpDown", tradingviewCountNumericUpDown.Value),
                                    new JProperty("tradingviewMaxCheckBox", tradingviewMaxCheckBox.Checked),
                                    new JProperty("tradingviewMaxNumericUpDown", tradingviewMaxNumericUpDown.Value),
                                    new JProperty("tradingviewMaxCountCheckBox", tradingviewMaxCountCheckBox.Checked),
                                    new JProperty("tradingviewMaxCountNumericUpDown", tradingviewMaxCountNumericUpDown.Value),
                                    new JProperty("waterUpCheckBox", waterUpCheckBox.Checked),
                                    new JProperty("waterUpCheckBox1", waterUpCheckBox1.Checked),
                                    new JProperty("waterUpCheckBox2", waterUpCheckBox2.Checked),
                                    new JProperty("waterUpCheckBox3", waterUpCheckBox3.Checked),
                                    new JProperty("waterUpCheckBox4", waterUpCheckBox4.Checked),
                                    new JProperty("waterUpCheckBox5", waterUpCheckBox5.Checked),
                                    new JProperty("waterUpCountNumericUpDown1", waterUpCountNumericUpDown1.Value),
                                    new JProperty("waterUpCountNumericUpDown2", waterUpCountNumericUpDown2.Value),
                                    new JProperty("waterUpCountNumericUpDown3", waterUpCountNumericUpDown3.Value),
                                    new JProperty("waterUpCountNumericUpDown4", waterUpCountNumericUpDown4.Value),
                                    new JProperty("waterUpCountNumericUpDown5", waterUpCountNumericUpDown5.Value),
                                    new JProperty("waterUpRateNumericUpDown1", waterUpRateNumericUpDown1.Value),
                                    new JProperty("waterUpRateNumericUpDown2", waterUpRateNumericUpDown2.Value),
                                    new JProperty("waterUpRateNumericUpDown3", waterUpRateNumericUpDown3.Value),
                                    new JProperty("waterUpRateNumericUpDown4", waterUpRateNumericUpDown4.Value),
                                    new JProperty("waterUpRateNumericUpDown5", waterUpRateNumericUpDown5.Value),
                                    new JProperty("waterUpPercentNumericUpDown1", waterUpPercentNumericUpDown1.Value),
                                    new JProperty("waterUpPercentNumericUpDown2", waterUpPercentNumericUpDown2.Value),
                                    new JProperty("waterUpPercentNumericUpDown3", waterUpPercentNumericUpDown3.Value),
                                    new JProperty("waterUpPercentNumericUpDown4", waterUpPercentNumericUpDown4.Value),
                                    new JProperty("waterUpPercentNumericUpDown5", waterUpPercentNumericUpDown5.Value),
                                    new JProperty("waterUpRadioButton1", waterUpRadioButton1.Checked),
                                    new JProperty("waterUpRadioButton2", waterUpRadioButton2.Checked),
                                    new JProperty("divideLossCheckBox", divideLossCheckBox.Checked),
                                    new JProperty("divideLossCheckBox1", divideLossCheckBox1.Checked),
                                    new JProperty("divideLossCheckBox2", divideLossCheckBox2.Checked),
                                    new JProperty("divideLossCheckBox3", divideLossCheckBox3.Checked),
                                    new JProperty("divideLossCheckBox4", divideLossCheckBox4.Checked),
                                    new JProperty("divideLossCheckBox5", divideLossCheckBox5.Checked),
                                    new JProperty("divideLossCountNumericUpDown1", divideLossCountNumericUpDown1.Value),
                                    new JProperty("divideLossCountNumericUpDown2", divideLossCountNumericUpDown2.Value),
                                    new JProperty("divideLossCountNumericUpDown3", divideLossCountNumericUpDown3.Value),
                                    new JProperty("divideLossCountNumericUpDown4", divideLossCountNumericUpDown4.Value),
                                    new JProperty("divideLossCountNumericUpDown5", divideLossCountNumericUpDown5.Value),
                                    new JProperty("divideLossRateNumericUpDown1", divideLossRateNumericUpDown1.Value),
                                    new JProperty("divideLossRateNumericUpDown2", divideLossRateNumericUpDown2.Value),
                                    new JProperty("divideLossRateNumericUpDown3", divideLossRateNumericUpDown3.Value),
                                    new JProperty("divideLossRateNumericUpDown4", divideLossRateNumericUpDown4.Value),
                                    new JProperty("divideLossRateNumericUpDown5", divideLossRateNumericUpDown5.Value),
                                    new JProperty("divideLossAmountNumericUpDown1", divideLossAmountNumericUpDown1.Value),
                                    new JProperty("divideLossAmountNumericUpDown2", divideLossAmountNumericUpDown2.Value),
                                    new JProperty("divideLossAmountNumericUpDown3", divideLossAmountNumericUpDown3.Value),
                                    new JProperty("divideLossAmountNumericUpDown4", divideLossAmountNumericUpDown4.Value),
                                    new JProperty("divideLossAmountNumericUpDown5", divideLossAmountNumericUpDown5.Value),
                                    new JProperty("divideLossRadioButton1", divideLossRadioButton1.Checked),
                                    new JProperty("divideLossRadioButton2", divideLossRadioButton2.Checked),
                                    new JProperty("waterReverseRadioButton1", waterReverseRadioButton1.Checked),
                                    new JProperty("waterReverseRadioButton2", waterReverseRadioButton2.Checked),
                                    new JProperty("waterReversePercentNumericUpDown", waterReversePercentNumericUpDown.Value),
                                    new JProperty("waterReverseCountNumericUpDown", waterReverseCountNumericUpDown.Value),
                                    new JProperty("sellTypeCheckBox3", sellTypeCheckBox3.Checked),
                                    new JProperty("startProfitNumericUpDown3", startProfitNumericUpDown3.Value),
                                    new JProperty("stopProfitNumericUpDown3", stopProfitNumericUpDown3.Value),
                                    new JProperty("autoBuyAllCheckBox", autoBuyAllCheckBox.Checked),
                                    new JProperty("autoSellAllCheckBox", autoSellAllCheckBox.Checked),
                                    new JProperty("isEncrypted", true),
                                    new JProperty("configVersion", 2)));
            // The file receives the JSON exactly as produced above. SerializeObject is called
            // without formatting options, so the JObject's own serialization settings decide the
            // layout.
            CommonFunction.WriteFile(Constants.CONFIG_FILE_PATH, configJson);

            // loadConfig is called only after the write has been issued, so anything it takes from
            // the saved configuration reflects the values just written. Moving it before WriteFile
            // would make it run against the state from before this save.
            loadConfig();

            // The separator and the success message are appended only after the write and the
            // loadConfig call have both returned without throwing, so the message means both steps
            // completed. The message says the settings were saved to the system.
            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messageTextBox, "설정정보가 시스템에 저장완료 되었습니다.");
        }

        /// <summary>
        /// Handler for the load button. It does not call SyncVisibleKeyValues or saveConfig first,
        /// so text typed into editable boxes is not written to the file by this button.
        /// </summary>
        private void loadButton_Click(object sender, EventArgs e)
        {
            // Same loadConfig call that saveConfig makes after writing, here run without a
            // preceding save.
            loadConfig();
        }
    }
}
