using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DravoNor.FB.ApeosPlus.CardsR.Win32
{
    /// <summary>
    /// Windows API の宣言
    /// </summary>
    public static class WinApi
    {
        #region 定数

        /// <summary>別のプロセスにデータを渡すメッセージ</summary>
        public const int WM_COPYDATA = 0x004A;

        #endregion

        #region 構造体

        /// <summary>WM_COPYDATAで文字列を渡すためのデータ</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT_FOR_STRING
        {
            /// <summary>受信側に渡す値</summary>
            public nint dwData;
            /// <summary>lpDataのバイト数(終端のnullを含む)</summary>
            public int cbData;
            /// <summary>渡す文字列(ANSI)</summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        #endregion

        #region kernel32.dll

        /// <summary>INIファイルから文字列を取得する</summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringW", CharSet = CharSet.Unicode)]
        public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        /// <summary>INIファイルから整数を取得する</summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileIntW", CharSet = CharSet.Unicode)]
        public static extern uint GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName);

        #endregion

        #region user32.dll

        /// <summary>クラス名かタイトルが一致するトップレベルウインドウを探す</summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>WM_COPYDATAで文字列を送る</summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessageForString(IntPtr hWnd, int msg, int wParam, ref COPYDATASTRUCT_FOR_STRING lParam);

        #endregion
    }
}
