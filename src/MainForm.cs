/*
 * Holds the state and controls of the main trading window, a partial WinForms Form whose other
 * partial files are expected to use these fields. A Win32 SendMessage import and the WM_SETREDRAW
 * id let a control's repainting be switched off and on. The plain fields hold the run flag, a
 * counter, an API client, a mutex, six key-visibility flags, status bitmaps and spinner state, and
 * every one of them starts at its default or declared value. Several Windows Forms timers and one
 * thread-pool timer drive periodic work. The rest are designer controls: grids, numeric inputs,
 * check boxes, radio buttons, combo boxes, tab pages and grid columns.
 */
#region USING

using System;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Management;

#endregion USING

namespace ZalsaDex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Win32 import: with WM_SETREDRAW, passing false stops the target window from repainting
        /// and passing true lets it repaint again. Changes made while painting is off do not show
        /// until the window is invalidated or refreshed after redraw is turned back on, so the two
        /// calls should always come as a pair around a batch of updates.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, bool wParam, Int32 lParam);

        /// <summary>
        /// Win32 message id 0x000B, the id SendMessage needs to turn a window's redraw flag off or
        /// on.
        /// </summary>
        private const Int32 WM_SETREDRAW = 11;

        /// <summary>
        /// Reference field with no initializer, so it is null until some code assigns an UpdateForm
        /// to it. Any use must check for null or come after that assignment.
        /// </summary>
        UpdateForm updateForm;

        //프로그램 구동 명령. true : 가동
        bool isTrading = false;


        /// <summary>
        /// Null until assigned, because the field initializer creates no DirectoryInfo. A
        /// DirectoryInfo only records a path, so the folder may not exist even after the field is
        /// set.
        /// </summary>
        DirectoryInfo m_programDirectory;

        /// <summary>
        /// Plain int counter that starts at 0 and is not readonly. If code on more than one thread
        /// updates it, a ++ is not atomic, so Interlocked or a lock would be needed to keep the
        /// count exact.
        /// </summary>
        private int DAY_BUY_COUNT = 0;


        /// <summary>
        /// Null until an OkxAPI instance is assigned. Calls through it before that throw
        /// NullReferenceException.
        /// </summary>
        OkxAPI okxApi;

        /// <summary>
        /// A Mutex belongs to the thread that acquires it and must be released by that same thread,
        /// otherwise ReleaseMutex throws. If the owning thread ends without releasing it, the next
        /// wait gets AbandonedMutexException. A named mutex is shared across processes, so it could
        /// block a second running copy.
        /// </summary>
        private Mutex _authKeyMutex;

        /// <summary>
        /// Starts false. As a toggled bool, each flip swaps between the two phases of a blink.
        /// </summary>
        private bool _blinkPhase = false;

        // 인증키 표시/숨김 상태
        private bool _accessKeyVisible = false;
        private bool _secretKeyVisible = false;
        private bool _passPhraseVisible = false;
        private bool _tokenVisible = false;
        private bool _chatIdVisible = false;
        /// <summary>
        /// Six visibility flags sit in this block, and six btnView buttons are declared further
        /// down. All six flags start false.
        /// </summary>
        private bool _approveKeyVisible = false;

        // 신호등 비트맵
        private Bitmap _imgGreen;
        /// <summary>
        /// Bitmap wraps GDI+ resources and implements IDisposable, so each of these images should
        /// be disposed once the form is done with it. Creating new ones repeatedly without
        /// disposing the old ones uses up GDI handles.
        /// </summary>
        private Bitmap _imgGreenDim;
        private Bitmap _imgRed;
        private Bitmap _imgBlue;
        private Bitmap _imgBlueDim;
        private Bitmap _imgGray;
        private Bitmap _imgYellow;

        // 로딩 스피너
        private int _spinnerAngle = 0;
        /// <summary>
        /// Unlike the Windows Forms timers below, a System.Threading.Timer fires its callback on a
        /// thread-pool thread. Any change to a control, such as redrawing the spinner, has to go
        /// through Invoke or BeginInvoke. Callbacks can also overlap if one takes longer than the
        /// period.
        /// </summary>
        private System.Threading.Timer _spinnerTimer;

        /// <summary>
        /// Container for the non-visual designer components, such as the timers and the tooltip. A
        /// Container disposes the components added to it when it is itself disposed.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button loginButton;
        private Button requestButton;
        private Button startButton;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel nameLabel;
        private ToolStripStatusLabel connectionStatusLabel;
        private ToolStripStatusLabel mangoStatusLabel;
        private GroupBox groupBox5;
        private Button stopButton;
        private GroupBox groupBox6;
        /// <summary>
        /// Like every control here, it may only be touched from the thread that created it; from
        /// any other thread, AppendText must be marshalled through Invoke. Its text is never
        /// trimmed by the control, so a long session keeps every appended message in memory.
        /// </summary>
        private RichTextBox messageTextBox;
        private TableLayoutPanel tableLayoutPanel10;
        /// <summary>
        /// NumericUpDown.Value is a decimal kept within Minimum and Maximum, which default to 0 and
        /// 100. Setting Value outside that range in code throws ArgumentOutOfRangeException, while
        /// typed input is clamped. For example, with the default limits, assigning 150 throws.
        /// </summary>
        private NumericUpDown stopLossNumericUpDown;
        private CheckBox stopLossCheckBox;
        private NumericUpDown takeProfitNumericUpDown;
        /// <summary>
        /// The TabControl holding the holdings and open-order pages.
        /// </summary>
        private TabControl positionTabControl;
        /// <summary>
        /// C# allows Hangul letters in identifiers, so these TabPage fields are ordinary fields.
        /// They must be referred to by exactly these names.
        /// </summary>
        private TabPage 보유자산;
        private TabPage 미체결;
        private DataGridView outstandingDataGridView;
        private Label amountLabel4;
        private Label amountLabel5;
        private Label label3;
        private Label label4;
        private Label amountLabel1;
        private Label amountLabel3;
        private Label label8;
        /// <summary>
        /// With nothing selected, SelectedIndex is -1 and SelectedItem is null. Code that reads the
        /// chosen position has to handle that case before it indexes or casts.
        /// </summary>
        private ComboBox buyPositionComboBox;
        private NumericUpDown onceAmountNumericUpDown;
        private Button saveButton;
        private Label label15;
        private Button buyResetButton;
        private CheckBox autoStartCheckBox;
        private GroupBox groupBox7;
        private TableLayoutPanel tableLayoutPanel2;
        private Label label12;
        private NumericUpDown stopProfitNumericUpDown;
        private Label tralLabel2;
        /// <summary>
        /// DataGridView cell values are objects. Filling many rows one at a time repaints after
        /// each change, which is the kind of batch update that turning redraw off through
        /// SendMessage can cover.
        /// </summary>
        private DataGridView stockDataGridView;
        private TabPage 매수대상;
        private DataGridView highMarketDataGridView;
        private TabControl tabControl2;
        private GroupBox groupBox4;
        private TableLayoutPanel tableLayoutPanel3;
        private Button loadButton;
        private TableLayoutPanel tableLayoutPanel6;
        private Button exitButton;
        private Panel sep1Panel;
        private Panel sep2Panel;
        private Panel sep3Panel;
        /// <summary>
        /// DateTimePicker.Value is a full DateTime, even when the picker shows only a time. A
        /// time-of-day comparison has to use Value.TimeOfDay, or the stored date part will skew the
        /// result.
        /// </summary>
        private DateTimePicker buyTimePicker1;
        private CheckBox buyTimeCheckBox;
        private NumericUpDown startProfitNumericUpDown;
        private Label tralLabel1;
        private CheckBox takeProfitCheckBox;
        private CheckBox divideCheckBox2;
        private NumericUpDown divideCountNumericUpDown2;
        private CheckBox divideCheckBox1;
        private NumericUpDown divideCountNumericUpDown1;
        private Label divideLabel1;
        private NumericUpDown divideRateNumericUpDown1;
        private NumericUpDown divideCountNumericUpDown3;
        private NumericUpDown divideRateNumericUpDown2;
        private NumericUpDown divideRateNumericUpDown3;
        private CheckBox divideCheckBox3;
        private CheckBox divideCheckBox;
        private DataGridView buyMarketDataGridView;
        private TabControl tabControl3;
        private TabPage 일반설정;
        private TabPage 매수매도조건설정;
        private GroupBox groupBox11;
        private TableLayoutPanel tableLayoutPanel11;
        private ToolTip toolTip1;
        private CheckBox autoSellCheckBox;
        private CheckBox autoBuyCheckBox;
        private GroupBox groupBox12;
        private TableLayoutPanel tableLayoutPanel12;
        private Label lable21;
        private Label amountLabel6;
        private CheckBox divideCheckBox5;
        private CheckBox divideCheckBox4;
        private NumericUpDown divideCountNumericUpDown4;
        private NumericUpDown divideCountNumericUpDown5;
        private NumericUpDown divideRateNumericUpDown4;
        private NumericUpDown divideRateNumericUpDown5;
        /// <summary>
        /// A System.Windows.Forms.Timer raises Tick on the UI thread, so its handler can update
        /// controls directly. While a handler runs, the whole window stops responding, and Tick
        /// does not fire again until the message loop is free.
        /// </summary>
        private System.Windows.Forms.Timer clockTimer;
        private Button toolTipShowButton;
        private Button allSellStockButton;
        private CheckBox sellCancelCheckBox;
        private NumericUpDown buyWaitSecondNumericUpDown;
        private CheckBox buyCancelCheckBox;
        private NumericUpDown sellWaitSecondNumericUpDown;
        private TabPage 매수대상설정;
        private TableLayoutPanel tableLayoutPanel16;
        private Label label31;
        private TextBox searchTextBox;
        private Label label34;
        private Label stockNamelabel;
        private Label label35;
        private TextBox stockCodeTextBox;
        private GroupBox groupBox2;
        private TableLayoutPanel tableLayoutPanel4;
        private TextBox accessKeyTextBox;
        private Label label2;
        private TextBox secretKeyTextBox;
        private Label label38;
        private Label label13;
        private TextBox telegramChatIdTextBox;
        private TextBox telegramTokenTextBox;
        private Label label17;
        private Label label16;
        private CheckBox telegramCheckBox;
        private NumericUpDown waterProfitNumericUpDown;
        private CheckBox waterResetBuyCheckBox;
        private Button addBuyButton;
        private GroupBox groupBox8;
        private TableLayoutPanel tableLayoutPanel7;
        private CheckBox waterCheckBox;
        private CheckBox waterCheckBox1;
        private NumericUpDown waterCountNumericUpDown1;
        private NumericUpDown waterRateNumericUpDown1;
        private CheckBox waterCheckBox2;
        private NumericUpDown waterCountNumericUpDown2;
        private NumericUpDown waterRateNumericUpDown2;
        private CheckBox waterCheckBox3;
        private NumericUpDown waterCountNumericUpDown3;
        private NumericUpDown waterRateNumericUpDown3;
        private CheckBox waterCheckBox4;
        private NumericUpDown waterCountNumericUpDown4;
        private NumericUpDown waterCountNumericUpDown5;
        private NumericUpDown waterRateNumericUpDown4;
        private NumericUpDown waterRateNumericUpDown5;
        private CheckBox waterCheckBox5;
        private TabPage 자동매매내역;
        private DataGridView autoDataGridView;
        private TabControl tabControl4;
        private TabPage 매수대상종목;
        private Button updateButton;
        /// <summary>
        /// Runs only after Enabled is set true or Start is called. Its Interval is in milliseconds,
        /// and a value of 1000 gives about one Tick per second.
        /// </summary>
        private System.Windows.Forms.Timer authTimer;
        private NumericUpDown searchAccountTermNumericUpDown;
        private CheckBox searchAccountTermCheckBox;
        private System.Windows.Forms.Timer accountTimer;
        private CheckBox divideResetSellCheckBox;
        private TableLayoutPanel tableLayoutPanel13;
        private GroupBox groupBox3;
        private System.Windows.Forms.Timer socketTimer;
        private System.Windows.Forms.Timer blinkTimer;
        private DateTimePicker buyTime2Picker2;
        private DateTimePicker buyTime2Picker1;
        private CheckBox buyTime2CheckBox;
        private Label label18;
        private DateTimePicker allSellDateTimePicker;
        private CheckBox allSellCheckBox;
        private NumericUpDown timeSellNumericUpDown;
        private CheckBox timeSellCheckBox;
        private NumericUpDown allSellNumericUpDown;
        private TabPage 분할매수분할매도설정;
        private NumericUpDown waterPercentNumericUpDown5;
        private Label waterLabel1;
        private NumericUpDown waterPercentNumericUpDown4;
        private RadioButton waterRadioButton2;
        private NumericUpDown waterPercentNumericUpDown3;
        private RadioButton waterRadioButton1;
        private NumericUpDown waterPercentNumericUpDown2;
        private NumericUpDown waterPercentNumericUpDown1;
        private NumericUpDown divideResetSellNumericUpDown;
        private TabPage 전체자산;
        private DataGridView assetDataGridView;
        private DataGridViewTextBoxColumn 자산_타입;
        private DataGridViewTextBoxColumn 자산_잔액;
        private Label label14;
        /// <summary>
        /// The decimal Value has to be converted before it is used as an integer. An explicit cast
        /// to int truncates toward zero, so 2.9 becomes 2.
        /// </summary>
        private NumericUpDown leverageNumericUpDown;
        private TextBox passPhraseTextBox;
        private Label label7;
        private CheckBox sellCancelDirectCheckBox;
        private CheckBox buyCancelDirectCheckBox;
        private ComboBox optionSellComboBox;
        private Label label29;
        private Label label28;
        private ComboBox optionBuyComboBox;
        /// <summary>
        /// A click on a DataGridViewButtonColumn cell arrives through the grid's CellContentClick
        /// or CellClick event, not through a Button. A handler must check the column and skip row
        /// index -1, which is the header row.
        /// </summary>
        private DataGridViewButtonColumn 미체결_주문취소;
        private DataGridViewTextBoxColumn 미체결_종목명;
        private DataGridViewTextBoxColumn 미체결_포지션;
        private DataGridViewTextBoxColumn 미체결_레버리지;
        private DataGridViewTextBoxColumn 미체결_주문수량;
        private DataGridViewTextBoxColumn 미체결_주문가격;
        private DataGridViewTextBoxColumn 미체결_미체결수량;
        private DataGridViewTextBoxColumn 미체결_주문구분;
        private DataGridViewTextBoxColumn 미체결_매수매도;
        private DataGridViewTextBoxColumn 미체결_시간;
        private DataGridViewTextBoxColumn 미체결_주문번호;
        private DataGridViewTextBoxColumn 미체결_종목코드;
        private TabPage 전체종목;
        private DataGridView tickerDataGridView;
        private Label totalStockCountLabel;
        private Label label22;
        private NumericUpDown totalCountNumericUpDown;
        private Label label1;
        private NumericUpDown stockLeverageNumericUpDown;
        private Label label5;
        private TabPage 마감내역;
        private DataGridView closeListDataGridView;
        private TabPage 마감통계;
        private DataGridView closeStatDataGridView;
        private Label totalPnlLabel;
        private Label totalPnlRateLabel;
        private Label totalProfitRateLabel;
        private TabPage 매수제외종목;
        private DataGridView exceptMarketDataGridView;
        private DataGridViewTextBoxColumn 제외_구분;
        private DataGridViewButtonColumn 제외_삭제;
        private DataGridViewTextBoxColumn 제외_종목명;
        private DataGridViewTextBoxColumn 제외_종목코드;
        private TableLayoutPanel tableLayoutPanel9;
        private Label label11;
        private TextBox searchTextBox2;
        private Label label21;
        private TextBox stockCodeTextBox2;
        private Label label23;
        private Label stockNamelabel2;
        private Button exceptButton;
        private GroupBox groupBox16;
        private TableLayoutPanel tableLayoutPanel14;
        private Button highSearchButton;
        private CheckBox exceptItemUseCheckBox;
        private TableLayoutPanel tableLayoutPanel19;
        private Label label37;
        private Label label39;
        private Label label41;
        private Label label24;
        private NumericUpDown divideAmountNumericUpDown5;
        private NumericUpDown divideAmountNumericUpDown4;
        private NumericUpDown divideAmountNumericUpDown3;
        private NumericUpDown divideAmountNumericUpDown2;
        private NumericUpDown divideAmountNumericUpDown1;
        /// <summary>
        /// RadioButtons that share a parent container exclude each other automatically. This pair
        /// works as a single choice only if both buttons sit in the same container.
        /// </summary>
        private RadioButton divideRadioButton2;
        private RadioButton divideRadioButton1;
        private Label btcRateLabel;
        private Label label6;
        private GroupBox groupBox18;
        private TableLayoutPanel tableLayoutPanel21;
        private DataGridViewTextBoxColumn cTime;
        private DataGridViewTextBoxColumn uTime;
        private DataGridViewTextBoxColumn symbol;
        private DataGridViewTextBoxColumn holdSide;
        private DataGridViewTextBoxColumn pnl;
        private DataGridViewTextBoxColumn positionId;
        private DataGridViewTextBoxColumn openAvgPrice;
        private DataGridViewTextBoxColumn closeAvgPrice;
        private DataGridViewTextBoxColumn marginMode;
        private DataGridViewTextBoxColumn openFee;
        private DataGridViewTextBoxColumn closeFee;
        private DataGridViewTextBoxColumn netProfit;
        private DataGridViewTextBoxColumn totalFunding;
        private DataGridViewTextBoxColumn closeTotalPos;
        private DataGridViewTextBoxColumn openTotalPos;
        private DataGridViewTextBoxColumn marginCoin;
        private DataGridViewTextBoxColumn 종목_구분;
        private DataGridViewButtonColumn 종목_종목추가;
        private DataGridViewTextBoxColumn 종목_조회시간;
        private DataGridViewTextBoxColumn 종목_종목명;
        private DataGridViewTextBoxColumn 종목_현재가;
        private DataGridViewTextBoxColumn 종목_전일대비;
        /// <summary>
        /// A text box column sorts its cell values as they are stored. If numbers are stored as
        /// strings, "10" sorts before "9", so amounts should be stored as numeric values or sorted
        /// with a custom comparison.
        /// </summary>
        private DataGridViewTextBoxColumn 종목_거래대금;
        private DataGridViewTextBoxColumn 종목_종목코드;
        private DataGridViewTextBoxColumn 통계_종목코드;
        private DataGridViewTextBoxColumn 통계_손익금;
        private DataGridViewTextBoxColumn 통계_횟수;
        private DataGridViewTextBoxColumn 통계_성공;
        private DataGridViewTextBoxColumn 통계_실패;
        private DataGridViewTextBoxColumn 통계_성공률;
        private ComboBox marginModeComboBox;
        private Label label30;
        private CheckBox waterReverseCheckBox;
        private ComboBox waterReverseComboBox;
        private TabPage 트레이딩뷰;
        private DataGridView tradingViewGridView;
        private DataGridViewTextBoxColumn 자동_구분;
        private DataGridViewTextBoxColumn 자동_시간;
        private DataGridViewTextBoxColumn 자동_종목명;
        private DataGridViewTextBoxColumn 자동_종목코드;
        private DataGridViewTextBoxColumn 자동_포지션;
        private DataGridViewTextBoxColumn 자동_레버리지;
        private DataGridViewTextBoxColumn 자동_수량;
        private DataGridViewTextBoxColumn 자동_단가;
        private DataGridViewTextBoxColumn 자동_금액;
        private DataGridViewTextBoxColumn 자동_수익률;
        private DataGridViewTextBoxColumn 자동_손익금;
        private DataGridViewTextBoxColumn 거래대금_구분;
        private DataGridViewButtonColumn 거래대금_매수;
        private DataGridViewTextBoxColumn 거래대금_종목명;
        private DataGridViewTextBoxColumn 거래대금_레버리지;
        private DataGridViewTextBoxColumn 거래대금_현재가;
        private DataGridViewTextBoxColumn 거래대금_전일대비;
        private DataGridViewTextBoxColumn 거래대금_종목코드;
        private DataGridViewTextBoxColumn 거래대금_시간;
        private DataGridViewTextBoxColumn 거래대금_거래대금;
        private CheckBox buyItemUseCheckBox;
        private CheckBox buyItemLeverageUseCheckBox;
        private CheckBox sellTypeCheckBox2;
        private TabPage 인증키등록;
        private TextBox approveKeyTextBox;
        private Button btnViewApproveKey;
        private Button btnViewAccessKey;
        private Button btnViewSecretKey;
        private Button btnViewPassPhrase;
        private Button btnViewToken;
        private Button btnViewChatId;
        private GroupBox groupBoxWaterUp;
        private TableLayoutPanel tableLayoutPanelWaterUp;
        private CheckBox waterUpCheckBox;
        private CheckBox waterUpCheckBox1;
        private CheckBox waterUpCheckBox2;
        private CheckBox waterUpCheckBox3;
        private CheckBox waterUpCheckBox4;
        private CheckBox waterUpCheckBox5;
        private RadioButton waterUpRadioButton1;
        private RadioButton waterUpRadioButton2;
        private Label waterUpLabel1;
        private NumericUpDown waterUpPercentNumericUpDown1;
        private NumericUpDown waterUpPercentNumericUpDown2;
        private NumericUpDown waterUpPercentNumericUpDown3;
        private NumericUpDown waterUpPercentNumericUpDown4;
        private NumericUpDown waterUpPercentNumericUpDown5;
        private NumericUpDown waterUpCountNumericUpDown1;
        private NumericUpDown waterUpCountNumericUpDown2;
        private NumericUpDown waterUpCountNumericUpDown3;
        private NumericUpDown waterUpCountNumericUpDown4;
        private NumericUpDown waterUpCountNumericUpDown5;
        private NumericUpDown waterUpRateNumericUpDown1;
        private NumericUpDown waterUpRateNumericUpDown2;
        private NumericUpDown waterUpRateNumericUpDown3;
        private NumericUpDown waterUpRateNumericUpDown4;
        private NumericUpDown waterUpRateNumericUpDown5;
        private GroupBox groupBoxDivideLoss;
        private TableLayoutPanel tableLayoutPanelDivideLoss;
        private CheckBox divideLossCheckBox;
        private CheckBox divideLossCheckBox1;
        private CheckBox divideLossCheckBox2;
        private CheckBox divideLossCheckBox3;
        private CheckBox divideLossCheckBox4;
        private CheckBox divideLossCheckBox5;
        private RadioButton divideLossRadioButton1;
        private RadioButton divideLossRadioButton2;
        private Label divideLossLabel1;
        private NumericUpDown divideLossCountNumericUpDown1;
        private NumericUpDown divideLossCountNumericUpDown2;
        private NumericUpDown divideLossCountNumericUpDown3;
        private NumericUpDown divideLossCountNumericUpDown4;
        private NumericUpDown divideLossCountNumericUpDown5;
        private NumericUpDown divideLossAmountNumericUpDown1;
        private NumericUpDown divideLossAmountNumericUpDown2;
        private NumericUpDown divideLossAmountNumericUpDown3;
        private NumericUpDown divideLossAmountNumericUpDown4;
        private NumericUpDown divideLossAmountNumericUpDown5;
        private NumericUpDown divideLossRateNumericUpDown1;
        private NumericUpDown divideLossRateNumericUpDown2;
        private NumericUpDown divideLossRateNumericUpDown3;
        private NumericUpDown divideLossRateNumericUpDown4;
        private NumericUpDown divideLossRateNumericUpDown5;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label9;
        private Label periodStartLabel;
        private Label label20;
        private Label label19;
        private Label label10;
        private Button approveButton;
        private Button manualButton;
        private Label periodTermLabel;
        private Label periodEndLabel;
        /// <summary>
        /// Declared as a Button despite its name, so it takes focus and raises Click like any
        /// button, and its Text is set the same way as a Label's.
        /// </summary>
        private Button timerLabel;
        private Label periodApproveLabel;
        private Label label25;
        private Button approveCheckButton;
        private Label approveDescLabel;
        private Label label27;
        private GroupBox groupBox9;
        private TableLayoutPanel tableLayoutPanel5;
        private RadioButton tradingviewRadioButton1;
        private CheckBox tradingviewCheckBox;
        private NumericUpDown tradingviewCountNumericUpDown;
        private RadioButton tradingviewRadioButton2;
        private NumericUpDown tradingviewPercentNumericUpDown;
        private NumericUpDown tradingviewMaxNumericUpDown;
        private CheckBox tradingviewMaxCheckBox;
        /// <summary>
        /// Setting PictureBox.Image does not dispose the image it replaces. Swapping frames or
        /// bitmaps means the old one has to be disposed separately, if nothing else owns it.
        /// </summary>
        private PictureBox loadingPictureBox;
        private NumericUpDown tradingviewMaxCountNumericUpDown;
        private CheckBox tradingviewMaxCountCheckBox;
        private Button leverageSetButton;
        private NumericUpDown waterReverseCountNumericUpDown;
        private NumericUpDown waterReversePercentNumericUpDown;
        private RadioButton waterReverseRadioButton2;
        private RadioButton waterReverseRadioButton1;
        private Label label26;
        private DataGridViewTextBoxColumn tradingview_exchange;
        private DataGridViewTextBoxColumn tradingview_ticker;
        private DataGridViewTextBoxColumn tradingview_price;
        private DataGridViewTextBoxColumn tradingview_position;
        private DataGridViewTextBoxColumn tradingview_action;
        private DataGridViewTextBoxColumn tradingview_timereceive;
        private DataGridViewTextBoxColumn tradingview_message;
        private DataGridViewTextBoxColumn tradingview_timenow;
        private NumericUpDown stopProfitNumericUpDown3;
        private NumericUpDown startProfitNumericUpDown3;
        private CheckBox sellTypeCheckBox3;
        private Label label33;
        private Label label32;
        private DataGridViewTextBoxColumn 매수_구분;
        private DataGridViewButtonColumn 매수_수정;
        private DataGridViewButtonColumn 매수_삭제;
        private DataGridViewTextBoxColumn 매수_종목명;
        private DataGridViewTextBoxColumn 매수_종목코드;
        private DataGridViewTextBoxColumn 매수_레버리지;
        private DataGridViewTextBoxColumn 잔고_구분;
        private DataGridViewButtonColumn 잔고_매수;
        private DataGridViewButtonColumn 잔고_매도;
        /// <summary>
        /// A check box cell's new value is not committed until the cell leaves edit mode. To react
        /// at once when it is ticked, the grid has to call CommitEdit, for example from
        /// CurrentCellDirtyStateChanged, before reading the value.
        /// </summary>
        private DataGridViewCheckBoxColumn 잔고_매도제외;
        private DataGridViewTextBoxColumn 잔고_종목명;
        private DataGridViewTextBoxColumn 잔고_포지션;
        private DataGridViewTextBoxColumn 잔고_마진모드;
        private DataGridViewTextBoxColumn 잔고_레버리지;
        private DataGridViewTextBoxColumn 잔고_전일대비;
        private DataGridViewTextBoxColumn 잔고_평가손익;
        private DataGridViewTextBoxColumn 잔고_수익률;
        private DataGridViewTextBoxColumn 잔고_매입가;
        private DataGridViewTextBoxColumn 잔고_현재가;
        private DataGridViewTextBoxColumn 잔고_매입금액;
        private DataGridViewTextBoxColumn 잔고_평가금액;
        private DataGridViewTextBoxColumn 잔고_보유수량;
        private DataGridViewTextBoxColumn 잔고_미체결;
        private DataGridViewTextBoxColumn 잔고_가능수량;
        private DataGridViewTextBoxColumn 잔고_트레이딩뷰매수횟수;
        private DataGridViewTextBoxColumn 잔고_분할매수횟수;
        private DataGridViewTextBoxColumn 잔고_분할매수횟수이익;
        private DataGridViewTextBoxColumn 잔고_분할매도횟수손실;
        private DataGridViewTextBoxColumn 잔고_분할매도횟수;
        private DataGridViewTextBoxColumn 잔고_목표수익율;
        private DataGridViewTextBoxColumn 잔고_스탑기준율;
        private DataGridViewTextBoxColumn 잔고_목표수익율손실;
        private DataGridViewTextBoxColumn 잔고_스탑기준율손실;
        private DataGridViewTextBoxColumn 잔고_강제청산;
        private DataGridViewTextBoxColumn 잔고_종목코드;
        private GroupBox groupBox10;
        private TableLayoutPanel tableLayoutPanel8;
        private CheckBox autoSellAllCheckBox;
        private CheckBox autoBuyAllCheckBox;
        /// <summary>
        /// CheckBox.Checked is true when CheckState is Checked, and also when it is Indeterminate
        /// if ThreeState is on. A three-state box therefore needs CheckState to tell those two
        /// cases apart.
        /// </summary>
        private CheckBox tradingviewReverseCheckBox;
    }
}
