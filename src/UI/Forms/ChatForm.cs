/*
 * Holds the chat form's behavior. Send appends the typed message to the read-only log and clears
 * the input. Each key event in the input binds the candidate list to the text box's conversion
 * candidates if it has none. It then selects the entry matching the current candidate string, and
 * hides and unbinds the list when there is nothing to show. WndProc drops WM_CREATE before default
 * processing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AnimationModel.UI.Forms
{
    public partial class ChatForm : Form 
    {
        public ChatForm()
        {
            InitializeComponent();
            // 送信 ボタンはリターンキーに
            this.AcceptButton = btnSend;
        }

        // Xna Window Handle
        public IntPtr XnaHandle = IntPtr.Zero;

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Empty messages are ignored.
            if (txtMessage.Text.Length == 0)
                return;
            {
                // Adds a line break only between entries, so the log doesn't begin with a blank
                // line.
                if (txtLog.Text.Length > 0)
                    txtLog.Text += Environment.NewLine + txtMessage.Text;
                else
                    txtLog.Text += txtMessage.Text;
            }
            // Moves the caret to the end and scrolls, so the newest message is in view.
            txtLog.SelectionStart = txtLog.Text.Length;
            txtLog.ScrollToCaret();

            txtMessage.Clear();


        }

        protected override void WndProc(ref Message msg)
        {
            if (msg.Msg == WM_CREATE)
            {
                return;
            }

            // デフォルトのメッセージ処理を呼び出す
            base.WndProc(ref msg);
        }

        private void txtMessage_ImeStateChange(object sender, VirtualTextBox.ImeStateChangeEventArgs e)
        {
        }

        private void txtMessage_KeyDown(object sender, KeyEventArgs e)
        {
            UpdateCandidateList();
        }

        private void txtMessage_KeyPress(object sender, KeyPressEventArgs e)
        {
            UpdateCandidateList();
        }

        private void txtMessage_KeyUp(object sender, KeyEventArgs e)
        {
            UpdateCandidateList();
        }

        private void UpdateCandidateList()
        {

            // Binds only when unbound; a changed candidate list is picked up only after
            // SelectCandidate resets DataSource to null.
            if (lstCandiate.DataSource == null) {
                lstCandiate.DataSource = txtMessage.ConversionCandidate;
            }
            if (lstCandiate.DataSource != null)
            {
                SelectCandidate(txtMessage.CandiateString);
            }
        }

        /// <summary>
        /// Returns true when the list is hidden or an entry matches, and false when it is shown
        /// with no match. Errors from SetSelected are ignored.
        /// </summary>
        private Boolean SelectCandidate(string key)
        {
            List<string> CandidateList = txtMessage.ConversionCandidate;

            if (key == null || key.Length == 0 || CandidateList == null)
            {
                lstCandiate.DataSource = null;
                lstCandiate.Hide();
                return true;
            }
            else lstCandiate.Show();

            Boolean bRet = false;

            for (int i = 0; i < CandidateList.Count; i++)
            {
                if (CandidateList[i].Equals(key))
                {
                    bRet = true;
                    try {
                        lstCandiate.SetSelected(i, true);
                    } catch { ; }
                }
            }
            return bRet;
        }

        private void lstCandiate_DataSourceChanged(object sender, EventArgs e)
        {
        }

        private void ChatForm_Load(object sender, EventArgs e)
        {


        }
    }
}
