using System;
using System.Windows.Forms;

namespace AnimationModel.UI.Forms
{
    partial class ChatForm
    {
        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        // ★ Windows メッセージ
        private const int WM_CREATE = 0x0001;
        private const int WM_MOVE = 0x0003;
        private const int WM_SIZE = 0x0005;
        private const int WM_ACTIVATE = 0x0006;
        private const int WM_SETTEXT = 0x000C;
        private const int WM_GETTEXT = 0x000D;
        private const int WM_GETTEXTLENGTH = 0x000E;
        private const int WM_ERASEBKGND = 0x0014;
        private const int WM_SHOWWINDOW = 0x0018;
        private const int WM_ACTIVATEAPP = 0x001C;
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int WM_WINDOWPOSCHANGING = 0x0046;
        private const int WM_WINDOWPOSCHANGED = 0x0047;
        private const int WM_STYLECHANGING = 0x007C;
        private const int WM_STYLECHANGED = 0x007D;
        private const int WM_GETICON = 0x007F;
        private const int WM_SETICON = 0x0080;
        private const int WM_NCCREATE = 0x0081;
        private const int WM_NCCALCSIZE = 0x0083;
        private const int WM_NCPAINT = 0x0085;
        private const int WM_NCACTIVATE = 0x0086;
        private const int WM_COMMAND = 0x0111;
        private const int WM_CTLCOLORBTN = 0x0135;
        private const int WM_CTLCOLORSTATIC = 0x0138;
        private const int WM_PARENTNOTIFY = 0x0210;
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

        private const int IME_CMODE_ALPHANUMERIC = 0x0;
        private const int IME_CMODE_NATIVE = 0x1;
        private const int IME_CMODE_JAPANESE = IME_CMODE_NATIVE;
        private const int IME_CMODE_KATAKANA = 0x2;  // only effect under IME_CMODE_JAPANESE
        private const int IME_CMODE_LANGUAGE = 0x3;
        private const int IME_CMODE_FULLSHAPE = 0x8;
        private const int IME_CMODE_ROMAN = 0x10;
        private const int IME_CMODE_CHARCODE = 0x20;
        private const int IME_CMODE_HANJACONVERT = 0x40;
        private const int IME_CMODE_SOFTKBD = 0x80;
        private const int IME_CMODE_NOCONVERSION = 0x100;
        private const int IME_CMODE_EUDC = 0x200;
        private const int IME_CMODE_SYMBOL = 0x400;
        private const int IME_CMODE_FIXED = 0x800;
        private const int IME_SMODE_NONE = 0x0;
        private const int IME_SMODE_PLAURALCLAUSE = 0x1;
        private const int IME_SMODE_SINGLECONVERT = 0x2;
        private const int IME_SMODE_AUTOMATIC = 0x4;
        private const int IME_SMODE_PHRASEPREDICT = 0x8;

        // ★ WM_IME_NOTIFY subcommands
        private const int IMN_CLOSESTATUSWINDOW = 0x0001;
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

        // ★ WM_IME_COMPOSITION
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

        /*
         * showInputUIWindow
         */
        private const uint ISC_SHOWUICANDIDATEWINDOW = 0x00000001;
        private const uint ISC_SHOWUICOMPOSITIONWINDOW = 0x80000000;  // from Chicago
        private const uint ISC_SHOWUIGUIDELINE = 0x40000000;
        private const uint ISC_SHOWUIALLCANDIDATEWINDOW = 0x0000000F;
        private const uint ISC_SHOWUIALL = 0xC000000F;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSend = new System.Windows.Forms.Button();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.txtFPS = new System.Windows.Forms.TextBox();
            this.lstCandiate = new System.Windows.Forms.ListBox();
            this.txtMessage = new AnimationModel.UI.Forms.VirtualTextBox();
            this.SuspendLayout();
            // 
            // btnSend
            // 
            this.btnSend.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.btnSend.Location = new System.Drawing.Point(227, 540);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(53, 23);
            this.btnSend.TabIndex = 2;
            this.btnSend.Text = "送信";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // txtLog
            // 
            this.txtLog.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.txtLog.BackColor = System.Drawing.Color.White;
            this.txtLog.BorderStyle = BorderStyle.FixedSingle;
            this.txtLog.Location = new System.Drawing.Point(511, 270);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(268, 290);
            this.txtLog.TabIndex = 4;
            this.txtLog.Text = "========================================\r\n【操作方法】\r\n　・　ＥＮＴＥＲ でチャット入力開始\r\n　・　Ｅｓｃ でプ" +
                "ログラムを終了します\r\n　・　マウスにはまだ対応できていません\r\n========================================";
            // 
            // txtFPS
            // 
            this.txtFPS.BackColor = System.Drawing.Color.FromArgb(((Int32)(((Byte)(0)))), ((Int32)(((Byte)(0)))), ((Int32)(((Byte)(192)))));
            this.txtFPS.BorderStyle = BorderStyle.FixedSingle;
            this.txtFPS.ForeColor = System.Drawing.Color.Yellow;
            this.txtFPS.Location = new System.Drawing.Point(12, 12);
            this.txtFPS.Multiline = true;
            this.txtFPS.Name = "txtFPS";
            this.txtFPS.ReadOnly = true;
            this.txtFPS.Size = new System.Drawing.Size(110, 20);
            this.txtFPS.TabIndex = 0;
            // 
            // lstCandiate
            // 
            this.lstCandiate.BorderStyle = BorderStyle.FixedSingle;
            this.lstCandiate.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((Byte)(128)));
            this.lstCandiate.FormattingEnabled = true;
            this.lstCandiate.Location = new System.Drawing.Point(12, 409);
            this.lstCandiate.Name = "lstCandiate";
            this.lstCandiate.Size = new System.Drawing.Size(77, 119);
            this.lstCandiate.TabIndex = 0;
            this.lstCandiate.Visible = false;
            this.lstCandiate.DataSourceChanged += new System.EventHandler(this.lstCandiate_DataSourceChanged);
            // 
            // txtMessage
            // 
            this.txtMessage.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.txtMessage.BorderStyle = BorderStyle.FixedSingle;
            this.txtMessage.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((Byte)(128)));
            this.txtMessage.Location = new System.Drawing.Point(12, 540);
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.Size = new System.Drawing.Size(209, 20);
            this.txtMessage.TabIndex = 3;
            this.txtMessage.ImeStateChange += new AnimationModel.UI.Forms.VirtualTextBox.ImeStateChangeEventHandler(this.txtMessage_ImeStateChange);
            this.txtMessage.KeyUp += new KeyEventHandler(this.txtMessage_KeyUp);
            this.txtMessage.KeyPress += new KeyPressEventHandler(this.txtMessage_KeyPress);
            this.txtMessage.KeyDown += new KeyEventHandler(this.txtMessage_KeyDown);
            // 
            // ChatForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(787, 562);
            this.ControlBox = false;
            this.Controls.Add(this.lstCandiate);
            this.Controls.Add(this.txtMessage);
            this.Controls.Add(this.txtFPS);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.btnSend);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChatForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Chat";
            this.Load += new EventHandler(this.ChatForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Button btnSend;
        private TextBox txtLog;
        private TextBox txtFPS;
        private VirtualTextBox txtMessage;
        private ListBox lstCandiate;

        #region DebugPutLog

        // LogID
        private static int LogID = 0;
        private static void DEBUG_LOG(byte[] b)
        {
            foreach (byte c in b)
                Convert.ToInt32(c);
        }
        private static void DEBUG_LOG(int i) { DEBUG_LOG(i.ToString()); }
        private static void DEBUG_LOG(Message msg) { DEBUG_LOG(msg.ToString()); }
        private static void DEBUG_LOG(string log)
        {
            LogID++;
        }

        #endregion
    }
}
