using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ZalsaDex
{
    partial class MainForm
    {
        // 설정 표 한 줄 높이
        private const int RowH = 26;

        /// <summary>
        /// 사용 중인 리소스를 정리합니다.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 화면 구성: 위 버튼줄, 왼쪽 설정 탭과 보유자산 탭, 오른쪽 계좌현황·종목목록·로그, 아래 상태줄
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTip1 = new ToolTip(components) { AutoPopDelay = 15000, InitialDelay = 400, ReshowDelay = 100 };
            clockTimer = new Timer(components) { Interval = 1000 };                 // 시계·당일청산 (1초)
            accountTimer = new Timer(components) { Interval = 300000 };             // 계좌조회 주기 (로그인 때 설정 분으로 바뀜)
            authTimer = new Timer(components) { Interval = 3600000 };               // 인증키 확인 (1시간)
            socketTimer = new Timer(components) { Interval = 25000 };               // 웹소켓 핑 (25초)
            blinkTimer = new Timer(components) { Interval = 500, Enabled = true };  // 상태등 깜빡임
            SuspendLayout();

            // ── 상태줄 ──
            statusStrip1 = new StatusStrip();
            nameLabel = new ToolStripStatusLabel("OKX 로그인 전") { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            connectionStatusLabel = new ToolStripStatusLabel("OKX 미연결");
            mangoStatusLabel = new ToolStripStatusLabel("망고 미연결");
            statusStrip1.Items.AddRange(new ToolStripItem[] { nameLabel, connectionStatusLabel, mangoStatusLabel });

            // ── 위 버튼줄 ──
            Tbl(tableLayoutPanel6 = new TableLayoutPanel(), 7, 6, 0.6f, 8, 8, 0.6f, 7, 8, 7, 0.6f, 5, 9, 7, 7, 5, 11);
            Row(tableLayoutPanel6,
                loginButton = B("OKX 로그인", "저장된 API 키로 OKX에 로그인합니다."),
                requestButton = B("잔고조회", "잔고와 미체결 주문을 다시 조회합니다."),
                sep1Panel = Sep(),
                startButton = B("자동매매 시작", "설정대로 자동매매를 시작하고 망고 서버에 연결합니다."),
                stopButton = B("자동매매 중지", "자동매매를 멈추고 망고 서버 연결을 끊습니다."),
                sep2Panel = Sep(),
                saveButton = B("설정저장", "현재 설정을 저장합니다."),
                loadButton = B("설정불러오기", "저장된 설정을 다시 불러옵니다."),
                buyResetButton = B("내역 리셋", "자동매매 내역, 로그, 트레이딩뷰 내역을 비웁니다."),
                sep3Panel = Sep(),
                allSellNumericUpDown = N(1, 100, 100, 0, "전체종목매도 때 보유수량의 몇 %를 팔지 정합니다."),
                allSellStockButton = B("% 전체종목매도", "매도제외가 아닌 보유종목을 왼쪽 비율만큼 매도합니다."),
                toolTipShowButton = B("도움말 ON", "도움말 풍선을 켜고 끕니다."),
                updateButton = B("업데이트", "버전 정보를 봅니다."),
                exitButton = B("종료", "프로그램을 종료합니다."),
                timerLabel = B("", "현재 시각"));
            tableLayoutPanel6.RowStyles[0].Height = 36;
            foreach (Control c in tableLayoutPanel6.Controls)
            {
                if (!(c is NumericUpDown)) c.Dock = DockStyle.Fill;
            }
            toolTipShowButton.FlatStyle = FlatStyle.Flat;
            toolTipShowButton.FlatAppearance.BorderColor = Color.FromArgb(80, 130, 190);
            toolTipShowButton.FlatAppearance.BorderSize = 2;
            timerLabel.FlatStyle = FlatStyle.Flat;
            timerLabel.BackColor = Color.Black;
            timerLabel.ForeColor = Color.White;
            groupBox5 = new GroupBox { Text = "매매", Dock = DockStyle.Top, Height = 60 };
            groupBox5.Controls.Add(tableLayoutPanel6);

            // ── 계좌 현황 ──
            Tbl(tableLayoutPanel3 = new TableLayoutPanel(), 17, 16, 17, 17, 16, 17);
            Row(tableLayoutPanel3, label3 = L("USDT 잔고"), label4 = L("매입금액"), label37 = L("평가손익"),
                label15 = L("평가금액"), lable21 = L("수익률(%)"), label6 = L("BTC 24h(%)"));
            Row(tableLayoutPanel3, amountLabel1 = L("0"), amountLabel3 = L("0"), amountLabel4 = L("0"),
                amountLabel5 = L("0"), amountLabel6 = L("0.00"), btcRateLabel = L("0.00"));
            foreach (Label l in new[] { amountLabel1, amountLabel3, amountLabel4, amountLabel5, amountLabel6, btcRateLabel })
            {
                l.Font = new Font(l.Font, FontStyle.Bold);
            }
            toolTip1.SetToolTip(btcRateLabel, "비트코인 24시간 등락률(%)");
            groupBox4 = new GroupBox { Text = "계좌 현황", Dock = DockStyle.Fill };
            groupBox4.Controls.Add(tableLayoutPanel3);

            // ── 로그 ──
            messageTextBox = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BackColor = SystemColors.Window };
            groupBox6 = new GroupBox { Text = "메시지 로그", Dock = DockStyle.Fill };
            groupBox6.Controls.Add(messageTextBox);

            // ── 설정 탭 ──
            tabControl3 = Tabs(일반설정 = new TabPage(), 매수매도조건설정 = new TabPage(), 분할매수분할매도설정 = new TabPage(),
                매수대상설정 = new TabPage(), 인증키등록 = new TabPage());

            // 일반설정: API 키·텔레그램
            Tbl(tableLayoutPanel4 = new TableLayoutPanel(), 24, 60, 16);
            Row(tableLayoutPanel4, label2 = L("API Key"), accessKeyTextBox = TB("OKX API Key (Access Key)"),
                btnViewAccessKey = B("보기", "키를 보이거나 가립니다."));
            Row(tableLayoutPanel4, label38 = L("Secret Key"), secretKeyTextBox = TB("OKX Secret Key"),
                btnViewSecretKey = B("보기", "키를 보이거나 가립니다."));
            Row(tableLayoutPanel4, label7 = L("Passphrase"), passPhraseTextBox = TB("API 키를 만들 때 정한 Passphrase"),
                btnViewPassPhrase = B("보기", "Passphrase를 보이거나 가립니다."));
            Row(tableLayoutPanel4, telegramCheckBox = C("텔레그램 알림", "주문·체결·오류를 텔레그램으로 알립니다."),
                label13 = L("키는 암호화해 저장됩니다."), null);
            Row(tableLayoutPanel4, label17 = L("봇 토큰"), telegramTokenTextBox = TB("텔레그램 봇 토큰"),
                btnViewToken = B("보기", "토큰을 보이거나 가립니다."));
            Row(tableLayoutPanel4, label16 = L("Chat ID"), telegramChatIdTextBox = TB("알림을 받을 텔레그램 Chat ID"),
                btnViewChatId = B("보기", "Chat ID를 보이거나 가립니다."));
            int y = Grp(groupBox2 = new GroupBox(), "OKX API 키 · 텔레그램", 일반설정, 4, 4, 462, tableLayoutPanel4);

            // 일반설정: 시간
            Tbl(tableLayoutPanel13 = new TableLayoutPanel(), 46, 23, 8, 23);
            Row(tableLayoutPanel13, buyTime2CheckBox = C("매수시간 제한 없음", "체크하면 하루 종일 매수, 풀면 오른쪽 시간대에만 트레이딩뷰 매수"),
                buyTime2Picker1 = DT("트레이딩뷰 매수 시작 시각"), label18 = L("~"), buyTime2Picker2 = DT("트레이딩뷰 매수 종료 시각"));
            Row(tableLayoutPanel13, buyTimeCheckBox = C("매일 내역 리셋 시각", "정한 시각에 자동매매 내역과 로그를 비웁니다."),
                buyTimePicker1 = DT("내역 리셋 시각"));
            Row(tableLayoutPanel13, allSellCheckBox = C("당일청산 시각", "정한 시각에 매도제외를 뺀 전 종목을 청산합니다."),
                allSellDateTimePicker = DT("당일청산 시각"));
            Row(tableLayoutPanel13, timeSellCheckBox = C("시간청산(분)", "보유 시간이 지나면 강제청산합니다."),
                timeSellNumericUpDown = N(0, 100000, 60, 0, "진입 뒤 청산까지의 시간(분)"));
            Row(tableLayoutPanel13, searchAccountTermCheckBox = C("계좌조회 주기(분)", "자동매매 중 계좌를 주기적으로 다시 조회합니다."),
                searchAccountTermNumericUpDown = N(1, 1440, 5, 0, "계좌조회 주기(분)"));
            Grp(groupBox3 = new GroupBox(), "시간 설정", 일반설정, 4, y, 462, tableLayoutPanel13);

            // 일반설정: 주문
            Tbl(tableLayoutPanel21 = new TableLayoutPanel(), 30, 20, 30, 20);
            Row(tableLayoutPanel21, autoStartCheckBox = C("시작할 때 자동매매", "프로그램 시작 때 로그인 후 자동매매를 시작합니다."), null,
                label30 = L("마진모드"), marginModeComboBox = CB("isolated: 격리, cross: 교차", "isolated", "cross"));
            Row(tableLayoutPanel21, label5 = L("1회 매수금액(USDT)"), onceAmountNumericUpDown = N(10, 10000000, 10, 0, "신규·수동 매수 1회 금액(USDT, 최소 10)"),
                totalStockCountLabel = L("최대 보유종목수"), totalCountNumericUpDown = N(0, 1000, 10, 0, "보유 종목이 이 수에 이르면 신규 매수를 멈춥니다."));
            Row(tableLayoutPanel21, label1 = L("매수 레버리지(배)"), stockLeverageNumericUpDown = N(1, 125, 1, 0, "트레이딩뷰 매수와 매수대상 추가에 쓰는 레버리지"),
                label8 = L("매수 포지션"), buyPositionComboBox = CB("매수대상 목록에서 수동매수(Open)할 포지션", "long", "short"));
            Row(tableLayoutPanel21, label28 = L("매수 주문유형"), optionBuyComboBox = CB("매수 주문 방식 (지정가/시장가)", "limit:지정가", "market:시장가"),
                label29 = L("매도 주문유형"), optionSellComboBox = CB("매도 주문 방식 (지정가/시장가)", "limit:지정가", "market:시장가"));
            Row(tableLayoutPanel21, buyCancelCheckBox = C("미체결 매수취소(초)", "매수 주문이 이 시간 넘게 미체결이면 취소합니다."),
                buyWaitSecondNumericUpDown = N(0, 86400, 30, 0, "매수 미체결 대기시간(초)"),
                buyCancelDirectCheckBox = C("취소 후 시장가 매수", "취소한 수량을 시장가로 다시 매수합니다."), null);
            Row(tableLayoutPanel21, sellCancelCheckBox = C("미체결 매도취소(초)", "매도 주문이 이 시간 넘게 미체결이면 취소합니다."),
                sellWaitSecondNumericUpDown = N(0, 86400, 30, 0, "매도 미체결 대기시간(초)"),
                sellCancelDirectCheckBox = C("취소 후 시장가 매도", "취소한 수량을 시장가로 다시 매도합니다."), null);
            Row(tableLayoutPanel21, label14 = L("기본 레버리지(배)"), leverageNumericUpDown = N(1, 125, 1, 0, "기본 레버리지(배)"),
                leverageSetButton = B("레버리지 적용", "기본 레버리지를 적용합니다."));
            Row(tableLayoutPanel21, label22 = L("※ 보유종목수는 잔고 행(롱·숏 각각)으로 셉니다."), null, null, null);
            Grp(groupBox18 = new GroupBox(), "주문 설정", 일반설정, 472, 4, 462, tableLayoutPanel21);

            // 매수매도조건설정: 트레이딩뷰 신호
            Tbl(tableLayoutPanel11 = new TableLayoutPanel(), 50, 50);
            Row(tableLayoutPanel11, autoBuyCheckBox = C("자동매수 (open 신호)", "트레이딩뷰 open 신호에 매수합니다."),
                autoSellCheckBox = C("자동매도 (close 신호)", "트레이딩뷰 close 신호에 청산합니다."));
            y = Grp(groupBox11 = new GroupBox(), "트레이딩뷰 신호 매매", 매수매도조건설정, 4, 4, 462, tableLayoutPanel11);

            // 매수매도조건설정: 보유종목
            Tbl(tableLayoutPanel8 = new TableLayoutPanel(), 50, 50);
            Row(tableLayoutPanel8, autoBuyAllCheckBox = C("자동 추가매수 (물타기·불타기)", "보유종목에 물타기·불타기 규칙을 씁니다."),
                autoSellAllCheckBox = C("자동매도 (익절·손절·분할)", "보유종목에 매도 규칙을 씁니다."));
            y = Grp(groupBox10 = new GroupBox(), "보유종목 자동매매", 매수매도조건설정, 4, y, 462, tableLayoutPanel8);

            // 매수매도조건설정: 트레이딩뷰 분할매수
            Tbl(tableLayoutPanel5 = new TableLayoutPanel(), 30, 20, 30, 20);
            Row(tableLayoutPanel5, tradingviewCheckBox = C("보유 중 신호에 분할매수", "같은 종목·포지션 신호가 또 오면 추가 매수합니다."), null,
                tradingviewReverseCheckBox = C("반대포지션 매수", "물타기의 반대포지션 설정(차수·금액)으로 반대 포지션도 매수합니다."), null);
            Row(tableLayoutPanel5, tradingviewRadioButton1 = R("매입금액 비율(%)", "추가 매수 금액을 매입금액의 비율로 정합니다."),
                tradingviewPercentNumericUpDown = Pct(100, 1000, "매입금액 대비 추가 매수 비율(%)"),
                tradingviewRadioButton2 = R("고정금액(USDT)", "추가 매수 금액을 고정 금액으로 정합니다.", true),
                tradingviewCountNumericUpDown = Amt(10, "추가 매수 금액(USDT)"));
            Row(tableLayoutPanel5, tradingviewMaxCheckBox = C("최대 매입금액(USDT)", "매입금액이 이 값을 넘으면 추가 매수하지 않습니다."),
                tradingviewMaxNumericUpDown = Amt(1000, "최대 매입금액(USDT)"),
                tradingviewMaxCountCheckBox = C("최대 추가횟수", "추가 매수 횟수를 제한합니다."),
                tradingviewMaxCountNumericUpDown = N(0, 1000, 5, 0, "최대 추가 매수 횟수"));
            Grp(groupBox9 = new GroupBox(), "트레이딩뷰 분할매수", 매수매도조건설정, 4, y, 462, tableLayoutPanel5);

            // 매수매도조건설정: 매도 (수익률은 레버리지를 곱한 %)
            Tbl(tableLayoutPanel10 = new TableLayoutPanel(), 30, 20, 30, 20);
            Row(tableLayoutPanel10, takeProfitCheckBox = C("익절(%)", "수익률이 이 값 이상이면 전량 청산합니다."),
                takeProfitNumericUpDown = Rate(10, "익절 수익률(%)"),
                stopLossCheckBox = C("손절(%)", "수익률이 이 값 이하이면 전량 청산합니다. (예: -30)"),
                stopLossNumericUpDown = Rate(-30, "손절 수익률(%, 음수)"));
            Tbl(tableLayoutPanel2 = new TableLayoutPanel(), 30, 20, 30, 20);
            Row(tableLayoutPanel2, sellTypeCheckBox2 = C("트레일링스탑 (이익)", "수익 구간에서 고점을 따라가다 되밀리면 청산합니다."), null,
                label12 = L("수익률 = 레버리지 반영 %"), null);
            Row(tableLayoutPanel2, tralLabel1 = L("시작 수익률(%)"), startProfitNumericUpDown = Rate(5, "이 수익률에 이르면 트레일링을 시작합니다."),
                tralLabel2 = L("스탑 간격(%)"), stopProfitNumericUpDown = Rate(-2, "고점 수익률 + 이 값(음수) 아래로 내려가면 청산 (예: -2)"));
            Row(tableLayoutPanel2, sellTypeCheckBox3 = C("트레일링스탑 (손실)", "손실 구간에서 저점을 따라가다 반등하면 청산합니다."), null, null, null);
            Row(tableLayoutPanel2, label32 = L("시작 손실률(%)"), startProfitNumericUpDown3 = Rate(-10, "이 손실률 이하가 되면 트레일링을 시작합니다. (음수)"),
                label33 = L("스탑 간격(%)"), stopProfitNumericUpDown3 = Rate(3, "저점 수익률 + 이 값 위로 반등하면 청산 (예: 3)"));
            Grp(groupBox7 = new GroupBox(), "매도 조건 (익절 · 손절 · 트레일링)", 매수매도조건설정, 472, 4, 462, tableLayoutPanel10, tableLayoutPanel2);

            // 분할매수분할매도설정: 물타기 (손실 구간 추가매수)
            string[] buyTips = { "매입금액 대비 추가 매수 비율(%)", "추가 매수 금액(USDT)" };
            Tbl(tableLayoutPanel7 = new TableLayoutPanel(), 25, 25, 25, 25);
            Row(tableLayoutPanel7, waterCheckBox = C("물타기 사용", "손실률에 이르면 단계별로 추가 매수합니다."), waterLabel1 = L("손실률(%)"),
                waterRadioButton1 = R("비율(%)", "매입금액 대비 비율로 매수합니다."), waterRadioButton2 = R("금액(USDT)", "고정 금액으로 매수합니다.", true));
            Stage(tableLayoutPanel7, 1, "손실률(%) 이하면 매수", buyTips, waterCheckBox1 = new CheckBox(), waterRateNumericUpDown1 = Rate(-10), waterPercentNumericUpDown1 = Pct(100, 1000), waterCountNumericUpDown1 = Amt(10));
            Stage(tableLayoutPanel7, 2, "손실률(%) 이하면 매수", buyTips, waterCheckBox2 = new CheckBox(), waterRateNumericUpDown2 = Rate(-20), waterPercentNumericUpDown2 = Pct(100, 1000), waterCountNumericUpDown2 = Amt(10));
            Stage(tableLayoutPanel7, 3, "손실률(%) 이하면 매수", buyTips, waterCheckBox3 = new CheckBox(), waterRateNumericUpDown3 = Rate(-30), waterPercentNumericUpDown3 = Pct(100, 1000), waterCountNumericUpDown3 = Amt(10));
            Stage(tableLayoutPanel7, 4, "손실률(%) 이하면 매수", buyTips, waterCheckBox4 = new CheckBox(), waterRateNumericUpDown4 = Rate(-40), waterPercentNumericUpDown4 = Pct(100, 1000), waterCountNumericUpDown4 = Amt(10));
            Stage(tableLayoutPanel7, 5, "손실률(%) 이하면 매수", buyTips, waterCheckBox5 = new CheckBox(), waterRateNumericUpDown5 = Rate(-50), waterPercentNumericUpDown5 = Pct(100, 1000), waterCountNumericUpDown5 = Amt(10));
            Row(tableLayoutPanel7, waterResetBuyCheckBox = C("물타기 후 익절(%)", "물타기한 종목은 이 수익률에 이르면 전량 청산합니다."), null,
                waterProfitNumericUpDown = Rate(3, "물타기 후 익절 수익률(%)"));
            Tbl(tableLayoutPanel19 = new TableLayoutPanel(), 25, 25, 25, 25);
            Row(tableLayoutPanel19, waterReverseCheckBox = C("반대포지션 매수", "정한 차수의 물타기 때 반대 포지션도 매수합니다."),
                label26 = L("실행 차수"), waterReverseComboBox = CB("반대포지션 매수를 할 물타기 차수", "1차", "2차", "3차", "4차", "5차"));
            Row(tableLayoutPanel19, waterReverseRadioButton1 = R("비율(%)", "반대포지션 금액을 매입금액의 비율로 정합니다."),
                waterReversePercentNumericUpDown = Pct(100, 1000, "매입금액 대비 반대포지션 비율(%)"),
                waterReverseRadioButton2 = R("금액(USDT)", "반대포지션 금액을 고정 금액으로 정합니다.", true),
                waterReverseCountNumericUpDown = Amt(10, "반대포지션 금액(USDT)"));
            y = Grp(groupBox8 = new GroupBox(), "물타기 (손실 구간 추가매수)", 분할매수분할매도설정, 4, 4, 462, tableLayoutPanel7, tableLayoutPanel19);

            // 분할매수분할매도설정: 불타기 (수익 구간 추가매수)
            Tbl(tableLayoutPanelWaterUp = new TableLayoutPanel(), 25, 25, 25, 25);
            Row(tableLayoutPanelWaterUp, waterUpCheckBox = C("불타기 사용", "수익률에 이르면 단계별로 추가 매수합니다."), waterUpLabel1 = L("수익률(%)"),
                waterUpRadioButton1 = R("비율(%)", "매입금액 대비 비율로 매수합니다."), waterUpRadioButton2 = R("금액(USDT)", "고정 금액으로 매수합니다.", true));
            Stage(tableLayoutPanelWaterUp, 1, "수익률(%) 이상이면 매수", buyTips, waterUpCheckBox1 = new CheckBox(), waterUpRateNumericUpDown1 = Rate(5), waterUpPercentNumericUpDown1 = Pct(50, 1000), waterUpCountNumericUpDown1 = Amt(10));
            Stage(tableLayoutPanelWaterUp, 2, "수익률(%) 이상이면 매수", buyTips, waterUpCheckBox2 = new CheckBox(), waterUpRateNumericUpDown2 = Rate(10), waterUpPercentNumericUpDown2 = Pct(50, 1000), waterUpCountNumericUpDown2 = Amt(10));
            Stage(tableLayoutPanelWaterUp, 3, "수익률(%) 이상이면 매수", buyTips, waterUpCheckBox3 = new CheckBox(), waterUpRateNumericUpDown3 = Rate(15), waterUpPercentNumericUpDown3 = Pct(50, 1000), waterUpCountNumericUpDown3 = Amt(10));
            Stage(tableLayoutPanelWaterUp, 4, "수익률(%) 이상이면 매수", buyTips, waterUpCheckBox4 = new CheckBox(), waterUpRateNumericUpDown4 = Rate(20), waterUpPercentNumericUpDown4 = Pct(50, 1000), waterUpCountNumericUpDown4 = Amt(10));
            Stage(tableLayoutPanelWaterUp, 5, "수익률(%) 이상이면 매수", buyTips, waterUpCheckBox5 = new CheckBox(), waterUpRateNumericUpDown5 = Rate(25), waterUpPercentNumericUpDown5 = Pct(50, 1000), waterUpCountNumericUpDown5 = Amt(10));
            Grp(groupBoxWaterUp = new GroupBox(), "불타기 (수익 구간 추가매수)", 분할매수분할매도설정, 4, y, 462, tableLayoutPanelWaterUp);

            // 분할매수분할매도설정: 분할매도 (수익 구간)
            string[] sellTips = { "보유수량 대비 매도 비율(%)", "매도 금액(USDT)" };
            Tbl(tableLayoutPanel12 = new TableLayoutPanel(), 25, 25, 25, 25);
            Row(tableLayoutPanel12, divideCheckBox = C("분할매도 사용", "수익률에 이르면 단계별로 일부 매도합니다."), divideLabel1 = L("수익률(%)"),
                divideRadioButton1 = R("비율(%)", "보유수량 대비 비율로 매도합니다.", true), divideRadioButton2 = R("금액(USDT)", "고정 금액만큼 매도합니다."));
            Stage(tableLayoutPanel12, 1, "수익률(%) 이상이면 매도", sellTips, divideCheckBox1 = new CheckBox(), divideRateNumericUpDown1 = Rate(5), divideCountNumericUpDown1 = Pct(20, 100), divideAmountNumericUpDown1 = Amt(10));
            Stage(tableLayoutPanel12, 2, "수익률(%) 이상이면 매도", sellTips, divideCheckBox2 = new CheckBox(), divideRateNumericUpDown2 = Rate(10), divideCountNumericUpDown2 = Pct(20, 100), divideAmountNumericUpDown2 = Amt(10));
            Stage(tableLayoutPanel12, 3, "수익률(%) 이상이면 매도", sellTips, divideCheckBox3 = new CheckBox(), divideRateNumericUpDown3 = Rate(15), divideCountNumericUpDown3 = Pct(20, 100), divideAmountNumericUpDown3 = Amt(10));
            Stage(tableLayoutPanel12, 4, "수익률(%) 이상이면 매도", sellTips, divideCheckBox4 = new CheckBox(), divideRateNumericUpDown4 = Rate(20), divideCountNumericUpDown4 = Pct(20, 100), divideAmountNumericUpDown4 = Amt(10));
            Stage(tableLayoutPanel12, 5, "수익률(%) 이상이면 매도", sellTips, divideCheckBox5 = new CheckBox(), divideRateNumericUpDown5 = Rate(25), divideCountNumericUpDown5 = Pct(20, 100), divideAmountNumericUpDown5 = Amt(10));
            Row(tableLayoutPanel12, divideResetSellCheckBox = C("이익보전 청산(%)", "분할매도 뒤 수익률이 이 값 아래로 내려가면 남은 수량을 청산합니다."), null,
                divideResetSellNumericUpDown = Rate(0, "이익보전 수익률(%)"));
            y = Grp(groupBox12 = new GroupBox(), "분할매도 (수익 구간)", 분할매수분할매도설정, 472, 4, 462, tableLayoutPanel12);

            // 분할매수분할매도설정: 분할손절 (손실 구간)
            Tbl(tableLayoutPanelDivideLoss = new TableLayoutPanel(), 25, 25, 25, 25);
            Row(tableLayoutPanelDivideLoss, divideLossCheckBox = C("분할손절 사용", "손실률에 이르면 단계별로 일부 청산합니다."), divideLossLabel1 = L("손실률(%)"),
                divideLossRadioButton1 = R("비율(%)", "보유수량 대비 비율로 매도합니다.", true), divideLossRadioButton2 = R("금액(USDT)", "고정 금액만큼 매도합니다."));
            Stage(tableLayoutPanelDivideLoss, 1, "손실률(%) 이하면 매도", sellTips, divideLossCheckBox1 = new CheckBox(), divideLossRateNumericUpDown1 = Rate(-10), divideLossCountNumericUpDown1 = Pct(20, 100), divideLossAmountNumericUpDown1 = Amt(10));
            Stage(tableLayoutPanelDivideLoss, 2, "손실률(%) 이하면 매도", sellTips, divideLossCheckBox2 = new CheckBox(), divideLossRateNumericUpDown2 = Rate(-20), divideLossCountNumericUpDown2 = Pct(20, 100), divideLossAmountNumericUpDown2 = Amt(10));
            Stage(tableLayoutPanelDivideLoss, 3, "손실률(%) 이하면 매도", sellTips, divideLossCheckBox3 = new CheckBox(), divideLossRateNumericUpDown3 = Rate(-30), divideLossCountNumericUpDown3 = Pct(20, 100), divideLossAmountNumericUpDown3 = Amt(10));
            Stage(tableLayoutPanelDivideLoss, 4, "손실률(%) 이하면 매도", sellTips, divideLossCheckBox4 = new CheckBox(), divideLossRateNumericUpDown4 = Rate(-40), divideLossCountNumericUpDown4 = Pct(20, 100), divideLossAmountNumericUpDown4 = Amt(10));
            Stage(tableLayoutPanelDivideLoss, 5, "손실률(%) 이하면 매도", sellTips, divideLossCheckBox5 = new CheckBox(), divideLossRateNumericUpDown5 = Rate(-50), divideLossCountNumericUpDown5 = Pct(20, 100), divideLossAmountNumericUpDown5 = Amt(10));
            Grp(groupBoxDivideLoss = new GroupBox(), "분할손절 (손실 구간)", 분할매수분할매도설정, 472, y, 462, tableLayoutPanelDivideLoss);

            // 매수대상설정: 사용 여부, 종목 등록, 목록
            Tbl(tableLayoutPanel14 = new TableLayoutPanel(), 27, 27, 27, 19);
            Row(tableLayoutPanel14, buyItemUseCheckBox = C("매수대상종목만 매수", "아래 매수대상 목록의 종목만 매수합니다."),
                buyItemLeverageUseCheckBox = C("종목별 레버리지 사용", "매수대상 목록에 적은 레버리지로 매수합니다."),
                exceptItemUseCheckBox = C("매수제외종목 사용", "매수제외 목록의 종목은 매수하지 않습니다."),
                highSearchButton = B("종목조회", "전체 종목 시세와 매수대상을 조회합니다."));
            y = Grp(groupBox16 = new GroupBox(), "매수대상 설정", 매수대상설정, 4, 4, 930, tableLayoutPanel14);
            Tbl(tableLayoutPanel16 = new TableLayoutPanel(), 30, 70);
            Row(tableLayoutPanel16, label31 = L("매수대상 검색"), searchTextBox = TB("종목코드를 정확히 입력 (예: BTC-USDT-SWAP)"));
            Row(tableLayoutPanel16, label35 = L("종목코드"), stockCodeTextBox = TB("추가할 종목코드"));
            Row(tableLayoutPanel16, label34 = L("종목명"), stockNamelabel = L(""));
            Row(tableLayoutPanel16, null, addBuyButton = B("매수대상 추가", "종목을 매수레버리지와 함께 매수대상에 추가합니다."));
            Put(tableLayoutPanel16, 매수대상설정, 4, y, 462, 4 * RowH + 2);
            Tbl(tableLayoutPanel9 = new TableLayoutPanel(), 30, 70);
            Row(tableLayoutPanel9, label11 = L("매수제외 검색"), searchTextBox2 = TB("종목코드를 정확히 입력 (예: BTC-USDT-SWAP)"));
            Row(tableLayoutPanel9, label21 = L("종목코드"), stockCodeTextBox2 = TB("제외할 종목코드"));
            Row(tableLayoutPanel9, label23 = L("종목명"), stockNamelabel2 = L(""));
            Row(tableLayoutPanel9, null, exceptButton = B("매수제외 추가", "종목을 매수제외 목록에 추가합니다."));
            Put(tableLayoutPanel9, 매수대상설정, 472, y, 462, 4 * RowH + 2);
            tabControl4 = Tabs(매수대상종목 = new TabPage(), 매수제외종목 = new TabPage());
            Put(tabControl4, 매수대상설정, 4, y + 4 * RowH + 8, 930, 230);
            tabControl4.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Grid(buyMarketDataGridView = new DataGridView(), 매수대상종목,
                매수_구분 = TC(80), 매수_수정 = BC("수정"), 매수_삭제 = BC("삭제"), 매수_종목명 = TC(150), 매수_종목코드 = TC(150), 매수_레버리지 = TC(70));
            Grid(exceptMarketDataGridView = new DataGridView(), 매수제외종목,
                제외_구분 = TC(80), 제외_삭제 = BC("삭제"), 제외_종목명 = TC(150), 제외_종목코드 = TC(150));

            // 인증키등록
            Tbl(tableLayoutPanel1 = new TableLayoutPanel(), 16, 44, 16, 24);
            Row(tableLayoutPanel1, label9 = L("인증키"), approveKeyTextBox = TB("망고트레이딩 인증키"),
                btnViewApproveKey = B("보기", "인증키를 보이거나 가립니다."), approveButton = B("인증키 등록", "입력한 인증키를 등록합니다."));
            Row(tableLayoutPanel1, label19 = L("이용 시작일"), periodStartLabel = L("-"), label20 = L("이용 종료일"), periodEndLabel = L("-"));
            Row(tableLayoutPanel1, label10 = L("남은 기간(일)"), periodTermLabel = L("-"), label25 = L("승인 상태"), periodApproveLabel = L("-"));
            Row(tableLayoutPanel1, label27 = L("안내"), approveDescLabel = L(""), null, null);
            Row(tableLayoutPanel1, null, approveCheckButton = B("인증 확인", "인증키와 이용기간을 다시 확인합니다."), null,
                manualButton = B("사용설명서", "사용설명서"));
            Grp(groupBox1 = new GroupBox(), "인증키 · 이용기간", 인증키등록, 4, 4, 930, tableLayoutPanel1);

            // ── 보유자산 탭 ──
            positionTabControl = Tabs(보유자산 = new TabPage(), 미체결 = new TabPage(), 전체자산 = new TabPage(),
                마감내역 = new TabPage(), 마감통계 = new TabPage());
            // 6번째 열부터 숫자 정렬 (stockDataGridView_SortCompare)
            Grid(stockDataGridView = new DataGridView(), 보유자산,
                잔고_구분 = TC(90), 잔고_매수 = BC("Open", 50), 잔고_매도 = BC("Close", 50),
                잔고_매도제외 = new DataGridViewCheckBoxColumn { Width = 60 }, 잔고_종목명 = TC(140), 잔고_포지션 = TC(50),
                잔고_마진모드 = TC(65, false), 잔고_레버리지 = TC(60), 잔고_전일대비 = TC(65), 잔고_평가손익 = TC(80),
                잔고_수익률 = TC(65), 잔고_매입가 = TC(80), 잔고_현재가 = TC(80), 잔고_매입금액 = TC(80), 잔고_평가금액 = TC(80),
                잔고_보유수량 = TC(70), 잔고_미체결 = TC(60), 잔고_가능수량 = TC(70), 잔고_트레이딩뷰매수횟수 = TC(70),
                잔고_분할매수횟수 = TC(70), 잔고_분할매수횟수이익 = TC(70), 잔고_분할매도횟수손실 = TC(70), 잔고_분할매도횟수 = TC(70),
                잔고_목표수익율 = TC(70), 잔고_스탑기준율 = TC(70), 잔고_목표수익율손실 = TC(70), 잔고_스탑기준율손실 = TC(70),
                잔고_강제청산 = TC(130), 잔고_종목코드 = TC(140, false));
            stockDataGridView.ReadOnly = false;
            foreach (DataGridViewColumn c in stockDataGridView.Columns)
            {
                c.ReadOnly = c != 잔고_매도제외;
            }
            Grid(outstandingDataGridView = new DataGridView(), 미체결,
                미체결_주문취소 = BC("주문취소", 70), 미체결_종목명 = TC(140), 미체결_포지션 = TC(50), 미체결_레버리지 = TC(60),
                미체결_주문수량 = TC(70), 미체결_주문가격 = TC(80), 미체결_미체결수량 = TC(70), 미체결_주문구분 = TC(90),
                미체결_매수매도 = TC(60), 미체결_시간 = TC(130), 미체결_주문번호 = TC(150), 미체결_종목코드 = TC(140));
            Grid(assetDataGridView = new DataGridView(), 전체자산, 자산_타입 = TC(90), 자산_잔액 = TC(160));
            Grid(closeListDataGridView = new DataGridView(), 마감내역,
                cTime = TC(130, true, "진입시간"), uTime = TC(130, true, "마감시간"), symbol = TC(140, true, "종목"),
                holdSide = TC(50, true, "포지션"), pnl = TC(70, true, "손익"), positionId = TC(130, true, "포지션ID"),
                openAvgPrice = TC(80, true, "진입평균가"), closeAvgPrice = TC(80, true, "청산평균가"), marginMode = TC(65, true, "마진모드"),
                openFee = TC(70, true, "진입수수료"), closeFee = TC(70, true, "청산수수료"), netProfit = TC(70, true, "순손익"),
                totalFunding = TC(70, true, "펀딩비"), closeTotalPos = TC(70, true, "청산수량"), openTotalPos = TC(70, true, "진입수량"),
                marginCoin = TC(60, true, "증거금코인"));
            Grid(closeStatDataGridView = new DataGridView(), 마감통계,
                통계_종목코드 = TC(150), 통계_손익금 = TC(90), 통계_횟수 = TC(60), 통계_성공 = TC(60), 통계_실패 = TC(60), 통계_성공률 = TC(70));
            var statPanel = new TableLayoutPanel { Name = "statPanel" };
            Tbl(statPanel, 16, 17, 16, 17, 16, 18);
            Row(statPanel, label24 = L("총 손익금(USDT)"), totalPnlLabel = L("0"), label39 = L("총 손익률(%)"), totalPnlRateLabel = L("0.00"),
                label41 = L("승률(%)"), totalProfitRateLabel = L("0.00"));
            statPanel.Dock = DockStyle.Top;
            statPanel.Height = RowH + 4;
            마감통계.Controls.Add(statPanel);

            // ── 종목 목록 탭 ──
            tabControl2 = Tabs(매수대상 = new TabPage(), 전체종목 = new TabPage(), 트레이딩뷰 = new TabPage(), 자동매매내역 = new TabPage());
            // 5번째 열부터 숫자 정렬 (highMarketDataGridView_SortCompare)
            Grid(highMarketDataGridView = new DataGridView(), 매수대상,
                거래대금_구분 = TC(80), 거래대금_매수 = BC("Open", 50), 거래대금_종목명 = TC(140), 거래대금_레버리지 = TC(60),
                거래대금_현재가 = TC(80), 거래대금_전일대비 = TC(65), 거래대금_종목코드 = TC(140, false), 거래대금_시간 = TC(70, false),
                거래대금_거래대금 = TC(110));
            Grid(tickerDataGridView = new DataGridView(), 전체종목,
                종목_구분 = TC(50), 종목_종목추가 = BC("종목추가"), 종목_조회시간 = TC(70), 종목_종목명 = TC(140),
                종목_현재가 = TC(80), 종목_전일대비 = TC(65), 종목_거래대금 = TC(110), 종목_종목코드 = TC(140));
            Grid(tradingViewGridView = new DataGridView(), 트레이딩뷰,
                tradingview_exchange = TC(110, true, "거래소(exchange)"), tradingview_ticker = TC(110, true, "티커(ticker)"),
                tradingview_price = TC(90, true, "가격(price)"), tradingview_position = TC(110, true, "포지션(position)"),
                tradingview_action = TC(100, true, "구분(action)"), tradingview_timereceive = TC(130, true, "수신시간"),
                tradingview_message = TC(300, true, "메시지"), tradingview_timenow = TC(140, true, "신호시간(timenow)"));
            // 4번째 열부터 숫자 정렬 (autoDataGridView_SortCompare)
            Grid(autoDataGridView = new DataGridView(), 자동매매내역,
                자동_구분 = TC(150), 자동_시간 = TC(70), 자동_종목명 = TC(140), 자동_종목코드 = TC(140), 자동_포지션 = TC(50, false),
                자동_레버리지 = TC(60, false), 자동_수량 = TC(70), 자동_단가 = TC(80), 자동_금액 = TC(80), 자동_수익률 = TC(65), 자동_손익금 = TC(80));

            // ── 본문: 왼쪽 설정·보유자산, 오른쪽 계좌현황·종목목록·로그 ──
            var body = new TableLayoutPanel { Name = "bodyPanel", Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
            body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));
            body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            body.RowStyles.Add(new RowStyle(SizeType.Absolute, 84));
            body.RowStyles.Add(new RowStyle(SizeType.Percent, 57));
            body.RowStyles.Add(new RowStyle(SizeType.Percent, 43));
            body.Controls.Add(tabControl3, 0, 0);
            body.SetRowSpan(tabControl3, 2);
            body.Controls.Add(positionTabControl, 0, 2);
            body.Controls.Add(groupBox4, 1, 0);
            body.Controls.Add(tabControl2, 1, 1);
            body.Controls.Add(groupBox6, 1, 2);

            // 로딩 아이콘 (MainForm_Load에서 가운데로 옮김)
            loadingPictureBox = new PictureBox { Size = new Size(64, 64), Visible = false };

            Controls.Add(body);
            Controls.Add(groupBox5);
            Controls.Add(statusStrip1);
            Controls.Add(loadingPictureBox);
            Name = "MainForm";
            Text = Constants.PROGRAM_ALIAS;
            ClientSize = new Size(1600, 900);
            MinimumSize = new Size(1024, 640);
            StartPosition = FormStartPosition.CenterScreen;

            // 컨트롤 이름 = 필드 이름 (그리드 셀은 열 이름으로 읽음), 열 머리 = '_' 뒤, 탭 글자 = 필드 이름
            foreach (FieldInfo f in typeof(MainForm).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                object v = f.GetValue(this);
                if (v is Control ctl)
                {
                    ctl.Name = f.Name;
                    if (v is TabPage) ctl.Text = f.Name;
                }
                else if (v is ToolStripItem item)
                {
                    item.Name = f.Name;
                }
                else if (v is DataGridViewColumn col)
                {
                    string head = col.HeaderText;
                    col.Name = f.Name;
                    col.HeaderText = string.IsNullOrEmpty(head) ? f.Name.Substring(f.Name.IndexOf('_') + 1) : head;
                }
            }

            // ── 이벤트 (로그인·조회·시작·중지·저장·불러오기는 생성자에서 연결) ──
            buyResetButton.Click += buyResetButton_Click;
            exitButton.Click += exitButton_Click;
            updateButton.Click += updateButton_Click;
            allSellStockButton.Click += allSellStockButton_Click;
            addBuyButton.Click += addBuyButton_Click;
            highSearchButton.Click += highSearchButton_Click;
            exceptButton.Click += exceptButton_Click;
            approveButton.Click += approveButton_Click;
            approveCheckButton.Click += approveCheckButton_Click;
            btnViewAccessKey.Click += btnViewAccessKey_Click;
            btnViewSecretKey.Click += btnViewSecretKey_Click;
            btnViewPassPhrase.Click += btnViewPassPhrase_Click;
            btnViewToken.Click += btnViewToken_Click;
            btnViewChatId.Click += btnViewChatId_Click;
            btnViewApproveKey.Click += btnViewApproveKey_Click;
            toolTipShowButton.Click += toolTipShowButton_Click;
            autoStartCheckBox.CheckedChanged += autoStartCheckBox_CheckedChanged;
            divideCheckBox.CheckedChanged += divideCheckBox_CheckedChanged;
            waterCheckBox.CheckedChanged += waterCheckBox_CheckedChanged;
            waterUpCheckBox.CheckedChanged += waterCheckBox_CheckedChanged;
            divideLossCheckBox.CheckedChanged += waterCheckBox_CheckedChanged;
            tradingviewCheckBox.CheckedChanged += waterCheckBox_CheckedChanged;
            buyTime2CheckBox.CheckedChanged += buyTime2CheckBox_CheckedChanged;
            searchTextBox.TextChanged += searchTextBox_TextChanged;
            searchTextBox2.TextChanged += searchTextBox2_TextChanged;
            outstandingDataGridView.CellClick += outstandingDataGridView_CellClick;
            buyMarketDataGridView.CellContentClick += buyMarketDataGridView_CellContentClick;
            exceptMarketDataGridView.CellContentClick += exceptMarketDataGridView_CellContentClick;
            tickerDataGridView.CellContentClick += tickerDataGridView_CellContentClick;
            highMarketDataGridView.CellContentClick += highMarketDataGridView_CellContentClick;
            stockDataGridView.CellContentClick += stockDataGridView_CellContentClick;
            stockDataGridView.CurrentCellDirtyStateChanged += stockDataGridView_CurrentCellDirtyStateChanged;
            stockDataGridView.SortCompare += stockDataGridView_SortCompare;
            highMarketDataGridView.SortCompare += highMarketDataGridView_SortCompare;
            autoDataGridView.SortCompare += autoDataGridView_SortCompare;
            clockTimer.Tick += clockTimer_Tick;
            accountTimer.Tick += accountTimer_Tick;
            authTimer.Tick += authTimer_Tick;
            socketTimer.Tick += socketTimer_Tick;
            blinkTimer.Tick += blinkTimer_Tick;
            timerLabel.MouseEnter += timerLabel_MouseEnter;
            timerLabel.MouseLeave += timerLabel_MouseLeave;
            timerLabel.MouseDown += timerLabel_MouseDown;
            label18.Click += label18_Click;
            Load += MainForm_Load;
            FormClosed += MainForm_FormClosed;
            Activated += MainForm_Activated;

            ResumeLayout(false);
            PerformLayout();
        }

        // 도움말 풍선
        private T Tip<T>(T c, string tip) where T : Control
        {
            if (tip != null) toolTip1.SetToolTip(c, tip);
            return c;
        }

        // 글자
        private static Label L(string text)
        {
            return new Label { Text = text, TextAlign = ContentAlignment.MiddleLeft };
        }

        private Button B(string text, string tip)
        {
            return Tip(new Button { Text = text, UseVisualStyleBackColor = true }, tip);
        }

        private CheckBox C(string text, string tip)
        {
            return Tip(new CheckBox { Text = text }, tip);
        }

        private RadioButton R(string text, string tip, bool on = false)
        {
            return Tip(new RadioButton { Text = text, Checked = on }, tip);
        }

        private TextBox TB(string tip)
        {
            return Tip(new TextBox(), tip);
        }

        // 목록 선택 (첫 항목 선택)
        private ComboBox CB(string tip, params string[] items)
        {
            var c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            c.Items.AddRange(items);
            c.SelectedIndex = 0;
            return Tip(c, tip);
        }

        // 시:분 선택
        private DateTimePicker DT(string tip)
        {
            return Tip(new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "HH:mm", ShowUpDown = true }, tip);
        }

        // 숫자 (범위를 먼저 정하고 값을 넣음)
        private NumericUpDown N(decimal min, decimal max, decimal value, int decimals, string tip)
        {
            var n = new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = decimals, ThousandsSeparator = max > 100000 };
            n.Value = value;
            return Tip(n, tip);
        }

        // 수익률(%): 레버리지 반영, 음수 가능
        private NumericUpDown Rate(decimal value, string tip = null)
        {
            return N(-1000, 10000, value, 2, tip);
        }

        // 금액(USDT)
        private NumericUpDown Amt(decimal value, string tip = null)
        {
            return N(0, 10000000, value, 0, tip);
        }

        // 비율(%)
        private NumericUpDown Pct(decimal value, decimal max, string tip = null)
        {
            return N(0, max, value, 0, tip);
        }

        // 버튼 사이 구분선
        private static Panel Sep()
        {
            return new Panel { BackColor = Color.Silver, Margin = new Padding(3, 8, 3, 8) };
        }

        // 표 열 너비(%) 설정
        private static TableLayoutPanel Tbl(TableLayoutPanel t, params float[] cols)
        {
            t.Dock = DockStyle.Fill;
            t.ColumnCount = cols.Length;
            foreach (float w in cols)
            {
                t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, w));
            }
            return t;
        }

        // 표에 한 줄 추가: null은 앞 칸을 한 칸 늘리고, 맨 앞 null은 빈 칸
        private static void Row(TableLayoutPanel t, params Control[] cs)
        {
            int r = t.RowCount++;
            t.RowStyles.Add(new RowStyle(SizeType.Absolute, RowH));
            Control last = null;
            for (int i = 0; i < cs.Length; i++)
            {
                if (cs[i] == null)
                {
                    if (last != null) t.SetColumnSpan(last, t.GetColumnSpan(last) + 1);
                    continue;
                }
                last = cs[i];
                last.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                last.Margin = new Padding(3, 1, 3, 1);
                t.Controls.Add(last, i, r);
            }
        }

        // 단계(1~5차) 한 줄: 사용 체크, 기준 수익률, 비율, 금액
        private void Stage(TableLayoutPanel t, int n, string rateTip, string[] tips, CheckBox use, NumericUpDown rate, NumericUpDown pct, NumericUpDown amt)
        {
            use.Text = n + "차";
            Tip(use, n + "차 단계 사용");
            Tip(rate, n + "차 " + rateTip);
            Tip(pct, n + "차 " + tips[0]);
            Tip(amt, n + "차 " + tips[1]);
            Row(t, use, rate, pct, amt);
        }

        // 그룹박스에 표를 위에서부터 쌓아 page에 놓고, 다음 그룹의 y를 돌려줌
        private static int Grp(GroupBox g, string text, Control page, int x, int y, int w, params TableLayoutPanel[] ts)
        {
            g.Text = text;
            int h = 24;
            for (int i = ts.Length - 1; i >= 0; i--)
            {
                ts[i].Dock = DockStyle.Top;
                ts[i].Height = ts[i].RowCount * RowH + 2;
                h += ts[i].Height;
                g.Controls.Add(ts[i]);
            }
            g.SetBounds(x, y, w, h);
            page.Controls.Add(g);
            return y + h + 6;
        }

        // 정해진 자리에 놓기
        private static void Put(Control c, Control page, int x, int y, int w, int h)
        {
            c.Dock = DockStyle.None;
            c.SetBounds(x, y, w, h);
            page.Controls.Add(c);
        }

        // 탭 컨트롤 (탭 머리는 tabControl_DrawItem이 그림, 설정 탭은 넘치면 스크롤)
        private TabControl Tabs(params TabPage[] pages)
        {
            var t = new TabControl { Dock = DockStyle.Fill, DrawMode = TabDrawMode.OwnerDrawFixed };
            t.DrawItem += tabControl_DrawItem;
            foreach (TabPage p in pages)
            {
                p.AutoScroll = true;
                p.UseVisualStyleBackColor = true;
                t.TabPages.Add(p);
            }
            return t;
        }

        // 그리드: 행 추가·삭제 없음, 읽기 전용
        private static void Grid(DataGridView g, Control page, params DataGridViewColumn[] cols)
        {
            g.Dock = DockStyle.Fill;
            g.AllowUserToAddRows = false;
            g.AllowUserToDeleteRows = false;
            g.AllowUserToResizeRows = false;
            g.ReadOnly = true;
            g.RowHeadersVisible = false;
            g.MultiSelect = false;
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            g.BackgroundColor = SystemColors.Window;
            g.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            g.Columns.AddRange(cols);
            page.Controls.Add(g);
        }

        // 글자 열 (sort=false: 정렬 안 함, head 없으면 이름의 '_' 뒤)
        private static DataGridViewTextBoxColumn TC(int width, bool sort = true, string head = null)
        {
            return new DataGridViewTextBoxColumn
            {
                Width = width,
                HeaderText = head,
                SortMode = sort ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable
            };
        }

        // 버튼 열 (모든 칸에 같은 글자)
        private static DataGridViewButtonColumn BC(string text, int width = 60)
        {
            return new DataGridViewButtonColumn { Width = width, Text = text, UseColumnTextForButtonValue = true };
        }
    }
}
