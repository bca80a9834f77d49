using System;
using System.Runtime.InteropServices;

namespace DravoNor.FB.ApeosPlus.CardsR.Felica
{
    /// <summary>
    /// WinSCard.dll と kernel32.dll の宣言
    /// </summary>
    public static class WinScardApi
    {
        #region 定数

        /// <summary>成功</summary>
        public const uint SCARD_S_SUCCESS = 0;

        /// <summary>スマートカードのサービスが起動していない</summary>
        public const uint SCARD_E_NO_SERVICE = 0x8010001D;

        /// <summary>アプリケーションはリーダーの現在の状態を知らない</summary>
        public const uint SCARD_STATE_UNAWARE = 0x00000000;

        /// <summary>リーダーにカードがある</summary>
        public const uint SCARD_STATE_PRESENT = 0x00000020;

        /// <summary>切断時にカードに何もしない</summary>
        public const int SCARD_LEAVE_CARD = 0;

        /// <summary>PC/SCのエラーコード</summary>
        public enum PCSC_ERROR_CODE : uint
        {
            /// <summary>タイムアウト</summary>
            SCARD_E_TIMEOUT = 0x8010000A
        }

        #endregion

        #region 構造体

        /// <summary>リーダーの状態</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SCARD_READERSTATE
        {
            /// <summary>リーダー名</summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string szReader;
            /// <summary>ユーザーデータ</summary>
            public IntPtr pvUserData;
            /// <summary>アプリケーションが知っている状態</summary>
            public uint dwCurrentState;
            /// <summary>リーダーの現在の状態</summary>
            public uint dwEventState;
            /// <summary>ATRのバイト数</summary>
            public uint cbAtr;
            /// <summary>ATR</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
            public byte[] rgbAtr;
        }

        /// <summary>プロトコル制御情報</summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SCARD_IO_REQUEST
        {
            /// <summary>プロトコル</summary>
            public uint dwProtocol;
            /// <summary>この構造体と後続の情報のバイト数</summary>
            public uint cbPciLength;
        }

        #endregion

        #region WinSCard.dll

        [DllImport("winscard.dll")]
        public static extern uint SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);

        [DllImport("winscard.dll", EntryPoint = "SCardListReadersW", CharSet = CharSet.Unicode)]
        public static extern uint SCardListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, ref uint pcchReaders);

        [DllImport("winscard.dll")]
        public static extern uint SCardReleaseContext(IntPtr phContext);

        [DllImport("winscard.dll", EntryPoint = "SCardConnectW", CharSet = CharSet.Unicode)]
        public static extern uint SCardConnect(IntPtr hContext, string szReader, uint dwShareMode, uint dwPreferredProtocols, ref IntPtr phCard, ref IntPtr pdwActiveProtocol);

        [DllImport("winscard.dll")]
        public static extern uint SCardDisconnect(IntPtr hCard, int dwDisposition);

        [DllImport("winscard.dll")]
        public static extern uint SCardTransmit(IntPtr hCard, IntPtr pioSendRequest, byte[] sendBuff, int sendBuffLen, SCARD_IO_REQUEST pioRecvRequest, byte[] recvBuff, ref int recvBuffLen);

        [DllImport("winscard.dll")]
        public static extern uint SCardControl(IntPtr hCard, int controlCode, byte[] inBuffer, int inBufferLen, byte[] outBuffer, int outBufferLen, ref int bytesReturned);

        [DllImport("winscard.dll", EntryPoint = "SCardGetStatusChangeW", CharSet = CharSet.Unicode)]
        public static extern uint SCardGetStatusChange(IntPtr hContext, int dwTimeout, [In, Out] SCARD_READERSTATE[] rgReaderStates, int cReaders);

        #endregion

        #region kernel32.dll

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        public static extern void FreeLibrary(IntPtr handle);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetProcAddress(IntPtr handle, string procName);

        #endregion
    }
}
