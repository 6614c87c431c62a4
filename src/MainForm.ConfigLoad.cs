/*
 * Restores the form's trading settings at startup from a one-line JSON config file and handles a
 * few form-level events. loadConfig reads the file and deserializes it into the shared configModel
 * field. It then pushes each stored value into its control and decrypts stored keys when
 * isEncrypted is set. Credential boxes are left masked, while the real values are held in private
 * _…Value fields. The view buttons toggle those masks and copy edits back into the fields only
 * while a box is editable, so the fields, not the box text, hold the keys that code such as the
 * auto-start check reads. The remaining handlers reset the trade log, check keys when auto start
 * is turned on, save orders on close or exit, and owner-draw the tab headers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static System.Net.WebRequestMethods;

namespace ZalsaDex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// 프로그램 시작 시 config 파일 loading
        /// </summary>
        private void loadConfig() 
        {
            //data load
            string data = CommonFunction.ReadFile(Constants.CONFIG_FILE_PATH); //json형태의 설정값 1줄 load

            // Everything below runs only when ReadFile returns non-empty text; otherwise
            // loadConfig changes no control and configModel keeps whatever it held before.
            if (!string.IsNullOrEmpty(data)) //설정 값이 있는 경우
            {
                if (!string.IsNullOrEmpty(data))
                {
                    // Deserializing replaces the shared configModel field, and every later line
                    // reads its properties from that instance.
                    configModel = JsonConvert.DeserializeObject<ConfigModel>(data);
                }
                //자동시작 설정 값 설정
                optionBuyComboBox.SelectedItem = configModel.optionBuyComboBox;
                // No step in this method catches exceptions, so one bad value stops the load and
                // leaves every later control as it was. decimal.Parse throws on null or
                // non-numeric text, and a NumericUpDown throws when given a value outside its
                // Minimum–Maximum range. For string values, Convert.ToBoolean accepts "True" or
                // "False" in any case, returns false for null and throws on other text.
                buyCancelDirectCheckBox.Checked = Convert.ToBoolean(configModel.buyCancelDirectCheckBox);
                optionSellComboBox.SelectedItem = configModel.optionSellComboBox;
                sellCancelDirectCheckBox.Checked = Convert.ToBoolean(configModel.sellCancelDirectCheckBox);
                autoStartCheckBox.Checked = Convert.ToBoolean(configModel.autoStartCheckBox);
                //KRW금액
                decimal onceAmount = decimal.Parse(configModel.onceAmountNumericUpDown);
                // Enforces a floor of 10 before the control sees the value: a stored "5" becomes
                // 10, while "10" or "25000" passes through unchanged.
                if (onceAmount < 10) onceAmount = 10m;
                onceAmountNumericUpDown.Value = onceAmount;
                //구매 횟수
                totalCountNumericUpDown.Value = decimal.Parse(configModel.totalCountNumericUpDown);
                //자동매수 체크박스
                autoBuyCheckBox.Checked = Convert.ToBoolean(configModel.autoBuyCheckBox);
                //매수시간
                buyTimeCheckBox.Checked = Convert.ToBoolean(configModel.buyTimeCheckBox);
                // Times are stored as "HH:mm" text. For example, "09:30" splits into "09" and "30"
                // and becomes 09:30:00 on the fixed date 2010-01-01. Text with any other number of
                // parts, such as "09:30:00", leaves the picker as it was, and a non-numeric part
                // or an hour above 23 throws.
                string[] buyTimePicker1Split = configModel.buyTimePicker1.Split(':');
                if (buyTimePicker1Split.Length == 2)
                {
                    DateTime buyTimesetDateTime = new DateTime(2010, 1, 1, int.Parse(buyTimePicker1Split[0]), int.Parse(buyTimePicker1Split[1]), 0);
                    buyTimePicker1.Value = buyTimesetDateTime;
                }
                //매수 포지션
                buyPositionComboBox.SelectedItem = configModel.buyPositionComboBox;
                //자동매도
                autoSellCheckBox.Checked = Convert.ToBoolean(configModel.autoSellCheckBox);
                //지정익절
                sellTypeCheckBox2.Checked = Convert.ToBoolean(configModel.sellTypeCheckBox2);
                //익절 설정 값
                takeProfitNumericUpDown.Value = decimal.Parse(configModel.takeProfitNumericUpDown);
                //시작수익률 설정 값
                startProfitNumericUpDown.Value = decimal.Parse(configModel.startProfitNumericUpDown);
                //트레일링 스탑 설정 값
                stopProfitNumericUpDown.Value = decimal.Parse(configModel.stopProfitNumericUpDown);
                //손절매
                stopLossCheckBox.Checked = Convert.ToBoolean(configModel.stopLossCheckBox);
                //손절매 설정 값
                stopLossNumericUpDown.Value = decimal.Parse(configModel.stopLossNumericUpDown);
                //시장가 매수
                takeProfitCheckBox.Checked = Convert.ToBoolean(configModel.takeProfitCheckBox);
                //매수시간
                buyTimeCheckBox.Checked = Convert.ToBoolean(configModel.buyTimeCheckBox);
                //10분할 매수
                divideCheckBox.Checked = Convert.ToBoolean(configModel.divideCheckBox);
                //분할 설정 체크
                divideCheckBox1.Checked = Convert.ToBoolean(configModel.divideCheckBox1);
                divideCheckBox2.Checked = Convert.ToBoolean(configModel.divideCheckBox2);
                divideCheckBox3.Checked = Convert.ToBoolean(configModel.divideCheckBox3);
                divideCheckBox4.Checked = Convert.ToBoolean(configModel.divideCheckBox4);
                divideCheckBox5.Checked = Convert.ToBoolean(configModel.divideCheckBox5);
                //분할 설정 횟수
                divideCountNumericUpDown1.Value = decimal.Parse(configModel.divideCountNumericUpDown1);
                divideCountNumericUpDown2.Value = decimal.Parse(configModel.divideCountNumericUpDown2);
                divideCountNumericUpDown3.Value = decimal.Parse(configModel.divideCountNumericUpDown3);
                divideCountNumericUpDown4.Value = decimal.Parse(configModel.divideCountNumericUpDown4);
                divideCountNumericUpDown5.Value = decimal.Parse(configModel.divideCountNumericUpDown5);
                //분할 설정 비율
                divideRateNumericUpDown1.Value = decimal.Parse(configModel.divideRateNumericUpDown1);
                divideRateNumericUpDown2.Value = decimal.Parse(configModel.divideRateNumericUpDown2);
                divideRateNumericUpDown3.Value = decimal.Parse(configModel.divideRateNumericUpDown3);
                divideRateNumericUpDown4.Value = decimal.Parse(configModel.divideRateNumericUpDown4);
                divideRateNumericUpDown5.Value = decimal.Parse(configModel.divideRateNumericUpDown5);
                //물타기 매수
                waterCheckBox.Checked = Convert.ToBoolean(configModel.waterCheckBox);
                //물타기 설정 체크
                waterCheckBox1.Checked = Convert.ToBoolean(configModel.waterCheckBox1);
                waterCheckBox2.Checked = Convert.ToBoolean(configModel.waterCheckBox2);
                waterCheckBox3.Checked = Convert.ToBoolean(configModel.waterCheckBox3);
                waterCheckBox4.Checked = Convert.ToBoolean(configModel.waterCheckBox4);
                waterCheckBox5.Checked = Convert.ToBoolean(configModel.waterCheckBox5);
                //물타기 설정 횟수
                waterCountNumericUpDown1.Value = decimal.Parse(configModel.waterCountNumericUpDown1);
                waterCountNumericUpDown2.Value = decimal.Parse(configModel.waterCountNumericUpDown2);
                waterCountNumericUpDown3.Value = decimal.Parse(configModel.waterCountNumericUpDown3);
                waterCountNumericUpDown4.Value = decimal.Parse(configModel.waterCountNumericUpDown4);
                waterCountNumericUpDown5.Value = decimal.Parse(configModel.waterCountNumericUpDown5);
                //물타기 설정 비율
                waterRateNumericUpDown1.Value = decimal.Parse(configModel.waterRateNumericUpDown1);
                waterRateNumericUpDown2.Value = decimal.Parse(configModel.waterRateNumericUpDown2);
                waterRateNumericUpDown3.Value = decimal.Parse(configModel.waterRateNumericUpDown3);
                waterRateNumericUpDown4.Value = decimal.Parse(configModel.waterRateNumericUpDown4);
                waterRateNumericUpDown5.Value = decimal.Parse(configModel.waterRateNumericUpDown5);
                //텔레그램 메시지 보내기 체크
                telegramCheckBox.Checked = Convert.ToBoolean(configModel.telegramCheckBox);
                //텔레그램 토큰
                _tokenValue = (!configModel.isEncrypted ? configModel.telegramTokenTextBox : CommonFunction.DecryptField(configModel.telegramTokenTextBox)) ?? "";
                //텔레그램 chat ID (v2 암호화 / v1 평문)
                _chatIdValue = (!configModel.isEncrypted || configModel.configVersion < 2
                    ? configModel.telegramChatIdTextBox
                    : CommonFunction.DecryptField(configModel.telegramChatIdTextBox)) ?? "";
                // 도움말 ON/OFF
                _toolTipEnabled = Convert.ToBoolean(configModel.toolTipShowCheckBox);
                // The _toolTipEnabled flag drives both toolTip1 and the toggle button's look. When
                // on, the button shows "도움말 ON" with a 2-pixel blue border; when off, it shows
                // "도움말 OFF" with a 1-pixel grey border.
                toolTip1.Active = _toolTipEnabled;
                toolTipShowButton.Text = _toolTipEnabled ? "도움말 ON" : "도움말 OFF";
                toolTipShowButton.FlatAppearance.BorderColor = _toolTipEnabled ? Color.FromArgb(80, 130, 190) : Color.FromArgb(140, 140, 140);
                toolTipShowButton.FlatAppearance.BorderSize = _toolTipEnabled ? 2 : 1;
                //매수취소 체크
                buyCancelCheckBox.Checked = Convert.ToBoolean(configModel.buyCancelCheckBox);
                //매도취소 체크
                sellCancelCheckBox.Checked = Convert.ToBoolean(configModel.sellCancelCheckBox);
                //매수대기시간(초)
                buyWaitSecondNumericUpDown.Value = decimal.Parse(configModel.buyWaitSecondNumericUpDown);
                //매도대기시간(초)
                sellWaitSecondNumericUpDown.Value = decimal.Parse(configModel.sellWaitSecondNumericUpDown);
                //매수시 물타기 설정 리셋 체크
                waterResetBuyCheckBox.Checked = Convert.ToBoolean(configModel.waterResetBuyCheckBox);
                //물타기 매수시 평단 대비 계산 수익률
                waterProfitNumericUpDown.Value = decimal.Parse(configModel.waterProfitNumericUpDown);
                //계좌조회주기
                searchAccountTermNumericUpDown.Value = decimal.Parse(configModel.searchAccountTermNumericUpDown);
                //계좌조회주기 체크
                searchAccountTermCheckBox.Checked = Convert.ToBoolean(configModel.searchAccountTermCheckBox);
                //분할매수 중 매도시 리셋
                divideResetSellCheckBox.Checked = Convert.ToBoolean(configModel.divideResetSellCheckBox);
                //분할매수 중 매도시 리셋 시간(분)
                divideResetSellNumericUpDown.Value = decimal.Parse(configModel.divideResetSellNumericUpDown);
                //시간설정 정지
                buyTime2CheckBox.Checked = Convert.ToBoolean(configModel.buyTime2CheckBox);
                // Both saved texts are read up front but only used in the else branch below; when
                // the stop-time box is checked they are ignored.
                string buyTime2Picker1Text = configModel.buyTime2Picker1;
                string buyTime2Picker2Text = configModel.buyTime2Picker2;
                // A checked box overrides the saved window: both pickers are disabled and forced
                // to 00:00 and 23:59. An unchecked box enables them and fills each one from its
                // "HH:mm" text, following the same split rule as buyTimePicker1.
                if (buyTime2CheckBox.Checked)
                {
                    buyTime2Picker1.Enabled = false;
                    buyTime2Picker2.Enabled = false;
                    DateTime buyTimesetDateTime1 = new DateTime(2010, 1, 1, 0, 0, 0);
                    buyTime2Picker1.Value = buyTimesetDateTime1;
                    DateTime buyTimesetDateTime2 = new DateTime(2010, 1, 1, 23, 59, 0);
                    buyTime2Picker2.Value = buyTimesetDateTime2;
                }
                else 
                {
                    buyTime2Picker1.Enabled = true;
                    buyTime2Picker2.Enabled = true;
                    string[] buyTime2Picker1Split = buyTime2Picker1Text.Split(':');
                    if (buyTime2Picker1Split.Length == 2)
                    {
                        DateTime buyTimesetDateTime = new DateTime(2010, 1, 1, int.Parse(buyTime2Picker1Split[0]), int.Parse(buyTime2Picker1Split[1]), 0);
                        buyTime2Picker1.Value = buyTimesetDateTime;
                    }
                    string[] buyTime2Picker2Split = buyTime2Picker2Text.Split(':');
                    if (buyTime2Picker2Split.Length == 2)
                    {
                        DateTime buyTimesetDateTime = new DateTime(2010, 1, 1, int.Parse(buyTime2Picker2Split[0]), int.Parse(buyTime2Picker2Split[1]), 0);
                        buyTime2Picker2.Value = buyTimesetDateTime;
                    }
                }
                //일괄 정리
                allSellCheckBox.Checked = Convert.ToBoolean(configModel.allSellCheckBox);
                //일괄 정리 시간
                string[] allSellDateTimePickerSplit = configModel.allSellDateTimePicker.Split(':');
                // Uses the same "HH:mm" rule as the buy time: exactly two parts set the picker,
                // and any other shape leaves it unchanged.
                if (allSellDateTimePickerSplit.Length == 2)
                {
                    DateTime allSelldateTimePickerDateTime = new DateTime(2010, 1, 1, int.Parse(allSellDateTimePickerSplit[0]), int.Parse(allSellDateTimePickerSplit[1]), 0);
                    allSellDateTimePicker.Value = allSelldateTimePickerDateTime;
                }
                //시간 청산
                timeSellCheckBox.Checked = Convert.ToBoolean(configModel.timeSellCheckBox);
                //시간 청산 분
                timeSellNumericUpDown.Value = decimal.Parse(configModel.timeSellNumericUpDown);
                //일괄 정리 분전
                allSellNumericUpDown.Value = decimal.Parse(configModel.allSellNumericUpDown);
                waterRadioButton1.Checked = Convert.ToBoolean(configModel.waterRadioButton1);
                waterRadioButton2.Checked = Convert.ToBoolean(configModel.waterRadioButton2);
                waterPercentNumericUpDown1.Value = decimal.Parse(configModel.waterPercentNumericUpDown1);
                waterPercentNumericUpDown2.Value = decimal.Parse(configModel.waterPercentNumericUpDown2);
                waterPercentNumericUpDown3.Value = decimal.Parse(configModel.waterPercentNumericUpDown3);
                waterPercentNumericUpDown4.Value = decimal.Parse(configModel.waterPercentNumericUpDown4);
                waterPercentNumericUpDown5.Value = decimal.Parse(configModel.waterPercentNumericUpDown5);
                //레버리지
                leverageNumericUpDown.Value = decimal.Parse(configModel.leverageNumericUpDown);
                //주식 레버리지
                stockLeverageNumericUpDown.Value = decimal.Parse(configModel.stockLeverageNumericUpDown);
                //설정 종목 사용 체크
                buyItemUseCheckBox.Checked = Convert.ToBoolean(configModel.buyItemUseCheckBox);
                //설정 종목 레버리지 시가총액 적용 체크
                buyItemLeverageUseCheckBox.Checked = Convert.ToBoolean(configModel.buyItemLevergeUseCheckBox);
                //제외 종목 사용 체크
                exceptItemUseCheckBox.Checked = Convert.ToBoolean(configModel.exceptItemUseCheckBox);
                //감소 라디오 클릭
                divideRadioButton1.Checked = Convert.ToBoolean(configModel.divideRadioButton1);
                //증가 라디오 클릭
                divideRadioButton2.Checked = Convert.ToBoolean(configModel.divideRadioButton2);
                divideAmountNumericUpDown1.Value = decimal.Parse(configModel.divideAmountNumericUpDown1);
                divideAmountNumericUpDown2.Value = decimal.Parse(configModel.divideAmountNumericUpDown2);
                divideAmountNumericUpDown3.Value = decimal.Parse(configModel.divideAmountNumericUpDown3);
                divideAmountNumericUpDown4.Value = decimal.Parse(configModel.divideAmountNumericUpDown4);
                divideAmountNumericUpDown5.Value = decimal.Parse(configModel.divideAmountNumericUpDown5);
                //진입방식
                marginModeComboBox.SelectedItem = configModel.marginModeComboBox;
                //물타기 순환
                waterReverseCheckBox.Checked = Convert.ToBoolean(configModel.waterReverseCheckBox);
                waterReverseComboBox.SelectedItem = configModel.waterReverseComboBox;
                //트레이딩뷰
                tradingviewReverseCheckBox.Checked = Convert.ToBoolean(configModel.tradingviewReverseCheckBox);
                // The approve key is decrypted only when isEncrypted is true and falls back to ""
                // when the result is null. Its visibility flag is then cleared so the box starts
                // masked.
                _approveKeyValue = (!configModel.isEncrypted ? configModel.approveKeyTextBox : CommonFunction.DecryptField(configModel.approveKeyTextBox)) ?? "";
                _approveKeyVisible = false;
                // The trailing arguments 3 and 0 match those in btnViewApproveKey_Click, so the
                // box is masked the same way on load and after each toggle.
                ApplyKeyMask(approveKeyTextBox, btnViewApproveKey, _approveKeyValue, false, 3, 0);
                //업비트 키: 암호화된 경우 복호화하여 내부 변수에 저장
                if (configModel.isEncrypted)
                {
                    // With isEncrypted set, all three exchange credentials go through
                    // DecryptField. A null result becomes "", so each field always holds a
                    // non-null string before it is passed to ApplyKeyMask.
                    _accessKeyValue = CommonFunction.DecryptField(configModel.upbitAccessKeyTextBox) ?? "";
                    _secretKeyValue = CommonFunction.DecryptField(configModel.upbitSecretKeyTextBox) ?? "";
                    _passPhraseValue = CommonFunction.DecryptField(configModel.passPhraseTextBox) ?? "";
                }
                else
                {
                    // Without encryption, the stored text is taken as is, again replacing null
                    // with "".
                    _accessKeyValue = configModel.upbitAccessKeyTextBox ?? "";
                    _secretKeyValue = configModel.upbitSecretKeyTextBox ?? "";
                    _passPhraseValue = configModel.passPhraseTextBox ?? "";
                }
                // Every visibility flag is reset before masking so that flag and box agree. The
                // first click on each view button then flips its flag to true and reveals the
                // value.
                _accessKeyVisible = _secretKeyVisible = _passPhraseVisible = false;
                ApplyKeyMask(accessKeyTextBox, btnViewAccessKey, _accessKeyValue, false, 8, 0);
                ApplyKeyMask(secretKeyTextBox, btnViewSecretKey, _secretKeyValue, false, 0, 0);
                ApplyKeyMask(passPhraseTextBox, btnViewPassPhrase, _passPhraseValue, false, 0, 0);
                // The token and the chat ID follow different decryption rules above. The token is
                // decrypted whenever isEncrypted is true, but the chat ID only when isEncrypted is
                // true and configVersion is 2 or more. For example, isEncrypted true with
                // configVersion 1 decrypts the token but takes the chat ID as stored.
                _tokenVisible = _chatIdVisible = false;
                ApplyKeyMask(telegramTokenTextBox, btnViewToken, _tokenValue, false, 10, 0);
                ApplyKeyMask(telegramChatIdTextBox, btnViewChatId, _chatIdValue, false, 0, 4);
                // 트레이딩뷰 설정 로드 (configModel.tradingviewCheckBox가 있는 경우)
                if (!string.IsNullOrEmpty(configModel.tradingviewCheckBox))
                {
                    tradingviewCheckBox.Checked = Convert.ToBoolean(configModel.tradingviewCheckBox);
                    tradingviewRadioButton1.Checked = Convert.ToBoolean(configModel.tradingviewRadioButton1);
                    tradingviewRadioButton2.Checked = Convert.ToBoolean(configModel.tradingviewRadioButton2);
                    tradingviewPercentNumericUpDown.Value = decimal.Parse(configModel.tradingviewPercentNumericUpDown);
                    tradingviewCountNumericUpDown.Value = decimal.Parse(configModel.tradingviewCountNumericUpDown);
                    tradingviewMaxCheckBox.Checked = Convert.ToBoolean(configModel.tradingviewMaxCheckBox);
                    tradingviewMaxNumericUpDown.Value = decimal.Parse(configModel.tradingviewMaxNumericUpDown);
                }
                
                // 트레이딩뷰 진입횟수 관리 로드
                if (!string.IsNullOrEmpty(configModel.tradingviewMaxCountCheckBox))
                {
                    tradingviewMaxCountCheckBox.Checked = Convert.ToBoolean(configModel.tradingviewMaxCountCheckBox);
                    tradingviewMaxCountNumericUpDown.Value = decimal.Parse(configModel.tradingviewMaxCountNumericUpDown);
                }

                // 승수 설정 로드
                if (!string.IsNullOrEmpty(configModel.waterUpCheckBox))
                {
                    waterUpCheckBox.Checked = Convert.ToBoolean(configModel.waterUpCheckBox);
                    waterUpCheckBox1.Checked = Convert.ToBoolean(configModel.waterUpCheckBox1);
                    waterUpCheckBox2.Checked = Convert.ToBoolean(configModel.waterUpCheckBox2);
                    waterUpCheckBox3.Checked = Convert.ToBoolean(configModel.waterUpCheckBox3);
                    waterUpCheckBox4.Checked = Convert.ToBoolean(configModel.waterUpCheckBox4);
                    waterUpCheckBox5.Checked = Convert.ToBoolean(configModel.waterUpCheckBox5);
                    waterUpCountNumericUpDown1.Value = decimal.Parse(configModel.waterUpCountNumericUpDown1);
                    waterUpCountNumericUpDown2.Value = decimal.Parse(configModel.waterUpCountNumericUpDown2);
                    waterUpCountNumericUpDown3.Value = decimal.Parse(configModel.waterUpCountNumericUpDown3);
                    waterUpCountNumericUpDown4.Value = decimal.Parse(configModel.waterUpCountNumericUpDown4);
                    waterUpCountNumericUpDown5.Value = decimal.Parse(configModel.waterUpCountNumericUpDown5);
                    waterUpRateNumericUpDown1.Value = decimal.Parse(configModel.waterUpRateNumericUpDown1);
                    waterUpRateNumericUpDown2.Value = decimal.Parse(configModel.waterUpRateNumericUpDown2);
                    waterUpRateNumericUpDown3.Value = decimal.Parse(configModel.waterUpRateNumericUpDown3);
                    waterUpRateNumericUpDown4.Value = decimal.Parse(configModel.waterUpRateNumericUpDown4);
                    waterUpRateNumericUpDown5.Value = decimal.Parse(configModel.waterUpRateNumericUpDown5);
                    waterUpPercentNumericUpDown1.Value = decimal.Parse(configModel.waterUpPercentNumericUpDown1);
                    waterUpPercentNumericUpDown2.Value = decimal.Parse(configModel.waterUpPercentNumericUpDown2);
                    waterUpPercentNumericUpDown3.Value = decimal.Parse(configModel.waterUpPercentNumericUpDown3);
                    waterUpPercentNumericUpDown4.Value = decimal.Parse(configModel.waterUpPercentNumericUpDown4);
                    waterUpPercentNumericUpDown5.Value = decimal.Parse(configModel.waterUpPercentNumericUpDown5);
                    waterUpRadioButton1.Checked = Convert.ToBoolean(configModel.waterUpRadioButton1);
                    waterUpRadioButton2.Checked = Convert.ToBoolean(configModel.waterUpRadioButton2);
                }

                // 감소 설정 로드
                if (!string.IsNullOrEmpty(configModel.divideLossCheckBox))
                {
                    divideLossCheckBox.Checked = Convert.ToBoolean(configModel.divideLossCheckBox);
                    divideLossCheckBox1.Checked = Convert.ToBoolean(configModel.divideLossCheckBox1);
                    divideLossCheckBox2.Checked = Convert.ToBoolean(configModel.divideLossCheckBox2);
                    divideLossCheckBox3.Checked = Convert.ToBoolean(configModel.divideLossCheckBox3);
                    divideLossCheckBox4.Checked = Convert.ToBoolean(configModel.divideLossCheckBox4);
                    divideLossCheckBox5.Checked = Convert.ToBoolean(configModel.divideLossCheckBox5);
                    divideLossCountNumericUpDown1.Value = decimal.Parse(configModel.divideLossCountNumericUpDown1);
                    divideLossCountNumericUpDown2.Value = decimal.Parse(configModel.divideLossCountNumericUpDown2);
                    divideLossCountNumericUpDown3.Value = decimal.Parse(configModel.divideLossCountNumericUpDown3);
                    divideLossCountNumericUpDown4.Value = decimal.Parse(configModel.divideLossCountNumericUpDown4);
                    divideLossCountNumericUpDown5.Value = decimal.Parse(configModel.divideLossCountNumericUpDown5);
                    divideLossRateNumericUpDown1.Value = decimal.Parse(configModel.divideLossRateNumericUpDown1);
                    divideLossRateNumericUpDown2.Value = decimal.Parse(configModel.divideLossRateNumericUpDown2);
                    divideLossRateNumericUpDown3.Value = decimal.Parse(configModel.divideLossRateNumericUpDown3);
                    divideLossRateNumericUpDown4.Value = decimal.Parse(configModel.divideLossRateNumericUpDown4);
                    divideLossRateNumericUpDown5.Value = decimal.Parse(configModel.divideLossRateNumericUpDown5);
                    divideLossAmountNumericUpDown1.Value = decimal.Parse(configModel.divideLossAmountNumericUpDown1);
                    divideLossAmountNumericUpDown2.Value = decimal.Parse(configModel.divideLossAmountNumericUpDown2);
                    divideLossAmountNumericUpDown3.Value = decimal.Parse(configModel.divideLossAmountNumericUpDown3);
                    divideLossAmountNumericUpDown4.Value = decimal.Parse(configModel.divideLossAmountNumericUpDown4);
                    divideLossAmountNumericUpDown5.Value = decimal.Parse(configModel.divideLossAmountNumericUpDown5);
                    divideLossRadioButton1.Checked = Convert.ToBoolean(configModel.divideLossRadioButton1);
                    divideLossRadioButton2.Checked = Convert.ToBoolean(configModel.divideLossRadioButton2);
                }


                // 물타기 순환 설정 로드
                if (!string.IsNullOrEmpty(configModel.waterReverseRadioButton1))
                {
                    waterReverseRadioButton1.Checked = Convert.ToBoolean(configModel.waterReverseRadioButton1);
                    waterReverseRadioButton2.Checked = Convert.ToBoolean(configModel.waterReverseRadioButton2);
                    waterReversePercentNumericUpDown.Value = decimal.Parse(configModel.waterReversePercentNumericUpDown);
                    waterReverseCountNumericUpDown.Value = decimal.Parse(configModel.waterReverseCountNumericUpDown);
                }

                // 1차 설정 로드
                if (!string.IsNullOrEmpty(configModel.sellTypeCheckBox3))
                {
                    sellTypeCheckBox3.Checked = Convert.ToBoolean(configModel.sellTypeCheckBox3);
                    startProfitNumericUpDown3.Value = decimal.Parse(configModel.startProfitNumericUpDown3);
                    stopProfitNumericUpDown3.Value = decimal.Parse(configModel.stopProfitNumericUpDown3);
                }

                //전종목 매도 체크
                autoBuyAllCheckBox.Checked = Convert.ToBoolean(configModel.autoBuyAllCheckBox);
                autoSellAllCheckBox.Checked = Convert.ToBoolean(configModel.autoSellAllCheckBox);

                // This call comes last, after every control holds its loaded value.
                // divideCheckBox_CheckedChanged makes the same call.
                setAllDisplay();
            }
        }

        /// <summary>
        /// 키 보기/숨기기 전환
        /// </summary>
        private void btnViewAccessKey_Click(object sender, EventArgs e)
        {
            // While the box is editable (the key is visible, or no key was masked yet) it holds
            // the real value and may have been edited, so it is copied back before masking. When
            // it is masked (read-only), the box holds mask text and must not be read.
            if (!accessKeyTextBox.ReadOnly) _accessKeyValue = accessKeyTextBox.Text;
                _accessKeyVisible = !_accessKeyVisible;
            // The trailing arguments 8 and 0 match loadConfig's call for this box, so the mask
            // looks the same on load and after each toggle.
            ApplyKeyMask(accessKeyTextBox, btnViewAccessKey, _accessKeyValue, _accessKeyVisible, 8, 0);
        }

        // 보기 버튼 클릭
        private void btnViewSecretKey_Click(object sender, EventArgs e)
        {
            // The secret key box follows the same copy-back rule as the access key box: it is read
            // only while editable.
            if (!secretKeyTextBox.ReadOnly) _secretKeyValue = secretKeyTextBox.Text;
                _secretKeyVisible = !_secretKeyVisible;
            // The trailing arguments 0 and 0 are the same ones loadConfig passes for this box.
            ApplyKeyMask(secretKeyTextBox, btnViewSecretKey, _secretKeyValue, _secretKeyVisible, 0, 0);
        }

        /// <summary>
        /// Toggles the passphrase box between masked and visible. The box text is copied into
        /// _passPhraseValue first, but only while the box is editable.
        /// </summary>
        private void btnViewPassPhrase_Click(object sender, EventArgs e)
        {
            if (!passPhraseTextBox.ReadOnly) _passPhraseValue = passPhraseTextBox.Text;
                _passPhraseVisible = !_passPhraseVisible;
            // Uses the same arguments as loadConfig's passphrase call, apart from the flipped
            // visibility flag.
            ApplyKeyMask(passPhraseTextBox, btnViewPassPhrase, _passPhraseValue, _passPhraseVisible, 0, 0);
        }

        // 보기 버튼 클릭
        private void btnViewToken_Click(object sender, EventArgs e)
        {
            // The token box is read back only while editable, so mask text never overwrites
            // _tokenValue.
            if (!telegramTokenTextBox.ReadOnly) _tokenValue = telegramTokenTextBox.Text;
                _tokenVisible = !_tokenVisible;
            // The trailing arguments 10 and 0 match loadConfig's call for the token box.
            ApplyKeyMask(telegramTokenTextBox, btnViewToken, _tokenValue, _tokenVisible, 10, 0);
        }

        /// <summary>
        /// Toggles the chat ID box; _chatIdValue keeps the real value while the box shows its mask.
        /// </summary>
        private void btnViewChatId_Click(object sender, EventArgs e)
        {
            // The same copy-back rule applies: the box is read back only while it is editable.
            if (!telegramChatIdTextBox.ReadOnly) _chatIdValue = telegramChatIdTextBox.Text;
                _chatIdVisible = !_chatIdVisible;
            // The trailing arguments 0 and 4 match loadConfig's call for this box.
            ApplyKeyMask(telegramChatIdTextBox, btnViewChatId, _chatIdValue, _chatIdVisible, 0, 4);
        }

        // APPROVE KEY 보기 버튼 이벤트
        private void btnViewApproveKey_Click(object sender, EventArgs e)
        {
            // The edited approve key is captured only while the box is editable. Otherwise the
            // stored field stays unchanged.
            if (!approveKeyTextBox.ReadOnly) _approveKeyValue = approveKeyTextBox.Text;
            _approveKeyVisible = !_approveKeyVisible;
            // Each click flips the flag, so visibility alternates, starting from the masked state
            // loadConfig leaves.
            ApplyKeyMask(approveKeyTextBox, btnViewApproveKey, _approveKeyValue, _approveKeyVisible, 3, 0);
        }


        /// <summary>
        /// Clears the auto-trade grid, the message log and the TradingView grid, then calls
        /// requestAccount and requestPositions and writes reset notices.
        /// </summary>
        private void buyResetItem()
        {
            // The log is cleared before any notice is written, so the separator and the four reset
            // lines are the first entries of the fresh log.
            autoDataGridView.Rows.Clear();
            messageTextBox.Clear();
            tradingViewGridView.Rows.Clear();

            requestAccount();
            requestPositions();

            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messageTextBox, "자동매수/매도 한 종목이 리셋 되었습니다.");
            CommonFunction.WriteMessage(messageTextBox, "자동매매 내역이 리셋 되었습니다.");
            CommonFunction.WriteMessage(messageTextBox, "메시지로그가 리셋 되었습니다.");
            CommonFunction.WriteMessage(messageTextBox, "트레이딩뷰 내역이 리셋 되었습니다.");
        }


        /// <summary>
        /// Delegates to buyResetItem so the reset logic lives in one method.
        /// </summary>
        private void buyResetButton_Click(object sender, EventArgs e)
        {
            buyResetItem();
        }

  
        /// <summary>
        /// Checks that both exchange keys are present when auto start is turned on. Missing keys
        /// undo the check and show a warning instead. Unchecking the box runs no code.
        /// </summary>
        private void autoStartCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The first event after isFirstAuto is set only clears the flag and returns, so that
            // change shows no dialogs and writes no log lines.
            if (isFirstAuto)
            {
                isFirstAuto = false;
                return;
            }
            if (autoStartCheckBox.Checked) //체크 시
            {

                // The secret key is checked before the access key, so when both are empty only the
                // secret key warning appears. Both checks read the _…Value fields, not the masked
                // text boxes.
                if( string.IsNullOrEmpty(_secretKeyValue) )
                {
                    // BeginInvoke queues the dialog on the form's message loop. It therefore
                    // appears after this handler returns and after the box has been unchecked.
                    this.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(this, "'UPBIT_SECRET_KEY'를 입력 하셔야 합니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }));
                    // Unchecking here can raise CheckedChanged again; that pass takes the
                    // unchecked path, which has no code.
                    autoStartCheckBox.Checked = false;
                    return;
                }
                if (string.IsNullOrEmpty(_accessKeyValue))
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(this, "'UPBIT_ACCESS_KEY'를 입력 하셔야 합니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }));
                    autoStartCheckBox.Checked = false;
                    return;
                }
                
                // This only logs and warns; nothing is saved here, and the dialog below tells the
                // user the save button must be pressed for the setting to apply.
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "자동시작 설정이 완료 되었습니다.");
                CommonFunction.WriteMessage(messageTextBox, "시스템 시작시 자동으로 매매를 시작합니다.");
                this.BeginInvoke(new Action(() =>
                {
                    MessageBox.Show(this, "적용을 원하시면 '설정저장' 버튼을 반드시 클릭하셔야 합니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }));
            }
        }

        /// <summary>
        /// Orders are saved through saveOrder whenever the form closes.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            saveOrder();
        }

        // tabControl 이벤트 핸들러들
        private void tabControl1_Selected(object sender, TabControlEventArgs e)
        {
        }

        /// <summary>
        /// Owner-draws each tab header. The default background is painted first, and the selected
        /// tab is then overpainted with a light blue-grey fill. Text is centered both ways, dark
        /// navy when selected and in the system control text color otherwise.
        /// </summary>
        private void tabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            TabControl tab = (TabControl)sender;
            TabPage page = tab.TabPages[e.Index];
            bool selected = (tab.SelectedIndex == e.Index);

            // The default background is drawn for every tab, so unselected tabs keep the standard
            // look.
            e.DrawBackground();

            if (selected)
            {
                using (SolidBrush sb = new SolidBrush(Color.FromArgb(195, 210, 222)))
                    e.Graphics.FillRectangle(sb, e.Bounds);
            }

            // The StringFormat and both brushes sit in using blocks, so they are disposed after
            // each draw call.
            using (StringFormat sf = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            using (SolidBrush txt = new SolidBrush(selected ? Color.FromArgb(0, 20, 80) : SystemColors.ControlText))
                e.Graphics.DrawString(page.Text, tab.Font, txt, e.Bounds, sf);
        }

        /// <summary>
        /// Asks for confirmation, then saves orders, exits the application and sends a Telegram
        /// notice; answering No does nothing.
        /// </summary>
        private void exitButton_Click(object sender, EventArgs e)
        {
            // The CenterWinDialog instance lives only for the duration of the MessageBox call and
            // is disposed when the using block ends.
            using (new CenterWinDialog(this))
            {
                DialogResult dlgResult = MessageBox.Show("자동매매 프로그램을 종료하시겠습니까?", "프로그램 종료", MessageBoxButtons.YesNo);
                if (dlgResult == DialogResult.Yes)
                {
                    // Orders are saved before Application.Exit starts closing the forms.
                    saveOrder();

                    // Application.Exit closes the forms normally and ends Program.Main's loop.
                    Application.Exit();

                    // Application.Exit returns to its caller, so this notice is still sent after
                    // the forms have been asked to close.
                    sendTelegramMessage("자동매매 프로그램이 종료되었습니다.");
                }
            }
        }
        
        /// <summary>
        /// Every toggle of the divide checkbox calls setAllDisplay, the same call loadConfig makes
        /// after loading all values.
        /// </summary>
        private void divideCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            setAllDisplay();
        }

    }
}
