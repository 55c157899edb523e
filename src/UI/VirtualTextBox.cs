/*
 * A TextBox that intercepts IME window messages and mirrors the IME state into public properties:
 * the string being composed, its clauses and their attributes, the clause under conversion, the
 * committed result, and the current candidate page. WndProc drives all of it. WM_IME_COMPOSITION
 * fills the composition fields, and WM_IME_NOTIFY refreshes the conversion mode or the candidate
 * data. When the candidate list opens, the message is not passed to the base control. The
 * conversion mode is reduced to one of five states held in imeState and announced through
 * ImeStateChange. Every method that calls into imm32 takes the input context from the window
 * handle and releases it before returning.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace AnimationModel.UI.Forms
{
    public class VirtualTextBox : TextBox
    {
        #region Windows message

        /// <summary>
        /// Win32 message ids, compared with msg.Msg in WndProc.
        /// </summary>
        private const int WM_KEYUP = 0x0101;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_IME_STARTCOMPOSITION = 0x010D;
        private const int WM_IME_ENDCOMPOSITION = 0x010E;
        private const int WM_IME_COMPOSITION = 0x010F;
        private const int WM_IME_SETCONTEXT = 0x0281;
        private const int WM_IME_NOTIFY = 0x0282;
        private const int WM_IME_REQUEST = 0x0288;
        private const int WM_PRINT = 0x0317;
        private const int WM_PRINTCLIENT = 0x0318;

        #endregion

        #region ImeConversionMode

        // ime conversion mode [dwConversion]
        private const int IME_CMODE_ALPHANUMERIC = 0x0000;
        /// <summary>
        /// Conversion-mode bits. GetImmGetConversionStatus tests FULLSHAPE, KATAKANA and NATIVE,
        /// and SetImeStatus combines them into the five modes.
        /// </summary>
        private const int IME_CMODE_NATIVE = 0x0001;
        private const int IME_CMODE_JAPANESE = IME_CMODE_NATIVE;
        private const int IME_CMODE_KATAKANA = 0x0002;
        private const int IME_CMODE_LANGUAGE = 0x0003;
        private const int IME_CMODE_FULLSHAPE = 0x0008;
        private const int IME_CMODE_ROMAN = 0x0010;
        private const int IME_CMODE_CHARCODE = 0x0020;
        private const int IME_CMODE_HANJACONVERT = 0x0040;
        private const int IME_CMODE_SOFTKBD = 0x0080;
        private const int IME_CMODE_NOCONVERSION = 0x0100;
        private const int IME_CMODE_EUDC = 0x0200;
        private const int IME_CMODE_SYMBOL = 0x0400;
        private const int IME_CMODE_FIXED = 0x0800;

        // ime sentence mode [dwSentence]
        private const int IME_SMODE_NONE = 0x0000;
        /// <summary>
        /// Sentence-mode bits, the second value reported by ImmGetConversionStatus.
        /// </summary>
        private const int IME_SMODE_PLAURALCLAUSE = 0x0001;
        private const int IME_SMODE_SINGLECONVERT = 0x0002;
        private const int IME_SMODE_AUTOMATIC = 0x0004;
        private const int IME_SMODE_PHRASEPREDICT = 0x0008;

        #endregion

        #region IMEmessage

        // ime message [wParam]
        private const int IMN_CLOSESTATUSWINDOW = 0x0001;
        /// <summary>
        /// Notification codes carried in the wParam of WM_IME_NOTIFY, on which WndProc switches.
        /// </summary>
        private const int IMN_OPENSTATUSWINDOW = 0x0002;
        private const int IMN_CHANGECANDIDATE = 0x0003;
        private const int IMN_CLOSECANDIDATE = 0x0004;
        private const int IMN_OPENCANDIDATE = 0x0005;
        private const int IMN_SETCONVERSIONMODE = 0x0006;
        private const int IMN_SETSENTENCEMODE = 0x0007;
        private const int IMN_SETOPENSTATUS = 0x0008;
        private const int IMN_SETCANDIDATEPOS = 0x0009;
        private const int IMN_SETCOMPOSITIONFONT = 0x000A;
        private const int IMN_SETCOMPOSITIONWINDOW = 0x000B;
        private const int IMN_SETSTATUSWINDOWPOS = 0x000C;
        private const int IMN_GUIDELINE = 0x000D;
        private const int IMN_PRIVATE = 0x000E;

        #endregion

        #region IMEstatus

        /// <summary>
        /// In the lParam of WM_IME_COMPOSITION these flags say which parts of the composition
        /// changed. Passed as dwIndex to ImmGetCompositionString, they choose which part to read.
        /// </summary>
        private const int GCS_COMPREADSTR = 0x0001;
        private const int GCS_COMPREADATTR = 0x0002;
        private const int GCS_COMPREADCLAUSE = 0x0004;
        private const int GCS_COMPSTR = 0x0008;
        private const int GCS_COMPATTR = 0x0010;
        private const int GCS_COMPCLAUSE = 0x0020;
        private const int GCS_CURSORPOS = 0x0080;
        private const int GCS_DELTASTART = 0x0100;
        private const int GCS_RESULTREADSTR = 0x0200;
        private const int GCS_RESULTREADCLAUSE = 0x0400;
        private const int GCS_RESULTSTR = 0x0800;
        private const int GCS_RESULTCLAUSE = 0x1000;

        #endregion

        // ImmAssociateContextEx: give the window its default input context back
        private const int IACE_DEFAULT = 0x0010;

        private const uint ISC_SHOWUICANDIDATEWINDOW = 0x00000001;
        private const uint ISC_SHOWUICOMPOSITIONWINDOW = 0x80000000;
        private const uint ISC_SHOWUIGUIDELINE = 0x40000000;
        private const uint ISC_SHOWUIALLCANDIDATEWINDOW = 0x0000000F;
        private const uint ISC_SHOWUIALL = 0xC000000F;

        /// <summary>
        /// Each context obtained through ImmGetContext is handed back through ImmReleaseContext
        /// with the same window handle.
        /// </summary>
        [DllImport("imm32.dll")]
        private static extern IntPtr ImmGetContext(IntPtr hWnd);
        [DllImport("imm32.dll")]
        private static extern int ImmReleaseContext(IntPtr hWnd, IntPtr hIMC);
        [DllImport("imm32.dll")]
        private static extern int ImmGetConversionStatus(IntPtr hIMC, ref int lpfdwConversion, ref int lpfdwSentence);
        [DllImport("imm32.dll")]
        private static extern bool ImmSetConversionStatus(IntPtr hIMC, int fdwConversion, int fdwSentence);
        [DllImport("imm32.dll")]
        private static extern int ImmGetCompositionString(IntPtr hIMC, int dwIndex, byte[] lpBuf, int dwBufLen);
        [DllImport("imm32.dll")]
        private static extern int ImmGetCandidateList(IntPtr hIMC, int dwIndex, byte[] lpBuf, int dwBufLen);
        [DllImport("imm32.dll")]
        private static extern int ImmGetCandidateListCount(IntPtr hIMC, ref int lpdwListCount);
        [DllImport("imm32.dll")]
        private static extern IntPtr ImmAssociateContext(IntPtr hWnd, IntPtr hIMC);
        [DllImport("imm32.dll")]
        private static extern IntPtr ImmAssociateContextEx(IntPtr hWnd, IntPtr hIMC, int dwFlags);


        /// <summary>
        /// The IME's attribute of a composition clause: under conversion, or converted.
        /// </summary>
        public enum ClauseAttributeList
        {
            /// <summary>
            /// Compared with the first attribute byte of each clause.
            /// </summary>
            ATTR_TARGET_CONVERTED = 1,
            ATTR_CONVERTED = 2
        }

        #region LOG

        /// <summary>
        /// Incremented by each call to DEBUG_LOG(string).
        /// </summary>
        private static int LogID = 0;
        #endregion

        /// <summary>
        /// Set once the first IMN_OPENSTATUSWINDOW has switched the IME to alphanumeric mode, so
        /// later status windows leave the mode alone.
        /// </summary>
        private bool IsInitialize;

        /// <summary>
        /// clauseString and clauseAttribute are parallel arrays with one entry per clause. Both are
        /// null when lParam is zero or after a result is committed without a composition update.
        /// </summary>
        private string[] clauseString;
        public string[] ClauseString { get { return clauseString; } }

        private int[] clauseAttribute;
        public int[] ClauseAttribute { get { return clauseAttribute; } }

        /// <summary>
        /// Set to the text of a clause whose first attribute byte is ATTR_TARGET_CONVERTED.
        /// </summary>
        private string candiateString = string.Empty;
        public string CandiateString { get { return candiateString; } }

        /// <summary>
        /// editingString is the uncommitted composition; editedString is the last committed result
        /// string.
        /// </summary>
        private string editingString = string.Empty;
        public string EditingString { get { return editingString; } }

        private string editedString = string.Empty;
        public string EditedString { get { return editedString; } }

        /// <summary>
        /// The candidate list, its page start, page size and total count are filled when the
        /// candidate list opens and reset when it closes.
        /// </summary>
        private List<string> conversionCandidate;
        public List<string> ConversionCandidate { get { return conversionCandidate; } }

        private int candiatePage;
        public int CandiatePage { get { return candiatePage; } }

        private int candiateCount;
        public int CandiateCount { get { return candiateCount; } }

        private int candiateCountAll;
        public int CandiateCountAll { get { return candiateCountAll; } }

        /// <summary>
        /// imeState indexes the parallel arrays imeStateName and imeStateMark. The indexes follow
        /// the numbering that SetImeStatus accepts and that GetImmGetConversionStatus produces.
        /// </summary>
        private int imeState;
        public int ImeState { get { return imeState; } }
        private string[] imeStateName = new string[] { "ひらがな", "全角カタカナ", "全角英数", "半角カタカナ", "半角英数" };
        public string[] ImeStateName { get { return imeStateName; } }
        private string[] imeStateMark = new string[] { "あ", "カ", "Ａ", "_ｶ", "_A" };
        public string[] ImeStateMark { get { return imeStateMark; } }


        #region DEBUG (開発者向け)
        /// <summary>
        /// The byte, int and Message overloads end in the string overload, which only increments
        /// LogID. The byte overload converts each byte without keeping the value.
        /// </summary>
        private static void DEBUG_LOG(byte[] b)
        {
            foreach (var _b in b)
            {
                Convert.ToInt32(_b);
            }

        }

        private static void DEBUG_LOG(int i)
        {
            DEBUG_LOG(i.ToString());
        }

        private static void DEBUG_LOG(Message msg)
        {
            DEBUG_LOG(msg.ToString());
        }

        private static void DEBUG_LOG(string log)
        {
            VirtualTextBox.LogID++;
        }
        #endregion

        /// <summary>
        /// Returns -1 and leaves imeState unchanged when the status query returns 0. Otherwise it
        /// maps three bits to a state. For example, conversion 0x0B (NATIVE, KATAKANA and FULLSHAPE
        /// all set) gives 1. Any combination outside the first four branches falls to 4; for
        /// example, 0x0001 (NATIVE set, half-width) does.
        /// </summary>
        private int GetImmGetConversionStatus()
        {
            IntPtr hIMC = ImmGetContext(this.Handle);

            int dwConversion = 0;
            int dwSentence = 0;
            int b = VirtualTextBox.ImmGetConversionStatus(hIMC, ref dwConversion, ref dwSentence);

            ImmReleaseContext(this.Handle, hIMC);

            // The context is already released here, so the early return does not need to release
            // it.
            if (b == 0) return -1;

            bool z = (dwConversion & IME_CMODE_FULLSHAPE) != 0; // 1000 =0:半角 1:全角 z
            bool c = (dwConversion & IME_CMODE_KATAKANA) != 0;  // 0010 =0:ひらがな 1:カタカナ c
            bool h = (dwConversion & IME_CMODE_NATIVE) != 0;    // 0001 =0:英数 1:かな h

            if (h && !c && z)
            {
                imeState = 0;
            }
            else if (h && c && z)
            {
                imeState = 1;
            }
            else if (!h && !c && z)
            {
                imeState = 2;
            }
            else if (h && c && !z)
            {
                imeState = 3;
            }
            else
            {
                imeState = 4;
            }

            return ImeState;
        }

        /// <summary>
        /// A negative CMode or SMode means "keep the current value": the current status is read
        /// first and substituted. SetImeStatus uses -1 so the sentence mode is kept.
        /// </summary>
        private bool SetImmSetConversionStatus(int CMode, int SMode)
        {
            IntPtr hIMC = ImmGetContext(this.Handle);

            if (CMode < 0 || SMode < 0)
            {
                int iCM = 0, iSM = 0;

                ImmGetConversionStatus(hIMC, ref iCM, ref iSM);

                if (CMode < 0) CMode = iCM;
                if (SMode < 0) SMode = iSM;

            }

            // The result of ImmSetConversionStatus is the return value; the context is released in
            // either case.
            var r = ImmSetConversionStatus(hIMC, CMode, SMode);

            ImmReleaseContext(this.Handle, hIMC);

            return r;
        }

        /// <summary>
        /// 入力モードの変更
        /// </summary>
        public bool SetImeStatus(int status)
        {
            int CMode = 0;

            // Status 0 to 4 follows imeState's numbering. Any other value throws
            // NotSupportedException before the IME is touched.
            switch (status)
            {
                // ひらがな
                // ===================================
                case 0:
                    CMode = IME_CMODE_JAPANESE | IME_CMODE_FULLSHAPE;//9
                    break;

                // 全角カタカナ
                // ===================================
                case 1:
                    CMode = IME_CMODE_JAPANESE | IME_CMODE_KATAKANA | IME_CMODE_FULLSHAPE;//11
                    break;

                // 全角英数
                // ===================================
                case 2:
                    CMode = IME_CMODE_FULLSHAPE;//8
                    break;

                // 半角カナ
                // ===================================
                case 3:
                    CMode = IME_CMODE_KATAKANA | IME_CMODE_JAPANESE;//3
                    break;

                // 半角英数
                // ===================================
                case 4:
                    CMode = IME_CMODE_ALPHANUMERIC;//0
                    break;

                default:
                    throw new NotSupportedException("対象外の入力モードです");

            }

            // After setting, the status is read back so that imeState reflects what the IME
            // reports, and then the event is raised. The method returns true whatever the set call
            // returned.
            SetImmSetConversionStatus(CMode, -1);

            GetImmGetConversionStatus();

            AddImeStateChangeEvent();

            return true;
        }

        /// <summary>
        /// With true, the box gets its default input context back; with false, no context is
        /// associated. The method always returns true.
        /// </summary>
        public bool SetImmAssociateContext(bool flag)
        {
            IntPtr hIMC = ImmGetContext(this.Handle);

            // true gives the box its default input context back; false associates none, which
            // turns the IME off for the box.
            int flags = flag ? IACE_DEFAULT : 0;

            ImmAssociateContextEx(this.Handle, flag ? hIMC : IntPtr.Zero, flags);

            ImmReleaseContext(this.Handle, hIMC);

            return true;
        }


        /// <summary>
        /// The first call, with a null buffer and length 0, returns the size in bytes; the second
        /// call fills a buffer of that size. A size of 0 means there is no list: the context is
        /// released and the earlier candidate fields are left as they were.
        /// </summary>
        private void ImmGetCandidateList()
        {
            IntPtr hIMC = ImmGetContext(this.Handle);

            var byteLen = ImmGetCandidateList(hIMC, 0, null, 0);

            if (byteLen == 0)
            {
                ImmReleaseContext(this.Handle, hIMC);
                return;
            }

            var b = new byte[byteLen];

            ImmGetCandidateList(hIMC, 0, b, byteLen);

            ImmReleaseContext(this.Handle, hIMC);

            // 構造体取得
            var parameter = new Dictionary<string, int>();
            // Seven 32-bit header fields are read at 4-byte steps from the start of the
            // candidate-list buffer: total size, style, candidate count, selection, page start,
            // page size, and the offset of the first candidate string.
            parameter.Add("SIZE", BitConverter.ToInt32(b, 0));
            parameter.Add("STYLE", BitConverter.ToInt32(b, 4));
            parameter.Add("COUNT", BitConverter.ToInt32(b, 8));
            parameter.Add("SELECTION", BitConverter.ToInt32(b, 12));
            parameter.Add("PAGE_START", BitConverter.ToInt32(b, 16));
            parameter.Add("PAGE_SIZE", BitConverter.ToInt32(b, 20));
            parameter.Add("OFFSET", BitConverter.ToInt32(b, 24));

            // 変換入力補完ワード取得

            var len = parameter["SIZE"] - parameter["OFFSET"];
            var lastStr = new byte[len];
            System.Buffer.BlockCopy(b, parameter["OFFSET"] - 1, lastStr, 0, len);
            string str = System.Text.Encoding.Default.GetString(lastStr);

            var values = str.Split(new string[] { "\0" }, StringSplitOptions.RemoveEmptyEntries);

            // Page size, total count and page start are copied straight from the header. The
            // candidate list is rebuilt from scratch on every open.
            candiateCount = parameter["PAGE_SIZE"];
            candiateCountAll = parameter["COUNT"];
            candiatePage = parameter["PAGE_START"];
            conversionCandidate = new List<string>();
            foreach (var v in values)
            {
                conversionCandidate.Add(v);
            }

        }

        /// <summary>
        /// override WndProc
        /// </summary>
        /// <param name="msg">Message</param>
        protected override void WndProc(ref Message msg)
        {
            // When set, the message is not passed to base.WndProc.
            var exitFlg = false;

            var m = msg.Msg;
            // Through Int64, so a 64-bit parameter above the 32-bit range is cut, not an overflow.
            var wparam = (int)msg.WParam.ToInt64();
            var lparam = (int)msg.LParam.ToInt64();

            switch (m)
            {

                // 変換処理を行っている時に入力された文字
                // ===================================
                case WM_IME_COMPOSITION:

                    // A zero lParam carries no change flags, so every composition field is cleared
                    // before the flag checks below.
                    if (lparam == 0)
                    {
                        editedString = string.Empty;
                        editingString = string.Empty;
                        candiateString = string.Empty;
                        clauseString = null;
                        clauseAttribute = null;
                    }

                    // 編集中文字列
                    if ((lparam & GCS_COMPSTR) != 0)
                    {
                        // The composition is re-encoded with Encoding.Default so that the byte
                        // offsets the IME gives for clauses can index into buff and into the
                        // attribute bytes.
                        editingString = GetImmGetCompositionString(GCS_COMPSTR);

                        var buff = System.Text.Encoding.Default.GetBytes(editingString);

                        var attributes = GetImmGetCompositionByte(GCS_COMPATTR);

                        // start holds clause boundaries as byte offsets, so n + 1 boundaries give
                        // n clauses. For example, [0, 4, 6] gives bytes 0–3 and bytes 4–5.
                        var start = GetImmGetCompositionInt32(GCS_COMPCLAUSE);

                        // The attribute bytes follow the composition string, so the same clause
                        // offsets index them. The first attribute byte of each clause becomes its
                        // clauseAttribute.

                        clauseString = new string[start.Length - 1];

                        clauseAttribute = new int[start.Length - 1];


                        for (int i = 0; i < start.Length - 1; i++)
                        {
                            var b_start = start[i];

                            var b_length = start[i + 1] - start[i];

                            var s = System.Text.Encoding.Default.GetString(buff, b_start, b_length);

                            byte[] clauseAttributes = new byte[b_length];
                            Buffer.BlockCopy(attributes, b_start, clauseAttributes, 0, b_length);

                            clauseString[i] = s;

                            clauseAttribute[i] = clauseAttributes[0];

                            // This attribute marks the clause currently targeted for conversion.
                            if (clauseAttributes[0] == (int)ClauseAttributeList.ATTR_TARGET_CONVERTED)
                            {
                                candiateString = s;  // 変換中の文節
                            }

                        }

                        // A composition update alone returns here without calling base.WndProc, so
                        // the control does no default handling of it. A result that comes with it
                        // is kept, and the default handling puts it into the box.
                        if ((lparam & GCS_RESULTSTR) == 0)
                            return;
                        editedString = GetImmGetCompositionString(GCS_RESULTSTR);
                        break;
                    }


                    // 確定した文字列
                    if ((lparam & GCS_RESULTSTR) != 0)
                    {
                        // A result without a composition update stores the committed string and
                        // clears the composition fields. Default handling then follows at the end.
                        editedString = GetImmGetCompositionString(GCS_RESULTSTR);
                        editingString = string.Empty;
                        candiateString = string.Empty;
                        clauseString = null;
                        clauseAttribute = null;
                    }

                    break;

                // IMEの状態を変更
                // ======================================
                case WM_IME_NOTIFY:
                    // wParam tells which part of the IME state changed.
                    switch (wparam)
                    {

                        // 文字の変形 (ひらカナ・全角全角) or カナ漢字入力 オン/オフ切り替え
                        // ==========================
                        case IMN_SETCONVERSIONMODE:
                            // The conversion mode is read again into imeState, and ImeStateChange
                            // is raised with the new value.
                            var state = GetImmGetConversionStatus();
                            DEBUG_LOG("モード変更 : " + state.ToString());
                            AddImeStateChangeEvent();
                            break;

                        // These notices change nothing here and go on to the base control.
                        case IMN_SETSENTENCEMODE:// ７
                        case IMN_SETOPENSTATUS:  // ８
                        case IMN_SETCANDIDATEPOS: // ９
                        case IMN_SETCOMPOSITIONFONT: // １０
                        case IMN_SETCOMPOSITIONWINDOW: // １１

                            break;

                        // The candidate page is read into the properties, and the message is kept
                        // from the base control.
                        case IMN_OPENCANDIDATE:
                            ImmGetCandidateList();

                            // 変換候補のウインドウを表示しない
                            exitFlg = true;

                            break;

                        case IMN_CHANGECANDIDATE: // 変換候補

                            break;

                        // Closing the candidate window clears the candidate list and its counts.
                        case IMN_CLOSECANDIDATE: // 変換候補非表示
                            conversionCandidate = null;
                            candiatePage = 0;
                            candiateCount = 0;
                            candiateCountAll = 0;

                            break;


                        case IMN_OPENSTATUSWINDOW:

                            // Only the first status window switches the IME to alphanumeric mode;
                            // the sentence mode is kept through -1.
                            if (!IsInitialize)
                            {
                                // 初期化
                                SetImmSetConversionStatus(IME_CMODE_ALPHANUMERIC, -1);
                                AddImeStateChangeEvent();

                                IsInitialize = true;
                            }

                            break;

                        default:

                            break;
                    }


                    break;

                // IMEが切り替わった
                // ====================================
                case WM_IME_SETCONTEXT:

                    break;
            }

            // Every message except an opened candidate list, and a composition update that arrives
            // without a result, reaches the default TextBox handling.
            if (!exitFlg)
            {
                base.WndProc(ref msg);
            }
        }


        #region EVENTS

        public delegate void ImeStateChangeEventHandler(object sender, ImeStateChangeEventArgs e);

        /// <summary>
        /// Backs the explicit add and remove accessors of ImeStateChange.
        /// </summary>
        private ImeStateChangeEventHandler StateChangeHandler;

        [Serializable()]
        public class ImeStateChangeEventArgs : EventArgs
        {
            private int state;
            public ImeStateChangeEventArgs()
                : base()
            {
            }

            public ImeStateChangeEventArgs(int state)
                : base()
            {
                this.state = state;
            }

            public int State { get { return state; } set { state = value; } }
        }
        /// <summary>
        /// 変換状態変更イベント
        /// </summary>
        public event ImeStateChangeEventHandler ImeStateChange
        {
            add
            {
                this.StateChangeHandler += value;
            }
            remove
            {
                this.StateChangeHandler -= value;
            }
        }

        /// <summary>
        /// 変換状態変更イベントを発行する
        /// </summary>
        private void AddImeStateChangeEvent()
        {
            // Raised with the current imeState. Nothing happens when there are no subscribers.
            if (this.StateChangeHandler != null) this.StateChangeHandler(this, new ImeStateChangeEventArgs(ImeState));
        }
        #endregion

        /// <summary>
        /// Decoded with the system default code page, the same encoding WndProc uses to turn the
        /// composition back into bytes.
        /// </summary>
        private string GetImmGetCompositionString(int param)
        {
            var ret = GetImmGetCompositionByte(param);

            return System.Text.Encoding.Default.GetString(ret);
        }

        /// <summary>
        /// Used for GCS_COMPCLAUSE, whose data is an array of 32-bit clause offsets.
        /// </summary>
        private int[] GetImmGetCompositionInt32(int param)
        {
            var ret = GetImmGetCompositionByte(param);

            return Byte2Int(ret);
        }

        /// <summary>
        /// The call with a zero-length buffer returns the byte count needed; the second call fills
        /// an array of that size.
        /// </summary>
        private byte[] GetImmGetCompositionByte(int param)
        {
            IntPtr hIMC = ImmGetContext(this.Handle);

            var b = ImmGetCompositionString(hIMC, param, new byte[0], 0);
            var bytes = new byte[b];
            ImmGetCompositionString(hIMC, param, bytes, b);

            ImmReleaseContext(this.Handle, hIMC);

            return bytes;
        }

        /// <summary>
        /// Each group of four bytes becomes one int through BitConverter, and 1 to 3 leftover bytes
        /// are dropped. For example, 10 bytes give 2 ints.
        /// </summary>
        private int[] Byte2Int(byte[] b)
        {
            var c = b.Length / 4;

            var ret = new int[c];

            for (int i = 0; i < c; i++)
            {
                var o = new byte[4];
                Buffer.BlockCopy(b, i * 4, o, 0, 4);
                ret[i] = BitConverter.ToInt32(o, 0);
            }

            return ret;
        }

        /// <summary>
        /// GetCharIndexFromPositionだとStringTrimmingEllipsisの場合にうまくX座標を取れなかったので作成した
        /// </summary>
        /// <param name="index">取得したいcharIndex</param>
        /// <returns>指定したインデックスの文字の開始位置座標</returns>
        public Point GetCharPositionFromIndex(int index)
        {
            // Y = 2 sits inside the first text line. A negative index, or an empty box (where Mono
            // finds no character at any x), returns x = 0.
            var p = new Point(0, 2);
            if (index < 0 || this.TextLength == 0)
            {
                return p;
            }
            // Each pixel column from 0 to Width - 1 is probed with GetCharIndexFromPosition. lastX
            // keeps the first x at which the returned index grew. The scan stops as soon as the
            // requested index appears. If it never appears, p.X ends at Width - 1.
            var tempIndex = 0;
            var lastX = 0;
            for (int i = 0; i < this.Width; i++)
            {
                p.X = i;
                var pi = this.GetCharIndexFromPosition(p);
                if (tempIndex < pi)
                {
                    tempIndex = pi;
                    lastX = i;
                }
                if (index == pi)
                {
                    break;
                }
            }

            //最終文字選択時に前の文字のxを取ってしまうので最後の文字だけは手動計算
            if (p.X == (this.Width - 1))
            {

                // When the scan reached the last column, the x is computed instead: lastX plus the
                // measured width of the last character plus 3. For example, lastX 40 and a width
                // of 7.2 give 40 + 7 + 3 = 50.
                var g = CreateGraphics();
                var sf = new StringFormat();
                //最後の文字の範囲を得られるように設定
                CharacterRange[] cr = { new CharacterRange(this.Text.Length - 1, 1) };
                sf.SetMeasurableCharacterRanges(cr);

                //最後の文字の情報を取得
                RectangleF r = this.ClientRectangle;
                var region = g.MeasureCharacterRanges(this.Text, this.Font, r, sf);
                RectangleF b1 = region[0].GetBounds(g);
                region[0].Dispose();
                sf.Dispose();
                g.Dispose();

                p.X = lastX + (int)b1.Width + 3;//三桁位増やさないと上手く座標が取れない

            }

            return p;
        }

        /// <summary>
        /// 現在のカーソルポジションを取得する
        /// </summary>
        /// <returns>現在のキャレットのポイント</returns>
        public Point GetCurrentCursorPosition()
        {
            // The caret index is SelectionStart. A caret whose index the scan does not find takes
            // the measured branch in GetCharPositionFromIndex.
            return GetCharPositionFromIndex(this.SelectionStart);
        }
    }
}
