/*
 * Runs the main trading window. The constructor builds the status icons, tab and grid styling,
 * timers, button handlers and time pickers, then loads saved settings. It leaves the
 * login-dependent buttons disabled and defers version checks and data setup to the first idle
 * moment. Starting auto-trading needs Common.isLogin and opens the mangoClient websocket under a
 * machine-wide mutex keyed by the approval key; stopping closes that socket. Messages from the
 * socket enter Ws_OnMessageTradingView, which handles connection control types, logs and forwards
 * each trade signal, validates it, drops repeated timenow ids, and sends open signals to
 * buyOrderTradingView and close signals to sellOrderTradingView, with isTrading and the checkbox
 * settings gating orders.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;

namespace ZalsaDex
{
    public partial class MainForm : Form
    {
        // 목적: 호가창 가격 계산 유틸리티 참조 변수
        HogaPrice hogaPrice = new HogaPrice();

        // 목적: 첫 자동매매 시작 여부 플래그
        // 생성 위치: 클래스 필드 초기화로 true 설정
        private bool isFirstAuto = true;

        // 목적: 자동매매 설정 모델 인스턴스
        ConfigModel configModel = new ConfigModel();

        // 목적: 매수 물타기 종목 관련 리스트
        List<ItemInfo> buyWaterItemList = new List<ItemInfo>();
        List<ItemInfo> buyWaterUpItemList = new List<ItemInfo>();
        List<ItemInfo> divideLossItemList = new List<ItemInfo>();

        // 목적: 캔들 정보 저장 리스트
        List<OkxModel.ResOkxCandle> candleList = new List<OkxModel.ResOkxCandle>();

        // 목적: 종목코드 대기열
        Queue<string> queue = new Queue<string>();

        bool isAccount = true;
        bool isAccount2 = true;
        bool isRequestMarket = true;
        bool isAllSell = true;
        bool isAccountFirst = true;

        // 목적: 현재 로그인 사용자 정보
        MemberModel USER_MEMBER = new MemberModel();

        // 목적: 망고 트레이딩 서버 웹소켓 클라이언트
        MangoClient mangoClient = new MangoClient();

        // 목적: 프로그램 버전 안내 문구
        private string _updateNotice = "";

        // 연결 상태 관련
        private string _mangoState = "disconnected";
        private string _accessKeyValue = "";
        private string _secretKeyValue = "";
        private string _passPhraseValue = "";
        private string _tokenValue = "";
        private string _chatIdValue = "";
        private string _approveKeyValue = "";

        // ToolTip 설정
        private bool _toolTipEnabled = true;

        /// <summary>
        /// Public settings text exposed on the form; nothing in this part reads or writes it.
        /// </summary>
        public string configJsonString { get; set; }

        public string orderJsonString { get; set; }

        // 원형 도형 생성 헬퍼
        private static Bitmap MakeCircle(Color color)
        {
            // The bitmap is 11 pixels square, but the ellipse is drawn 10 by 10 from the origin.
            // This leaves a spare pixel on the right and bottom edges so the anti-aliased rim is
            // not clipped.
            const int size = 11;
            var bmp = new Bitmap(size, size);
            using (var g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // Clearing to Transparent makes only the filled circle visible when the image sits
                // on a status label of any background colour.
                g.Clear(Color.Transparent);
                using (var brush = new SolidBrush(color))
                    g.FillEllipse(brush, 0, 0, 10, 10);
            }
            return bmp;
        }

        public MainForm()
        {
            // InitializeComponent must run first, because every control touched below is created
            // there.
            InitializeComponent();

            // tabControl3 첫 Selected 시 탭 생성 비용 제거:
            // Load 시점에 프로그램적으로 모든 탭을 한 번씩 선택했다가 원래 탭으로 복귀
            this.Load += PreloadHeavyTabs;
            // Subscribing Load here makes the preload run once the handles exist, after
            // construction rather than during it.
            FormPerfHelper.EnableDoubleBufferingRecursive(this);
            // Drawing is suspended when a tab switch begins and resumed after the index has
            // changed, so the intermediate repaint of the new page is not shown.
            tabControl3.Selecting += (s, e) =>
                FormPerfHelper.SuspendDrawing(tabControl3);
            tabControl3.SelectedIndexChanged += (s, e) =>
                FormPerfHelper.ResumeDrawing(tabControl3);

            // 목적: 연결 상태 색상 원
            // 생성 위치: 폼 생성자, 이미지 1회 생성 후 Image 속성에 직접 대입
            _imgGreen = MakeCircle(Color.FromArgb(0, 180, 0));
            // The circles are built once and kept in fields, so later status changes only swap the
            // Image reference instead of drawing new bitmaps.
            _imgGreenDim = MakeCircle(Color.FromArgb(0, 130, 0));
            _imgRed = MakeCircle(Color.FromArgb(200, 0, 0));
            _imgBlue = MakeCircle(Color.FromArgb(30, 144, 255));
            _imgBlueDim = MakeCircle(Color.FromArgb(20, 95, 185));
            _imgGray = MakeCircle(Color.Gray);
            _imgYellow = MakeCircle(Color.Goldenrod);
            // The initial state is red for the exchange connection and gray for the relay socket,
            // because neither is connected at construction.
            connectionStatusLabel.Image = _imgRed;
            mangoStatusLabel.Image = _imgGray;

            // TabControl 높이(ItemSize Height) = Font 줄 높이 + 8px
            int tabHeaderH = TextRenderer.MeasureText("A", tabControl3.Font).Height + 8;
            // All three tab controls share one header height taken from tabControl3's font. For
            // example, if "A" measures 15 px high, every header becomes 23 px while the widths
            // stay unchanged.
            tabControl2.ItemSize = new Size(tabControl2.ItemSize.Width, tabHeaderH);
            tabControl3.ItemSize = new Size(tabControl3.ItemSize.Width, tabHeaderH);
            positionTabControl.ItemSize = new Size(positionTabControl.ItemSize.Width, tabHeaderH);

            ApplyGridStyles();

            Control.CheckForIllegalCrossThreadCalls = false;
            clockTimer.Start();
            // Only the intervals are set here, at one hour and 25 seconds; what each tick does is
            // handled elsewhere.
            authTimer.Interval = 3600000; // 1시간
            authTimer.Start();
            socketTimer.Interval = 25000; // 25초
            socketTimer.Start();

            // The startup directory is captured once and used as the program's base folder.
            m_programDirectory = new DirectoryInfo(Application.StartupPath);

            //Button
            loginButton.Click += loginButton_Click;         //OKX 로그인
            requestButton.Click += requestButton_Click;    //잔고조회

            startButton.Click += startButton_Click;         //자동매매 시작
            stopButton.Click += stopButton_Click;           //자동매매 중지

            saveButton.Click += saveButton_Click;           //자동매매 설정 저장
            loadButton.Click += loadButton_Click;           //자동매매 설정 불러오기

            //DataGrid(헤더 텍스트 가운데 정렬)
            stockDataGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            outstandingDataGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            highMarketDataGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            //자동매매 시작 판단
            isTrading = false;
            // These flags describe a stopped state, but startButton is disabled again at the end
            // of the constructor until login succeeds.
            startButton.Enabled = true;
            stopButton.Enabled = false;
            loadButton.Enabled = true;

            // ===== 매수 DateTimePicker 초기화 =====
            // 선물 자동매수 시간제한 ON/OFF 시작시간
            buyTime2Picker1.Format = DateTimePickerFormat.Time;
            buyTime2Picker1.ShowUpDown = true;
            buyTime2Picker1.Format = DateTimePickerFormat.Custom;
            buyTime2Picker1.CustomFormat = "HH:mm";
            // 선물 자동매수 시간제한 ON/OFF 종료시간
            buyTime2Picker2.Format = DateTimePickerFormat.Time;
            buyTime2Picker2.ShowUpDown = true;
            buyTime2Picker2.Format = DateTimePickerFormat.Custom;
            buyTime2Picker2.CustomFormat = "HH:mm";
            // Only the HH:mm part matters, because the pickers show a custom time format; the
            // fixed calendar date is a carrier for the time of day. The defaults give a
            // 00:00–23:59 window, which covers the whole day.
            DateTime buyTime2Picker1Date = new DateTime(2010, 01, 01, 00, 00, 00);
            buyTime2Picker1.Value = buyTime2Picker1Date;
            DateTime buyTime2Picker2Date = new DateTime(2010, 01, 01, 23, 59, 00);
            buyTime2Picker2.Value = buyTime2Picker2Date;

            // 자동매수 시간제한 ON/OFF 시작시간
            buyTimePicker1.Format = DateTimePickerFormat.Time;
            buyTimePicker1.ShowUpDown = true;
            buyTimePicker1.Format = DateTimePickerFormat.Custom;
            buyTimePicker1.CustomFormat = "HH:mm";
            DateTime buyTime1Date = new DateTime(2010, 01, 01, 06, 00, 00);
            buyTimePicker1.Value = buyTime1Date;

            // ===== 매도 DateTimePicker 초기화 =====
            allSellDateTimePicker.Format = DateTimePickerFormat.Time;
            allSellDateTimePicker.ShowUpDown = true;
            allSellDateTimePicker.Format = DateTimePickerFormat.Custom;
            allSellDateTimePicker.CustomFormat = "HH:mm";
            // The all-sell time defaults to 23:59, the last minute the HH:mm picker can represent.
            DateTime allSellDate = new DateTime(2010, 01, 01, 23, 59, 00);
            allSellDateTimePicker.Value = allSellDate;

            // 자동매수 설정 불러오기
            loadConfig();
            loadOrder();
            loadAutoConfig();

            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messageTextBox, "자동매매 프로그램이 실행되었습니다.");
            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messageTextBox, "1. 먼저 'OKX 로그인' 버튼을 클릭 합니다.");
            CommonFunction.WriteMessage(messageTextBox, "2. 자동매매 주문설정 항목들을 셋팅 합니다.");
            CommonFunction.WriteMessage(messageTextBox, "3. '자동매매 시작' 버튼을 클릭합니다.");

            // isFirstAuto is true only while the constructor runs, which includes the three load
            // calls above, and becomes false from here on.
            isFirstAuto = false;
            // A suffix appears only for profiles above 1. For example, ProfileIndex 2 gives " [계정
            // 2]", while profile 1 leaves the title unchanged.
            string accountSuffix = Constants.ProfileIndex > 1 ? $" [계정 {Constants.ProfileIndex}]" : "";
            this.Text = Constants.PROGRAM_ALIAS + " (USDT-SWAP) Version 1.2.5" + accountSuffix;
            _updateNotice = $"   v_1.2.5"; 

            // 초기에는 OKX 로그인 전까지 자동매매 비활성화
            loginButton.Enabled = false;
            requestButton.Enabled = false;
            startButton.Enabled = false;

            // 폼 표시/첫 입력 차단 방지: 버전 체크·네트워크 초기화를 Idle 시점으로 연기
            Application.Idle += Application_Idle;
        }

        // tabControl3 첫 Selected 비용을 Load 시점에 미리 제거
        private void PreloadHeavyTabs(object sender, EventArgs e)
        {
            // The handler removes itself first, so the preload runs once even if Load were raised
            // again.
            Load -= PreloadHeavyTabs;
            // With zero or one tab there is nothing to preload, and a null control is tolerated.
            if (tabControl3 == null || tabControl3.TabCount <= 1) return;

            int originalIndex = tabControl3.SelectedIndex;
            for (int i = 0; i < tabControl3.TabCount; i++)
            {
                // The tab that is already selected is skipped, because selecting it would change
                // nothing. Every other tab is selected once so its page builds its child controls
                // now instead of on the user's first click.
                if (i == originalIndex) continue;
                tabControl3.SelectedIndex = i; // 각 탭 생성 유발
            }
            // The original selection is restored afterwards, so the user sees the tab chosen in
            // the designer.
            tabControl3.SelectedIndex = originalIndex; // 원래 탭 복원

            System.Console.WriteLine("[MainForm] tabControl3 프리로드 완료 (Load 시점)");
        }

        // 폼 표시 후 첫 입력이 차단·지연되지 않도록, 초기화는 Idle 시점에 1회만 수행
        private void Application_Idle(object sender, EventArgs e)
        {
            // Unsubscribing before the work runs makes this a one-shot handler. Without it, every
            // later idle pulse would repeat the version checks and the data setup.
            Application.Idle -= Application_Idle;
            successVersionCheck();
            checkVersionOnStartup();
            setupDataList();
        }

        /// <summary>
        /// Starts auto-trading on the UI side: a logged-in session is required, the relay socket is
        /// opened only on the transition from stopped to trading, and then the start and stop
        /// buttons swap states.
        /// </summary>
        private void startCondition()
        {
            if (!Common.isLogin)
            {
                // BeginInvoke posts the warning to the message loop, so this method returns at
                // once instead of blocking inside a modal box.
                this.BeginInvoke(
                    (Action)
                        (() =>
                        {
                            MessageBox.Show(
                                this,
                                "먼저 OKX 로그인 하시기 바랍니다.",
                                "",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning
                            );
                        })
                );
                return;
            }

            // The isTrading guard keeps a second start from opening another relay connection.
            // Because connectMango is async void, isTrading becomes true before the socket has
            // finished connecting.
            if (!isTrading)
                connectMango();

            isTrading = true;
            startButton.Enabled = false;
            stopButton.Enabled = true;

        }

        /// <summary>
        /// Stopping always logs the stop message first. Without a login it only warns and leaves
        /// isTrading and the buttons unchanged; otherwise it closes the relay socket and restores
        /// the stopped button state.
        /// </summary>
        private void stopCondition()
        {
            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messageTextBox, "자동매매가 중지되었습니다.");
            if (!Common.isLogin)
            {
                this.BeginInvoke(
                    (Action)
                        (() =>
                        {
                            MessageBox.Show(
                                this,
                                "먼저 OKX 로그인 하시기 바랍니다.",
                                "",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning
                            );
                        })
                );
                return;
            }
            // disconnectMango acts only when the client reports a live connection, but isTrading
            // is cleared below either way.
            disconnectMango();

            isTrading = false;
            startButton.Enabled = true;
            stopButton.Enabled = false;
        }

        /// <summary>
        /// Opens the relay websocket with the member's approval key after claiming a named mutex
        /// for that key. The connected state is not set here; it arrives later as a CONNECT_SUCCESS
        /// message in Ws_OnMessageTradingView.
        /// </summary>
        private async void connectMango()
        {
            Console.WriteLine("connectMango==========");
            string authKey = USER_MEMBER.approveKey;

            // A blank key only logs a message and returns, so no mutex is taken and no socket is
            // opened.
            if(string.IsNullOrWhiteSpace(authKey))
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "망고트레이딩 키값이 확인되지 않아 망고트레이딩 서버 접속을 할 수 없습니다.");
                return;
            }

            // AuthKey 단위 중복 접속 방지 (전역 Mutex)
            _authKeyMutex?.Dispose();
            _authKeyMutex = null;
            bool createdNew;
            // The Global\ prefix places the name in the machine-wide kernel namespace. When
            // createdNew comes back false, another process already holds a mutex for the same key.
            var mutex = new System.Threading.Mutex(true, $@"Global\ValraNex_OKX_Key_{authKey}", out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                MessageBox.Show("이 인증키는 이미 다른 인스턴스에서 사용 중입니다.\n다른 인증키를 사용해 주세요.", "인증키 중복", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The handle is kept in a field so the name stays claimed for as long as this instance
            // holds it.
            _authKeyMutex = mutex;

            if (!mangoClient.IsConnected)
            {
                // The status shows "connecting" before the await, so the indicator changes even
                // while the socket handshake is still pending.
                updateMangoStatus("connecting");
                await mangoClient.StartWebSocketClient(this, authKey);
            }
        }

        /// <summary>
        /// Stops the relay socket and reports it, but only if the client says it is connected;
        /// otherwise nothing changes.
        /// </summary>
        private async void disconnectMango()
        {
            Console.WriteLine("disconnectMango==========");

            if (mangoClient.IsConnected)
            {
                mangoClient.Stop();

                updateMangoStatus("disconnected");
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "망고트레이딩 서버와 정상적으로 웹소켓 연결이 종료 되었습니다.");
                CommonFunction.WriteMessage(messageTextBox, "다시 접속하시려면 '자동매매 시작' 버튼을 클릭 하세요.");
            }
        }

        /// <summary>
        /// 매도 (트레이딩뷰 전략 신호)
        /// </summary>
        /// <param name="wsData"></param>
        /// <returns></returns>
        private int sellOrderTradingView(TradingViewModel wsData)
        {
            try
            {
                // Maps the chart ticker to the swap instrument id. For example, "BTCUSDT.P" loses
                // ".P" and then "USDT", leaving "BTC", which becomes "BTC-USDT-SWAP".
                string ticker = wsData.ticker.Replace(".P", "").Replace("USDT", "");
                string instId = ticker + "-USDT-SWAP";  // 선물(SWAP) 고정
                // The method does nothing unless trading is running and auto-sell is ticked, even
                // though the caller already checked the checkbox.
                if (isTrading == true && autoSellCheckBox.Checked == true)
                {
                    for (int i = 0; i < stockDataGridView.RowCount; ++i)
                    {
                        // The scan stops at the first row with an empty code cell and returns 1,
                        // so any rows after it are never examined.
                        if (stockDataGridView["잔고_종목코드", i].Value == null)
                        {
                            return 1;
                        }

                        // Rows ticked as excluded from selling are passed over, but the scan
                        // continues to the rows after them.
                        if (Convert.ToBoolean(stockDataGridView["잔고_매도제외", i].Value) == false)
                        {
                            string gridInstId = stockDataGridView["잔고_종목코드", i].Value.ToString();
                            string gridPosition = stockDataGridView["잔고_포지션", i].Value.ToString();
                            // Both the instrument and the side must match, so a long and a short
                            // on the same instrument are separate rows and only the signalled side
                            // is closed.
                            if (!instId.Equals(gridInstId)) continue;
                            if (gridPosition != wsData.position) continue;

                            // The signal price is parsed with the invariant culture, so a dot
                            // decimal is read correctly on any locale. Grid values have their
                            // thousands separators stripped first; for example "1,234.5" becomes
                            // "1234.5".
                            decimal sellingPrice = decimal.Parse(wsData.price, CultureInfo.InvariantCulture);
                            decimal haveAmt = decimal.Parse(stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", ""));
                            decimal sellableAmt = decimal.Parse(stockDataGridView["잔고_가능수량", i].Value.ToString().Replace(",", ""));
                            decimal buyingPrice = decimal.Parse(stockDataGridView["잔고_매입가", i].Value.ToString().Replace(",", ""));
                            decimal buyingTotal = decimal.Parse(stockDataGridView["잔고_매입금액", i].Value.ToString().Replace(",", ""));
                            int currLever = int.Parse(stockDataGridView["잔고_레버리지", i].Value.ToString().Replace(",", ""));
                            decimal sellRate = ((sellingPrice - buyingPrice) / buyingPrice) * currLever * 100;
                            if ("short".Equals(gridPosition)) sellRate = sellRate * -1; //숏포지션의 수익률은 거꾸로 계산

                            // Sells the whole sellable quantity at the signal price. An accepted
                            // sell (0) has already refreshed the grid and order list from the
                            // exchange, so row i may now hold another position; only a refused
                            // sell (2) is marked here, and any other result leaves them unchanged.
                            int sellResult = sellOrder("매도주문(트레이딩뷰)", instId, sellableAmt, sellingPrice, gridPosition, false);
                            // foundItem can be null when the shared order list has no matching
                            // entry; in that case only the grid row is updated.
                            if(sellResult == 2)
                            {
                                var foundItem = Common.orderList.Find(o => o.종목코드.Equals(instId) && o.포지션.Equals(gridPosition));
                                if (foundItem != null) foundItem.매매가능수량 = "0";
                                // 잔고 그리드 가능수량 즉시 반영 (체결 확인 대기 없이)
                                stockDataGridView["잔고_가능수량", i].Value = "0";
                                stockDataGridView["잔고_구분", i].Value = "트레이딩뷰청산";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                // Any parse or grid failure ends the scan here and is reported as result 1, the
                // same code as an empty row.
                CommonFunction.WriteMessage(messageTextBox, $"[ 발생하였습니다.\r\n[{ex.Message}]");
                return 1;
            }
            return 0;
        }

        // 트레이딩뷰 신호 수신 처리
        public void Ws_OnMessageTradingView(string requestMsg)
        {
            try
            {
                Console.WriteLine($"Ws_OnMessageTradingView=========={requestMsg}");
                // The same model carries both control messages (type) and signals (exchange,
                // ticker, price, position, action, timenow).
                TradingViewModel wsData = JsonConvert.DeserializeObject<TradingViewModel>(requestMsg);
                string timeNow = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                if ("DUPLICATE_LOGIN".Equals(wsData.type))
                {
                    // Every trading and login control is disabled here. stopCondition then runs
                    // and, when Common.isLogin is set, enables startButton again and disables
                    // stopButton.
                    loginButton.Enabled = false;
                    requestButton.Enabled = false;
                    startButton.Enabled = false;
                    stopButton.Enabled = false;

                    isTrading = false;
                    highSearchButton.Enabled = false;
                    allSellStockButton.Enabled = false;

                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "해당인증키는 이미 다른 프로그램에서 접속중입니다.");
                    CommonFunction.WriteMessage(messageTextBox, "1개의 인증키당 1개의 접속만 허용됩니다.");
                    CommonFunction.WriteMessage(messageTextBox, "인증키와 이중접속여부 확인 바랍니다.");
                    this.BeginInvoke((Action)(() =>
                    {
                        MessageBox.Show(
                            this,
                            "해당인증키는 이미 다른 프로그램에서 접속중입니다.\r\n1개의 인증키당 1개의 접속만 허용됩니다.\r\n인증키와 이중접속여부 확인 바랍니다.",
                            "",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning
                        );
                    }));

                    stopCondition();
                    return;
                }

                if ("FORCE_DISCONNECT".Equals(wsData.type))
                {
                    // The status is set before stopCondition runs. If the client still reports a
                    // connection, disconnectMango overwrites it with "disconnected".
                    updateMangoStatus("force_disconnect");

                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "망고트레이딩 웹소켓이 강제 종료되었습니다.");
                    CommonFunction.WriteMessage(messageTextBox, "인증키를 확인해 주세요.");

                    stopCondition();
                    return;
                }

                if ("NOT_VALID".Equals(wsData.type))
                {
                    updateMangoStatus("invalid");

                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "망고트레이딩 인증키가 유효하지 않습니다.");
                    CommonFunction.WriteMessage(messageTextBox, "인증키를 확인해 주세요.");
                    CommonFunction.WriteMessage(messageTextBox, "접속을 종료합니다.");

                    stopCondition();
                    return;
                }

                if ("CONNECT_SUCCESS".Equals(wsData.type))
                {
                    updateMangoStatus("connected");
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "망고트레이딩 서버와 정상적으로 웹소켓 연결 되었습니다.");
                    CommonFunction.WriteMessage(messageTextBox, "트레이딩뷰 웹훅 수신 대기중입니다.");
                    // A successful connection is the only point where the status becomes
                    // "connected"; no signal processing happens for this message.
                    return;
                }

                // Position and action are lowercased before logging and checking, so "LONG" and
                // "Open" are accepted as "long" and "open". A null value stays null and is
                // rejected below.
                wsData.position = wsData.position?.ToLower();
                wsData.action = wsData.action?.ToLower();

                // 수신 신호 그리드 최상단에 기록
                tradingViewGridView.Rows.Insert(0, new object[] { });
                tradingViewGridView["tradingview_exchange", 0].Value = wsData.exchange;
                tradingViewGridView["tradingview_ticker", 0].Value = wsData.ticker;
                tradingViewGridView["tradingview_price", 0].Value = wsData.price;
                tradingViewGridView["tradingview_position", 0].Value = wsData.position;
                tradingViewGridView["tradingview_action", 0].Value = wsData.action;
                tradingViewGridView["tradingview_timereceive", 0].Value = timeNow;
                tradingViewGridView["tradingview_message", 0].Value = requestMsg;

                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "[구분]트레이딩뷰 신호수신");
                CommonFunction.WriteMessage(messageTextBox, "[거래소]" + wsData.exchange);
                CommonFunction.WriteMessage(messageTextBox, "[종목코드]" + wsData.ticker);
                CommonFunction.WriteMessage(messageTextBox, "[주문가격]" + wsData.price);
                CommonFunction.WriteMessage(messageTextBox, "[포지션]" + wsData.position);
                CommonFunction.WriteMessage(messageTextBox, "[주문구분]" + wsData.action);
                CommonFunction.WriteMessage(messageTextBox, "[접수시간]" + timeNow);
                CommonFunction.WriteMessage(messageTextBox, "[메시지]" + requestMsg);

                // 텔레그램 알림
                string telegramMsg = "";
                telegramMsg += "[구분]트레이딩뷰 신호수신\n";
                telegramMsg += "[거래소]" + wsData.exchange + "\n";
                telegramMsg += "[종목코드]" + wsData.ticker + "\n";
                telegramMsg += "[주문가격]" + wsData.price + "\n";
                telegramMsg += "[포지션]" + wsData.position + "\n";
                telegramMsg += "[주문구분]" + wsData.action + "\n";
                telegramMsg += "[접수시간]" + timeNow + "\n";
                telegramMsg += "[메시지]" + requestMsg + "\n";
                sendTelegramMessage(telegramMsg);

                // Only signals whose exchange is exactly "OKX" proceed; the comparison is
                // case-sensitive.
                if (!wsData.exchange.Equals("OKX"))
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "[트레이딩뷰 주문] 지원하지 않는 거래소입니다: " + wsData.exchange);
                    return;
                }

                // Only perpetual chart tickers ending in ".P" are traded. This suffix is also what
                // the ".P" removal relies on when the instrument id is built.
                if (!wsData.ticker.EndsWith(".P"))
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "[트레이딩뷰 주문] 선물 차트(.P)가 아닙니다. 현물 신호는 무시됩니다: " + wsData.ticker);
                    return;
                }

                double parsedPrice;
                // The price only has to parse here; parsedPrice itself is not used afterwards, and
                // sellOrderTradingView parses the string again as a decimal.
                if (string.IsNullOrWhiteSpace(wsData.price) || !double.TryParse(wsData.price, out parsedPrice))
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, $"[트레이딩뷰 주문]신호가 수신되었느나 주문가격(price) 값이 정확하지 않습니다.\r\n[{wsData.price}]");
                    return;
                }

                if (string.IsNullOrWhiteSpace(wsData.position))
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, $"[트레이딩뷰 주문]신호가 수신되었느나 포지션(position) 값이 정확하지 않습니다.(long,short)\r\n[{wsData.position}]");
                    return;
                }

                if (wsData.position != "long" && wsData.position != "short")
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, $"[트레이딩뷰 주문]신호가 수신되었느나 포지션(position) 값이 정확하지 않습니다.(long,short)\r\n[{wsData.position}]");
                    return;
                }

                if (string.IsNullOrWhiteSpace(wsData.action))
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, $"[트레이딩뷰 주문]신호가 수신되었느나 주문구분(action) 값이 정확하지 않습니다.(buy,sell)\r\n[{wsData.action}]");
                    return;
                }

                // The action must be "open" or "close" after lowercasing, although the log text
                // mentions buy and sell.
                if (wsData.action != "open" && wsData.action != "close")
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, $"[트레이딩뷰 주문]신호가 수신되었느나 주문구분(action) 값이 정확하지 않습니다.(buy,sell)\r\n[{wsData.action}]");
                    return;
                }

                // 처리한 신호 기록, 이미 처리한 신호(timenow)는 건너뜀 (100건 초과 시 50건 정리, timenow 없는 신호는 기록하지 않음)
                if (!string.IsNullOrEmpty(wsData.timenow) && !processedSignalIds.Add(wsData.timenow))
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "[트레이딩뷰 주문] 이미 처리한 신호입니다. 무시됩니다: " + wsData.timenow);
                    return;
                }
                // The trim runs only after the count passes 100. For example, at 101 entries 50
                // are removed, leaving 51.
                if (processedSignalIds.Count > 100)
                {
                    foreach (string oldId in processedSignalIds.Take(50).ToList())
                    {
                        processedSignalIds.Remove(oldId);
                    }
                }

                // This uses the same ticker mapping as sellOrderTradingView, so both paths build
                // identical instrument ids.
                string instId = wsData.ticker.Replace(".P", "").Replace("USDT", "") + "-USDT-SWAP";

                if (wsData.action.Equals("open"))
                {
                    if (autoBuyCheckBox.Checked)
                    {
                        // 매수제외 종목 확인
                        if (exceptItemUseCheckBox.Checked)
                        {
                            for (int i = 0; i < exceptMarketDataGridView.RowCount; i++)
                            {
                                if (instId.Equals(exceptMarketDataGridView["제외_종목코드", i].Value.ToString()))
                                {
                                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                    CommonFunction.WriteMessage(messageTextBox, $"[트레이딩뷰 주문]매수제외 종목으로 매수하지 않습니다.\r\n[{instId}]");
                                    return;
                                }
                            }
                        }

                        // 매수대상 종목 확인
                        bool isBuyTarget = false;
                        // When the target list is switched off, every instrument passes; when it
                        // is on, only listed instruments pass.
                        if (buyItemUseCheckBox.Checked)
                        {
                            for (int i = 0; i < buyMarketDataGridView.RowCount; i++)
                            {
                                if (instId.Equals(buyMarketDataGridView["매수_종목코드", i].Value.ToString()))
                                {
                                    isBuyTarget = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            isBuyTarget = true;
                        }

                        if (!isBuyTarget)
                        {
                            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messageTextBox, $"[트레이딩뷰 주문]매수대상 종목이 아니어서 매수하지 않습니다.\r\n[{instId}]");
                            return;
                        }

                        // The buy path does not check isTrading here, while the sell path checks
                        // it inside sellOrderTradingView.
                        buyOrderTradingView(wsData);
                    }
                    else
                    {
                        CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messageTextBox, $"[트레이딩뷰 주문]매수 수신되었으나 자동매수 설정이 아닙니다.\r\n[{instId}]");
                        return;
                    }
                }
                else if (wsData.action.Equals("close"))
                {
                    if (autoSellCheckBox.Checked)
                    {
                        // The integer result of sellOrderTradingView is not used by this handler.
                        sellOrderTradingView(wsData);
                    }
                    else
                    {
                        CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messageTextBox, $"[트레이딩뷰 주문]매도 수신되었으나 자동매도 설정이 아닙니다.\r\n[{instId}]");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing, grid access or routing ends the message here and is
                // logged with its text, so the socket callback does not fail.
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, $"[트레이딩뷰 주문]오류가 발생하였습니다.\r\n[{ex.Message}]");
            }
        }

    }
}
