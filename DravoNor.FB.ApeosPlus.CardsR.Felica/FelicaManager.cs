using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DravoNor.FB.ApeosPlus.CardsR.Felica
{
    /// <summary>
    /// カードリーダーからの情報取得を開始し、カード検出イベントを通知する
    /// </summary>
    public class FelicaManager : IDisposable
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static FelicaManager Instance;

        /// <summary>
        /// Felicaマネージャーのインスタンスを取得します
        /// </summary>
        /// <returns>FelicaManager</returns>
        public static FelicaManager GetInstance()
        {
            if (Instance == null)
            {
                // The constructor is protected, so outside a subclass the single instance is
                // created only here, on first use.
                Instance = new FelicaManager();
            }

            return Instance;
        }

        /// <summary>
        /// イベントハンドラー
        /// </summary>
        public delegate void FelicaEventHandler(object sender, FelicaEventArgs e);

        /// <summary>
        /// カードの検出・排出イベント
        /// </summary>
        public event FelicaEventHandler StatusChanged;

        /// <summary>
        /// サービスの接続に成功イベント
        /// </summary>
        public event EventHandler ServiceOpenSucceeded;

        /// <summary>
        /// サービスの接続に失敗イベント
        /// </summary>
        public event EventHandler ServiceOpenFailed;

        /// <summary>
        /// サービスの解放イベント
        /// </summary>
        public event EventHandler ServiceClosed;

        /// <summary>
        /// リーダーの検出イベント
        /// </summary>
        public event EventHandler ReaderDetected;

        /// <summary>
        /// リーダーの未接続イベント
        /// </summary>
        public event EventHandler ReaderNotFound;

        /// <summary>
        /// カード読み取り失敗イベント
        /// </summary>
        public event EventHandler CardReadFailed;

        /// <summary>
        /// コンテキスト状態
        /// </summary>
        internal enum InnerStates
        {
            /// <summary>
            /// サービス解放
            /// </summary>
            Closed = 0,

            /// <summary>
            /// サービス接続失敗
            /// </summary>
            OpenFailed,

            /// <summary>
            /// サービス接続済
            /// </summary>
            Opened,

            /// <summary>
            /// リーダー未接続
            /// </summary>
            ReaderDetectFailed,

            /// <summary>
            /// リーダー検出
            /// </summary>
            ReaderDetected
        }

        /// <summary>
        /// シングルトン
        /// </summary>
        protected FelicaManager()
        {
            Log.Debug("FelicaManager()");
            _contextHandle = IntPtr.Zero;
            _readerStates = null;
            // This interval, in milliseconds, is used both as the SCardGetStatusChange timeout and
            // as the sleep between retries.
            MonitoringTerm = 500;
            CurrentInnerState = InnerStates.Closed;
        }

        /// <summary>
        /// リソースを開放状態にします。
        /// </summary>
        public void Dispose()
        {
            Log.Debug("Dispose()");
            // 監視中ならループを停止する。コンテキストはループの終了時に解放される
            if (IsMonitoring)
            {
                StopMonitoring();
                return;
            }
            Close();
        }


        /// <summary>
        /// 監視間隔をミリ秒で設定する
        /// </summary>
        public int MonitoringTerm
        {
            get;
            set;
        }

        /// <summary>
        /// コンテキスト状態
        /// </summary>
        internal InnerStates CurrentInnerState
        {
            get;
            private set;
        }

        /// <summary>
        /// コンテキストハンドルの取得
        /// </summary>
        internal bool Open()
        {
            Log.Debug("Open()");
            // An existing context is reused, and no event is raised, so callers can call Open on
            // every pass.
            if (_contextHandle != IntPtr.Zero)
            {
                // 取得済みなら終了
                return true;
            }

            _contextHandle = GetContextHandle();
            if (_contextHandle == IntPtr.Zero)
            {
                // サービス接続失敗
                ChangeInnerState(InnerStates.OpenFailed);
                return false;
            }

            // サービス接続済み
            ChangeInnerState(InnerStates.Opened);

            return true;
        }

        /// <summary>
        /// コンテキストハンドルの開放
        /// </summary>
        internal void Close()
        {
            Log.Debug("Close()");
            // This makes Close safe to call repeatedly: Dispose and the finally block in
            // ReadThread can both reach it, and ServiceClosed is raised only when a context was
            // really released.
            if (_contextHandle == IntPtr.Zero)
            {
                return;
            }

            ReleaseContextHandle(_contextHandle);
            // The field is cleared even if the release failed, so the next Open always establishes
            // a fresh context.
            _contextHandle = IntPtr.Zero;
            ChangeInnerState(InnerStates.Closed);
        }

        /// <summary>
        /// カードリーダーからの情報取得を開始済みか否か
        /// </summary>
        internal bool IsMonitoring
        {
            get
            {
                // Taskインスタンスが設定されていれば動作を開始済みとする
                return (_monitoringTask != null);
            }
        }

        /// <summary>
        /// カードリーダーからの情報取得を開始します。
        /// </summary>
        /// <returns>常にtrue</returns>
        public bool StartMonitoring()
        {
            Log.Debug("StartMonitoring()");
            if (!IsMonitoring)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                _cancellationToken = _cancellationTokenSource.Token;

                // The interval and the token are captured here, so changing MonitoringTerm later does
                // not change the sleep or wait time of a task that is already running.
                int monitoringTerm = MonitoringTerm;
                CancellationToken ct = _cancellationToken;
                // 停止要求済みのループが終了してから開始する（コンテキストとリーダー状態は共有のため）
                _monitoringTask = (_stoppedTask ?? Task.CompletedTask).ContinueWith(t => ReadThread(monitoringTerm, ct), ct, TaskContinuationOptions.LazyCancellation, TaskScheduler.Default);
                Log.Debug("カード読み取り待機<開始>");

            }

            return true;
        }

        /// <summary>
        /// カードリーダーからの情報取得を停止します。
        /// </summary>
        public void StopMonitoring()
        {
            Log.Debug("StopMonitoring()");
            if (!IsMonitoring)
            {
                return;
            }

            // Only the flag is set here; the loop checks it at the top of each pass and after each
            // wait, so it may finish the current wait or sleep after this method returns, but a
            // change seen in that wait is not reported.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = null;
            // Clearing the task field is what lets StartMonitoring create a new task, because
            // IsMonitoring only checks this field. The new task starts after this one ends.
            _stoppedTask = _monitoringTask;
            _monitoringTask = null;
            Log.Debug("カード読み取り待機<停止>");

        }


        /// <summary>
        /// カード状態チェック
        /// </summary>
        /// <param name="readerState">リーダー状態</param>
        /// <returns>true:カードあり,false:カードなし</returns>
        internal bool HasCard(uint readerState)
        {
            // The card counts as present when the SCARD_STATE_PRESENT bit is set, whatever other
            // bits are set in the state.
            return ((readerState & WinScardApi.SCARD_STATE_PRESENT) == WinScardApi.SCARD_STATE_PRESENT);
        }

        /// <summary>
        /// リーダーの状態を保持します
        /// </summary>
        internal void ChangeInnerState(InnerStates innerState)
        {
            // Events are raised only on a transition, so repeated failures in the retry loop raise
            // ReaderNotFound or ServiceOpenFailed once, not on every pass.
            if (CurrentInnerState == innerState)
            {
                return;
            }
            CurrentInnerState = innerState;

            // The switch reads the state just stored, so a handler that reads CurrentInnerState
            // already sees the new value.
            switch (CurrentInnerState)
            {
                case InnerStates.Opened:
                    if (ServiceOpenSucceeded != null)
                    {
                        ServiceOpenSucceeded(this, null);
                    }
                    break;
                case InnerStates.OpenFailed:
                    if (ServiceOpenFailed != null)
                    {
                        ServiceOpenFailed(this, null);
                    }
                    break;
                case InnerStates.ReaderDetected:
                    if (ReaderDetected != null)
                    {
                        ReaderDetected(this, null);
                    }
                    break;
                case InnerStates.ReaderDetectFailed:
                    if (ReaderNotFound != null)
                    {
                        ReaderNotFound(this, null);
                    }
                    break;
                case InnerStates.Closed:
                    if (ServiceClosed != null)
                    {
                        ServiceClosed(this, null);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// カードのリーダー読み取りと、イベント通知
        /// </summary>
        /// <param name="monitoringTerm">チェック間隔(ミリ秒)</param>
        internal void ReadThread(int monitoringTerm, CancellationToken ct)
        {
            Log.DebugFormat("ReadThread({0},{1})", monitoringTerm, ct);
            try
            {
                // タスクキャンセルを受けるまでリーダーからのカード読み込み状態を監視する
                while (true)
                {
                    // キャンセルリクエストがあるか？
                    if (ct.IsCancellationRequested)
                    {
                        // 全リッスン終了
                        break;
                    }

                    // サービスが起動されているか？
                    if (_contextHandle == IntPtr.Zero)
                    {
                        // サービスから接続を試みる
                        if (!Open())
                        {
                            // 失敗
                            // サービス待受に移行
                            System.Threading.Thread.Sleep(monitoringTerm);
                            continue;
                        }
                    }

                    // リーダー名を取得済か？
                    if (_readerStates == null || _readerStates.Length == 0)
                    {
                        // 変更検出オフでの初期状態リストを取得
                        _readerStates = GetReaderStates(_contextHandle, MonitoringTerm);
                        // An empty array means no reader was listed. The context is kept and only
                        // the reader list is retried after the sleep; unlike a failed status
                        // update, Close is not called here.
                        if (_readerStates.Length == 0)
                        {
                            // リーダー状態取得失敗
                            ChangeInnerState(InnerStates.ReaderDetectFailed);

                            // サービス再接続
                            _readerStates = null;
                            System.Threading.Thread.Sleep(monitoringTerm);
                            continue;
                        }

                        // リーダー状態取得済み
                        ChangeInnerState(InnerStates.ReaderDetected);
                    }

                    // カード状態の変更検出
                    if (!UpdateReaderStates(_contextHandle, _readerStates, monitoringTerm))
                    {
                        // リーダー状態取得失敗
                        ChangeInnerState(InnerStates.ReaderDetectFailed);

                        // サービス再接続
                        _readerStates = null;
                        // Closing the context makes the next pass call Open again, so a stopped
                        // service or an unplugged reader is recovered by re-establishing the
                        // context from scratch. This raises ServiceClosed right after
                        // ReaderNotFound.
                        Close();
                        System.Threading.Thread.Sleep(monitoringTerm);
                        continue;
                    }

                    // 停止要求後に検出した状態変化は通知しない
                    if (ct.IsCancellationRequested)
                    {
                        break;
                    }

                    // 状態変化を検出
                    if (_readerStates[0].dwCurrentState == _readerStates[0].dwEventState)
                    {
                        // 変化を検出できず
                        continue;
                    }

                    Log.DebugFormat("ReaderState Current:{0} Event:{1}", _readerStates[0].dwCurrentState.ToString("X"), _readerStates[0].dwEventState.ToString("X"));

                    // 状態変化の検出
                    var oldState = HasCard(_readerStates[0].dwCurrentState);
                    var newState = HasCard(_readerStates[0].dwEventState);

                    // カードの有無が変化していなければ通知しない
                    if( oldState == newState) {
                        continue;
                    }


                    FelicaInfo info = null;
                    if (newState)
                    {
                        // カードが検出された
                        Log.Info("カード検出");

                        // カードリーダーからカード情報を取得
                        info = ReadCardInfo(_contextHandle, _readerStates[0].szReader);
                        // ReadCardInfo never returns null; a failed connect or transmit leaves
                        // CardId empty, which is how a failed read is detected. In that case
                        // CardReadFailed is raised instead of StatusChanged, and no arrival is
                        // reported for this card.
                        if (String.IsNullOrWhiteSpace(info.CardId))
                        {
                            // カード情報の読み取りに失敗
                            Log.Error("カード情報の読み取りに失敗");
                            if (CardReadFailed != null)
                            {
                                CardReadFailed(this, null);
                            }
                            continue;
                        }
                    }
                    else
                    {
                        // カードが排出された
                        Log.Info("カード排出");
                    }

                    // カードリーダーの状態変化を通知
                    if (StatusChanged != null)
                    {
                        // For a removal, info stays null, so subscribers get FelicaEventArgs built
                        // from null. Handlers run on the monitoring task, and an exception thrown
                        // by a handler ends the loop through the catch below.
                        StatusChanged(this, new FelicaEventArgs(info));
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception ends monitoring. Unless a stop was already requested, it is marked
                // stopped here, so the next StartMonitoring starts it again.
                Log.Error("ReadThread", ex);
                Log.Error("Card Readerへの接続に失敗");
                if (!ct.IsCancellationRequested)
                {
                    StopMonitoring();
                }
            }
            finally
            {
                // リソース開放
                Close();
            }
        }

        /// <summary>
        /// コンテキストハンドルを取得する
        /// </summary>
        /// <returns></returns>
        internal IntPtr GetContextHandle()
        {
            Log.Debug("GetContextHandle()");
            IntPtr hContext = IntPtr.Zero;
            // スコープ 0 (SCARD_SCOPE_USER)
            uint result = WinApi_SCardEstablishContext(0,
                     IntPtr.Zero, IntPtr.Zero, out hContext);

            if (result == WinScardApi.SCARD_S_SUCCESS)
            {
                // サービスの起動に成功
                writedErrorLogNoService = false;
                Log.Info("Felicaサービスに接続完了。");
                return hContext;
            }
            string message;
            if (result == WinScardApi.SCARD_E_NO_SERVICE)
            {
                // サービスが起動していない
                message = "サービスが起動されていません。";
                // The "no service" error is logged only once until a connect succeeds and clears
                // the flag; otherwise the retry loop would log it every monitoring interval. Other
                // failures are logged on every attempt.
                if (!writedErrorLogNoService)
                {
                    // "サービスが起動されていません。"のログが連続しないように設定
                    writedErrorLogNoService = true;
                    Log.ErrorFormat("{0}(戻り値={1})", message, result);
                }
            }
            else
            {
                message = "Felicaサービスに接続できません。";
                // サービスの起動に失敗
                Log.ErrorFormat("{0}(戻り値={1})", message, result);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// コンテキストハンドルを解放する
        /// </summary>
        /// <param name="contextHandle">コンテキストハンドル</param>
        /// <returns>true:成功、false:失敗</returns>
        internal bool ReleaseContextHandle(IntPtr contextHandle)
        {
            Log.DebugFormat("ReleaseContextHandle({0})", contextHandle);
            uint result = WinApi_SCardReleaseContext(contextHandle);
            if (result != WinScardApi.SCARD_S_SUCCESS)
            {
                Log.ErrorFormat("{0}(戻り値={1})", "Felicaサービスの解放に失敗。", result);
                return false;
            }

            return true;
        }

        /// <summary>
        /// リーダーから、リーダーの初期状態リストを取得する
        /// </summary>
        /// <param name="contextHandle"></param>
        /// <param name="monitoringTerm">監視間隔(ミリ秒)</param>
        /// <returns>リーダーの状態リスト</returns>
        internal WinScardApi.SCARD_READERSTATE[] GetReaderStates(IntPtr contextHandle, int monitoringTerm)
        {
            Log.DebugFormat("GetReaderStates({0})", contextHandle);
            List<WinScardApi.SCARD_READERSTATE> rgReaderStates = new List<WinScardApi.SCARD_READERSTATE>();
            // リーダー名取得
            List<string> names = GetReaderNames(contextHandle);
            // リーダー名取得
            foreach (string name in names)
            {
                // 状態取得構造体にリーダー名の追加
                rgReaderStates.Add(new WinScardApi.SCARD_READERSTATE()
                {
                    // リサーバーの現在の状態を取得
                    dwCurrentState = WinScardApi.SCARD_STATE_UNAWARE,
                    szReader = name
                });
            }
            // モニタ対象のリーダー
            WinScardApi.SCARD_READERSTATE[] readerStates = rgReaderStates.ToArray();
            // With no readers the native call is skipped and an empty array is returned, which
            // ReadThread treats as "no reader".
            if (readerStates.Length > 0)
            {
                // リーダーの初期状態取得
                uint nStateChange = WinApi_SCardGetStatusChange(
                    contextHandle,
                    monitoringTerm, readerStates, readerStates.Length);
                if (nStateChange != WinScardApi.SCARD_S_SUCCESS)
                {
                    // On failure the array is still returned; the first status update then decides
                    // whether the reader is usable.
                    Log.ErrorFormat("{0}(戻り値={1})", "リーダーの初期状態の取得に失敗。", nStateChange);
                }
            }
            return readerStates;
        }

        /// <summary>
        /// リーダーから、リーダー名の一覧を取得する
        /// </summary>
        /// <param name="contextHandle">リーダーに渡した時と同じコンテキストハンドル</param>
        /// <returns>リーダー名一覧</returns>
        internal List<string> GetReaderNames(IntPtr contextHandle)
        {
            Log.DebugFormat("GetReaderNames({0})", contextHandle);
            List<string> names = new List<string>();

            // リーダーの一覧を取得
            uint dwSize = 0;
            uint result = WinApi_SCardListReaders(contextHandle, null, null, ref dwSize);
            if (result == WinScardApi.SCARD_S_SUCCESS)
            {
                // リーダーの一覧は、\0\0 で終了する文字リストが取得できします。
                // \0は、2byteなので２倍のバイトサイズで取得します。
                byte[] reader = new byte[dwSize * 2];
                result = WinApi_SCardListReaders(contextHandle, null, reader, ref dwSize);
                if (result == WinScardApi.SCARD_S_SUCCESS)
                {
                    UnicodeEncoding enc = new UnicodeEncoding();
                    // The buffer was sized from the first call, so the decoded string can hold
                    // several NUL-separated names followed by the closing NULs.
                    string readerName = enc.GetString(reader);

                    Log.DebugFormat("リーダー名: {0}", readerName);

                    // 最後にnullが列挙されるので、１つ目のnullが来た所までを
                    // リーダー名として取得する。
                    var index = readerName.IndexOf('\0');
                    // Only the text before the first NUL is kept, so at most one reader name is
                    // returned and _readerStates has at most one entry; ReadThread relies on this
                    // when it reads index 0 only.
                    names.Add(readerName.Substring(0, index));
                }
            }

            return names;
        }

        /// <summary>
        /// リーダーから、リーダーの状態リストを取得する
        /// </summary>
        /// <param name="contextHandle">リーダーに渡した時と同じコンテキストハンドル</param>
        /// <param name="readerStates">リーダーの状態リスト</param>
        /// <param name="monitoringTerm">監視間隔(ミリ秒)</param>
        /// <returns>true:リーダーの状態リスト取得に成功、false:失敗</returns>
        internal bool UpdateReaderStates(IntPtr contextHandle, WinScardApi.SCARD_READERSTATE[] readerStates, int monitoringTerm)
        {
            Log.DebugFormat("UpdateReaderStates({0},[],{1})", contextHandle, monitoringTerm);

            bool result = true;
            for (int i = 0; i < readerStates.Length; i++)
            {
                // 次のリーダーの状態変化を取得するために現在値を更新
                if (readerStates[i].dwCurrentState != readerStates[i].dwEventState)
                {
                    // Copying the last reported state into dwCurrentState is what makes the next
                    // SCardGetStatusChange wait for a new change; left at the old value, the call
                    // would report the same change again at once and the loop would spin.
                    readerStates[i].dwCurrentState = readerStates[i].dwEventState;
                }
            }
            // 前回取得値から、状態変化リストを取得
            uint ret = WinApi_SCardGetStatusChange(contextHandle, monitoringTerm, readerStates, readerStates.Length);
            string message;
            if (ret == WinScardApi.SCARD_S_SUCCESS)
            {
                // 状態変化有
                message = "状態変化を検出";
            }
            else if (ret == (uint)WinScardApi.PCSC_ERROR_CODE.SCARD_E_TIMEOUT)
            {
                // タイムアウト
                message = "タイムアウト";
            }
            else
            {
                // 取得失敗
                message = "リーダーの状態変化の取得に失敗";
                result = false;
            }
            Log.DebugFormat("UpdateReaderStates : {0} (戻り値={1})", message, ret);
            return result;
        }

        /// <summary>
        /// カードのリーダー情報を取得する
        /// </summary>
        /// <param name="contextHandle">コンテキストハンドル</param>
        /// <param name="readerName">リーダー名</param>
        /// <returns>カードのリーダー情報</returns>
        internal FelicaInfo ReadCardInfo(IntPtr contextHandle, string readerName)
        {
            Log.DebugFormat("ReadCardInfo({0},{1})", contextHandle, readerName);
            IntPtr hCard = BeginCardAccess(contextHandle, readerName);
            // The serial number is read before the card ID on the same connection, and the
            // connection is released before the result is returned.
            string handleSerialNumber = GetSerialNumber(hCard);
            string cardId = GetCardId(hCard);

            Log.InfoFormat("{0}(S/N:{1})から、カードを読み取り完了", readerName, handleSerialNumber);
            Log.InfoFormat("FelicaカードID:{0}", cardId);

            disconnect(hCard);

            return new FelicaInfo()
            {
                ReaderSerialNumber = handleSerialNumber,
                CardId = cardId
            };
        }

        /// <summary>
        /// カード接続を取得する
        /// </summary>
        /// <param name="hContext">コンテキストハンドル</param>
        /// <param name="readerName">リーダー名</param>
        /// <returns>カードとの接続ハンドル</returns>
        internal IntPtr BeginCardAccess(IntPtr hContext, string readerName)
        {
            Log.DebugFormat("BeginCardAccess({0},{1})", hContext, readerName);
            IntPtr hCard = IntPtr.Zero;
            IntPtr activeProtocol = IntPtr.Zero;

            // カード接続開始 (共有モード 2:SCARD_SHARE_SHARED、プロトコル 2:SCARD_PROTOCOL_T1)
            uint result = WinApi_SCardConnect(hContext,
                readerName,
                2,
                2,
                ref hCard,
                ref activeProtocol);

            if (result != WinScardApi.SCARD_S_SUCCESS)
            {
                Log.ErrorFormat("BeginCardAccess : カードに接続失敗。(戻り値={0})", result);
            }

            // On failure hCard is still IntPtr.Zero. The later control and transmit calls on it
            // then fail and return empty strings, and disconnect skips it.
            return hCard;
        }

        /// <summary>
        /// カードとの接続を切断する
        /// </summary>
        /// <param name="hCard">カードとの接続ハンドル</param>
        private void disconnect(IntPtr hCard)
        {
            Log.DebugFormat("disconnect({0})", hCard);
            if (hCard == IntPtr.Zero)
            {
                return;
            }

            // SCARD_LEAVE_CARD ends this connection without resetting or ejecting the card.
            uint result = WinApi_SCardDisconnect(hCard, WinScardApi.SCARD_LEAVE_CARD);
            if (result != WinScardApi.SCARD_S_SUCCESS)
            {
                Log.ErrorFormat("disconnect : カードとの接続を切断失敗。(戻り値={0})", result);
            }
        }

        /// <summary>
        /// リーダーのシリアルナンバーを取得する
        /// </summary>
        /// <param name="hCard">カードとの接続ハンドル</param>
        /// <returns>リーダーのシリアルナンバー</returns>
        internal string GetSerialNumber(IntPtr hCard)
        {
            Log.DebugFormat("GetSerialNumber({0})", hCard);
            string serialNumber = "";

            // リーダーのシリアルナンバー取得の準備
            // エスケープコマンドの制御コード SCARD_CTL_CODE(3500)
            int escapeControlCode = 0x3136B0;
            byte[] sendBuf = new byte[2] { 0xC0, 0x08 };
            byte[] recvBuf = new byte[64];

            // リーダーのシリアルナンバー取得
            int length = control(hCard, escapeControlCode, sendBuf, recvBuf);
            if (length > 0)
            {
                // 終端のnullは不要
                serialNumber = new ASCIIEncoding().GetString(recvBuf, 0, length - 1);
            }
            return serialNumber;
        }

        /// <summary>
        /// カードからIDmを取得します。
        /// </summary>
        /// <param name="hCard">カードとの接続ハンドル</param>
        /// <returns>カードのID情報</returns>
        internal string GetCardId(IntPtr hCard)
        {
            Log.DebugFormat("GetCardId({0})", hCard);
            string cardId = "";

            // https://www.acs.com.hk/data/upfile/ctl0010201409122142190.pdf
            // https://www.acs.com.hk/data/upfile/support_file/ctl00102014091414071532.pdf
            // カードのID情報取得の準備

            byte cmdLen = 0x40;
            // GET_DATA + 送受信バッファ長
            byte[] recvBuf = new byte[cmdLen + 2];
            byte[] sndBuf = new byte[] { 0xFF, 0xCA, 0x00, 0x00, cmdLen };

            // カードのカードID取得
            int length = transmit(hCard, sndBuf, recvBuf);
            if (length > 0)
            {
                // The last 2 bytes of the response are the status word SW1 SW2 and are dropped.
                // For example, a 10-byte response gives 8 data bytes, shown as 16 hex characters
                // with no separators.
                cardId = BitConverter.ToString(recvBuf, 0, length - 2).Replace("-", "");
            }

            return cardId;
        }

        /// <summary>
        /// リーダーの制御コマンドを送信する
        /// </summary>
        /// <param name="hCard">カードとの接続ハンドル</param>
        /// <param name="controlCode">制御コード</param>
        /// <param name="sendBuffer">送信するコマンド</param>
        /// <param name="recvBuffer">返信された応答</param>
        /// <returns>返却されたデータサイズ</returns>
        private int control(IntPtr hCard, int controlCode, byte[] sendBuffer, byte[] recvBuffer)
        {
            Log.DebugFormat("control({0},{1},[],[])", hCard, controlCode);
            int returned = 0;
            uint result = WinApi_SCardControl(hCard,
                                    controlCode,
                                    sendBuffer,
                                    sendBuffer.Length,
                                    recvBuffer,
                                    recvBuffer.Length,
                                    ref returned);

            if (result != WinScardApi.SCARD_S_SUCCESS)
            {
                Log.ErrorFormat("control : カードへの制御命令送信に失敗。(戻り値={0})", result);
                return 0;
            }

            return returned;
        }

        /// <summary>
        /// カードにID情報取得要求を送信する
        /// </summary>
        /// <param name="hCard">カードとの接続ハンドル</param>
        /// <param name="sendBuffer">送信するコマンド</param>
        /// <param name="recvBuffer">返信された応答</param>
        /// <returns>返信されたデータサイズ</returns>
        private int transmit(IntPtr hCard, byte[] sendBuffer, byte[] recvBuffer)
        {
            Log.DebugFormat("transmit({0},[],[])", hCard);
            WinScardApi.SCARD_IO_REQUEST scard_io_Request = new WinScardApi.SCARD_IO_REQUEST()
            {
                cbPciLength = 255
            };
            int recvLen = recvBuffer.Length;
            int sendLen = sendBuffer.Length;
            IntPtr pci = getPciT1();

            uint result = WinApi_SCardTransmit(hCard,
                        pci,
                        sendBuffer,
                        sendLen,
                        scard_io_Request,
                        recvBuffer,
                        ref recvLen);

            if (result != WinScardApi.SCARD_S_SUCCESS)
            {
                Log.ErrorFormat("transmit : カードとの情報の送受信に失敗。(戻り値={0})", result);
                return 0;
            }

            return recvLen;
        }

        /// <summary>
        /// T=1プロトコルの通信セットを取得
        /// </summary>
        /// <returns>T=1通信セット</returns>
        internal IntPtr getPciT1()
        {
            Log.Debug("getPciT1()");
            IntPtr hModule = WinApi_LoadLibrary("Winscard.dll");
            IntPtr pci = WinApi_GetProcAddress(hModule, "g_rgSCardT1Pci");
            WinApi_FreeLibrary(hModule);

            return pci;
        }

        #region WinScardApiをdllからインポートしたコードのラッパー
        /// <summary>WinScardApiをdllからインポートしたコードのラッパー</summary>
        internal virtual uint WinApi_SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext)
        {
            // These wrappers are virtual so a subclass can replace the native calls. Everything in
            // this class reaches WinSCard only through them.
            return WinScardApi.SCardEstablishContext(dwScope, pvReserved1, pvReserved2, out phContext);
        }
        internal virtual uint WinApi_SCardListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, ref uint pcchReaders)
        {
            return WinScardApi.SCardListReaders(hContext, mszGroups, mszReaders, ref pcchReaders);
        }
        internal virtual uint WinApi_SCardReleaseContext(IntPtr phContext)
        {
            return WinScardApi.SCardReleaseContext(phContext);
        }
        internal virtual uint WinApi_SCardConnect(IntPtr hContext, string szReader, uint dwShareMode, uint dwPreferredProtocols, ref IntPtr phCard, ref IntPtr pdwActiveProtocol)
        {
            return WinScardApi.SCardConnect(hContext, szReader, dwShareMode, dwPreferredProtocols, ref phCard, ref pdwActiveProtocol);
        }
        internal virtual uint WinApi_SCardDisconnect(IntPtr hCard, int dwDisposition)
        {
            return WinScardApi.SCardDisconnect(hCard, dwDisposition);
        }
        internal virtual uint WinApi_SCardTransmit(IntPtr hCard, IntPtr pioSendRequest, byte[] sendBuff, int sendBuffLen, WinScardApi.SCARD_IO_REQUEST pioRecvRequest, byte[] recvBuff, ref int recvBuffLen)
        {
            return WinScardApi.SCardTransmit(hCard, pioSendRequest, sendBuff, sendBuffLen, pioRecvRequest, recvBuff, ref recvBuffLen);
        }
        internal virtual uint WinApi_SCardControl(IntPtr hCard, int controlCode, byte[] inBuffer, int inBufferLen, byte[] outBuffer, int outBufferLen, ref int bytesReturned)
        {
            return WinScardApi.SCardControl(hCard, controlCode, inBuffer, inBufferLen, outBuffer, outBufferLen, ref bytesReturned);
        }
        internal virtual uint WinApi_SCardGetStatusChange(IntPtr hContext, int dwTimeout, [In, Out] WinScardApi.SCARD_READERSTATE[] rgReaderStates, int cReaders)
        {
            return WinScardApi.SCardGetStatusChange(hContext, dwTimeout, rgReaderStates, cReaders);
        }
        internal virtual IntPtr WinApi_LoadLibrary(string dllName)
        {
            return WinScardApi.LoadLibrary(dllName);
        }
        internal virtual void WinApi_FreeLibrary(IntPtr handle)
        {
            WinScardApi.FreeLibrary(handle);
        }
        internal virtual IntPtr WinApi_GetProcAddress(IntPtr handle, string procName)
        {
            return WinScardApi.GetProcAddress(handle, procName);
        }
        #endregion

        /// <summary>
        /// リーダーのコンテキストハンドル
        /// </summary>
        private IntPtr _contextHandle;

        /// <summary>
        /// リーダーの状態リスト
        /// </summary>
        private WinScardApi.SCARD_READERSTATE[] _readerStates;

        /// <summary>
        /// スマートカード読み込み監視タスク
        /// </summary>
        private Task _monitoringTask;

        /// <summary>
        /// 停止要求済みのスマートカード読み込み監視タスク
        /// </summary>
        private Task _stoppedTask;

        /// <summary>
        /// スマートカード読み込み監視タスクのキャンセルを管理するためにcancellationTokenSourceインスタンスを使用する
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// cancellationTokenSourceのキャンセルを取得するためにcancellationTokenインスタンスを使用する
        /// </summary>
        private CancellationToken _cancellationToken;

        /// <summary>
        /// サービスが起動していない旨のERRORログを出力済みか否かのフラグ
        /// </summary>
        private bool writedErrorLogNoService = false;
    }
}
