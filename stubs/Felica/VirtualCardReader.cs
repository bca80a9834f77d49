// Stand-in for the PC/SC service (WinSCard), a FeliCa card reader and the card on it, which can't be
// had here: a FelicaManager whose internal virtual WinApi_* wrappers play a simulated service and
// reader instead of calling WinSCard.dll and kernel32.dll. The service is down or up; there is no
// reader or one; a card (its IDm) is put on or taken off, seen through SCardGetStatusChange's
// current/event states; SCardTransmit answers GET DATA with the IDm and SCardControl answers the
// reader's escape command with its serial number, in the byte layouts FelicaManager reads; a read
// can be made to fail. Each established context is its own handle; a call on a released one fails,
// and releasing it ends a wait in progress on it. Compiled into the test project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace DravoNor.FB.ApeosPlus.CardsR.Felica
{
    internal class VirtualCardReader : FelicaManager
    {
        private const uint SCARD_E_INVALID_HANDLE = 0x80100003;
        private const uint SCARD_E_NO_SMARTCARD = 0x8010000C;
        private const uint SCARD_E_UNKNOWN_READER = 0x80100009;
        private const uint SCARD_E_NO_READERS_AVAILABLE = 0x8010002E;
        private const uint SCARD_W_REMOVED_CARD = 0x80100069;
        private const uint SCARD_STATE_CHANGED = 0x00000002;
        private const uint SCARD_STATE_EMPTY = 0x00000010;
        private const int EscapeControlCode = 0x3136B0;

        private readonly object _lock = new object();
        private bool _serviceUp;
        private string _readerName;
        private string _serialNumber;
        private byte[] _cardIdm;
        private bool _readFails;
        private readonly HashSet<IntPtr> _contexts = new HashSet<IntPtr>();
        private int _lastContext;

        /// <summary>Starts or stops the PC/SC service.</summary>
        public bool ServiceUp { set { Change(() => _serviceUp = value); } }

        /// <summary>Plugs a reader in (its name and serial number) or, with null, unplugs it.</summary>
        public void PlugReader(string name, string serialNumber)
        {
            Change(() => { _readerName = name; _serialNumber = serialNumber; });
        }

        /// <summary>Puts a card with this IDm on the reader or, with null, takes it off.</summary>
        public byte[] Card { set { Change(() => _cardIdm = value); } }

        /// <summary>Makes reading the card fail.</summary>
        public bool ReadFails { set { Change(() => _readFails = value); } }

        private void Change(Action change)
        {
            lock (_lock)
            {
                change();
                Monitor.PulseAll(_lock);
            }
        }

        private uint ReaderState()
        {
            return _cardIdm != null ? WinScardApi.SCARD_STATE_PRESENT : SCARD_STATE_EMPTY;
        }

        internal override uint WinApi_SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext)
        {
            lock (_lock)
            {
                phContext = _serviceUp ? new IntPtr(++_lastContext) : IntPtr.Zero;
                if (!_serviceUp)
                {
                    return WinScardApi.SCARD_E_NO_SERVICE;
                }
                _contexts.Add(phContext);
                return WinScardApi.SCARD_S_SUCCESS;
            }
        }

        internal override uint WinApi_SCardReleaseContext(IntPtr phContext)
        {
            lock (_lock)
            {
                bool released = _contexts.Remove(phContext);
                Monitor.PulseAll(_lock);
                return released ? WinScardApi.SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
            }
        }

        internal override uint WinApi_SCardListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, ref uint pcchReaders)
        {
            lock (_lock)
            {
                if (!_contexts.Contains(hContext))
                {
                    return SCARD_E_INVALID_HANDLE;
                }
                if (!_serviceUp)
                {
                    return WinScardApi.SCARD_E_NO_SERVICE;
                }
                if (_readerName == null)
                {
                    return SCARD_E_NO_READERS_AVAILABLE;
                }
                // A multi-string: each name ends with a NUL, and one more NUL ends the list.
                string names = _readerName + "\0\0";
                if (mszReaders != null)
                {
                    byte[] bytes = Encoding.Unicode.GetBytes(names);
                    Array.Copy(bytes, mszReaders, Math.Min(bytes.Length, mszReaders.Length));
                }
                pcchReaders = (uint)names.Length;
                return WinScardApi.SCARD_S_SUCCESS;
            }
        }

        internal override uint WinApi_SCardGetStatusChange(IntPtr hContext, int dwTimeout, WinScardApi.SCARD_READERSTATE[] rgReaderStates, int cReaders)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(dwTimeout);
            lock (_lock)
            {
                while (true)
                {
                    if (!_contexts.Contains(hContext))
                    {
                        return SCARD_E_INVALID_HANDLE;
                    }
                    if (!_serviceUp)
                    {
                        return WinScardApi.SCARD_E_NO_SERVICE;
                    }
                    if (_readerName == null || rgReaderStates.Take(cReaders).Any(s => s.szReader != _readerName))
                    {
                        return SCARD_E_UNKNOWN_READER;
                    }
                    uint state = ReaderState();
                    bool changed = false;
                    for (int i = 0; i < cReaders; i++)
                    {
                        uint known = rgReaderStates[i].dwCurrentState & ~SCARD_STATE_CHANGED;
                        if (known != state)
                        {
                            rgReaderStates[i].dwEventState = state | (known == WinScardApi.SCARD_STATE_UNAWARE ? 0 : SCARD_STATE_CHANGED);
                            changed = true;
                        }
                    }
                    TimeSpan left = end - DateTime.UtcNow;
                    if (changed)
                    {
                        return WinScardApi.SCARD_S_SUCCESS;
                    }
                    if (left <= TimeSpan.Zero)
                    {
                        return (uint)WinScardApi.PCSC_ERROR_CODE.SCARD_E_TIMEOUT;
                    }
                    Monitor.Wait(_lock, left);
                }
            }
        }

        internal override uint WinApi_SCardConnect(IntPtr hContext, string szReader, uint dwShareMode, uint dwPreferredProtocols, ref IntPtr phCard, ref IntPtr pdwActiveProtocol)
        {
            lock (_lock)
            {
                if (!_contexts.Contains(hContext))
                {
                    return SCARD_E_INVALID_HANDLE;
                }
                if (szReader != _readerName || _cardIdm == null)
                {
                    return SCARD_E_NO_SMARTCARD;
                }
                phCard = new IntPtr(2);
                pdwActiveProtocol = new IntPtr(dwPreferredProtocols);
                return WinScardApi.SCARD_S_SUCCESS;
            }
        }

        internal override uint WinApi_SCardDisconnect(IntPtr hCard, int dwDisposition)
        {
            return WinScardApi.SCARD_S_SUCCESS;
        }

        internal override uint WinApi_SCardTransmit(IntPtr hCard, IntPtr pioSendRequest, byte[] sendBuff, int sendBuffLen, WinScardApi.SCARD_IO_REQUEST pioRecvRequest, byte[] recvBuff, ref int recvBuffLen)
        {
            lock (_lock)
            {
                // GET DATA (FF CA 00 00): the IDm followed by the status word 90 00.
                if (hCard == IntPtr.Zero || _cardIdm == null || _readFails || !sendBuff.Take(4).SequenceEqual(new byte[] { 0xFF, 0xCA, 0x00, 0x00 }))
                {
                    return SCARD_W_REMOVED_CARD;
                }
                byte[] answer = _cardIdm.Concat(new byte[] { 0x90, 0x00 }).ToArray();
                Array.Copy(answer, recvBuff, answer.Length);
                recvBuffLen = answer.Length;
                return WinScardApi.SCARD_S_SUCCESS;
            }
        }

        internal override uint WinApi_SCardControl(IntPtr hCard, int controlCode, byte[] inBuffer, int inBufferLen, byte[] outBuffer, int outBufferLen, ref int bytesReturned)
        {
            lock (_lock)
            {
                // The reader's escape command C0 08: its serial number in ASCII, ended by a NUL.
                if (hCard == IntPtr.Zero || controlCode != EscapeControlCode || !inBuffer.SequenceEqual(new byte[] { 0xC0, 0x08 }))
                {
                    return SCARD_W_REMOVED_CARD;
                }
                byte[] answer = Encoding.ASCII.GetBytes(_serialNumber + "\0");
                Array.Copy(answer, outBuffer, answer.Length);
                bytesReturned = answer.Length;
                return WinScardApi.SCARD_S_SUCCESS;
            }
        }

        internal override IntPtr WinApi_LoadLibrary(string dllName)
        {
            return new IntPtr(3);
        }

        internal override void WinApi_FreeLibrary(IntPtr handle)
        {
        }

        internal override IntPtr WinApi_GetProcAddress(IntPtr handle, string procName)
        {
            return new IntPtr(4);
        }
    }
}
