/*
 * Builds a small dialog in code, then points the shared MtOtaMsgs NV read and write callbacks at
 * its own handlers, replacing whatever handlers were there, and sets both to null when it closes.
 * Read and Write each send one request and set the status label. The answer comes back later
 * through a callback that may run on another thread, so each handler reposts itself to the UI
 * thread before it touches controls. The delay travels as 2 bytes, low byte first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GaldaRo;

namespace OtaServer
{
    /// <summary>
    /// Reads and writes the dongle's OTA block request delay (NV item ZCD_NV_OTA_BLOCK_REQ_DELAY, 2
    /// bytes, in milliseconds); MtOtaMsgs hands it the NV read and write responses through these
    /// delegates. It reads the delay when it opens.
    /// </summary>
    public class BlockRequestDelay : Form
    {
        public delegate void OsalNvReadRspDelegate(MtCmds.Sys.OsalNvRead.Rx osalNvReadRx);
        public delegate void OsalNvWriteRspDelegate(MtCmds.Sys.OsalNvWrite.Rx osalNvWriteRx);

        private const string moduleName = "BlockRequestDelay";

        private MsgBox msgBox = new MsgBox();
        private OtaServerUtils otaServerUtils = new OtaServerUtils();
        private TextBox tbDelay;
        private Label lblStatus;

        public BlockRequestDelay()
        {
            Text = "Block Request Delay";
            Label lblDelay = new Label();
            lblDelay.Text = "Delay (ms)";
            lblDelay.AutoSize = true;
            tbDelay = new TextBox();
            Button btnRead = new Button();
            btnRead.Text = "Read";
            btnRead.Click += new EventHandler(btnRead_Click);
            Button btnWrite = new Button();
            btnWrite.Text = "Write";
            btnWrite.Click += new EventHandler(btnWrite_Click);
            lblStatus = new Label();
            lblStatus.AutoSize = true;
            FlowLayoutPanel flpControls = new FlowLayoutPanel();
            flpControls.Dock = DockStyle.Fill;
            flpControls.Controls.AddRange(new Control[] { lblDelay, tbDelay, btnRead, btnWrite, lblStatus });
            // The flow break after Write puts the status label on its own line below the inputs.
            flpControls.SetFlowBreak(btnWrite, true);
            Controls.Add(flpControls);
            ClientSize = new Size(380, 70);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;

            // Only the latest dialog to register receives NV responses. On close both callbacks
            // are set to null, not restored to earlier handlers.
            SharedAppObjs.mtOtaMsgs.OsalNvReadRspCallback = OsalNvReadRsp;
            SharedAppObjs.mtOtaMsgs.OsalNvWriteRspCallback = OsalNvWriteRsp;
            FormClosed += delegate
            {
                SharedAppObjs.mtOtaMsgs.OsalNvReadRspCallback = null;
                SharedAppObjs.mtOtaMsgs.OsalNvWriteRspCallback = null;
            };
            // Shown reuses the Read button's handler, so the request goes out as soon as the
            // dialog appears.
            Shown += new EventHandler(btnRead_Click);
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            MtCmds.Sys.OsalNvRead.Tx osalNvReadTx = new MtCmds.Sys.OsalNvRead.Tx();
            osalNvReadTx.id = ZComDef.ZCD_NV_OTA_BLOCK_REQ_DELAY;
            osalNvReadTx.offset = 0;
            lblStatus.Text = "Reading";
            SharedAppObjs.mtOtaMsgs.MtSysOsalNvRead(osalNvReadTx);
        }

        private void btnWrite_Click(object sender, EventArgs e)
        {
            UInt16 delay;
            // UInt16.TryParse rejects negative numbers, decimals and values above 65535, so only 0
            // to 65535 is ever written.
            if (!UInt16.TryParse(tbDelay.Text.Trim(), out delay))
            {
                msgBox.UserMsgBox(this, MsgBox.MsgTypes.Warning, "Enter A Delay Of 0 To 65535 ms" + Environment.NewLine, moduleName);
                return;
            }

            MtCmds.Sys.OsalNvWrite.Tx osalNvWriteTx = new MtCmds.Sys.OsalNvWrite.Tx();
            osalNvWriteTx.id = ZComDef.ZCD_NV_OTA_BLOCK_REQ_DELAY;
            osalNvWriteTx.offset = 0;
            // Low byte first: 1000 (0x03E8) becomes { 0xE8, 0x03 }, and length is 2.
            osalNvWriteTx.value = new byte[] { (byte)delay, (byte)(delay >> 8) };
            osalNvWriteTx.length = (byte)osalNvWriteTx.value.Length;
            lblStatus.Text = "Writing";
            SharedAppObjs.mtOtaMsgs.MtSysOsalNvWrite(osalNvWriteTx);
        }

        private void OsalNvReadRsp(MtCmds.Sys.OsalNvRead.Rx osalNvReadRx)
        {
            if (InvokeRequired)
            {
                // BeginInvoke posts the call to the UI thread and returns at once. The repeated
                // call runs there, where InvokeRequired is false.
                BeginInvoke(new OsalNvReadRspDelegate(OsalNvReadRsp), osalNvReadRx);
                return;
            }

            // A success status with fewer than 2 value bytes is also shown as a failure, with the
            // status text.
            if ((osalNvReadRx.status == ZComDef.ZSuccess) && (osalNvReadRx.value != null) && (osalNvReadRx.value.Length >= 2))
            {
                // Rebuilds the value low byte first: { 0xE8, 0x03 } gives 0xE8 | 0x0300 = 1000.
                tbDelay.Text = (osalNvReadRx.value[0] | (osalNvReadRx.value[1] << 8)).ToString();
                lblStatus.Text = "Read";
            }
            else
            {
                lblStatus.Text = "Read Failed - " + otaServerUtils.GetZbErrorMsg(osalNvReadRx.status);
            }
        }

        private void OsalNvWriteRsp(MtCmds.Sys.OsalNvWrite.Rx osalNvWriteRx)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new OsalNvWriteRspDelegate(OsalNvWriteRsp), osalNvWriteRx);
                return;
            }

            // Only the status label changes; a successful write does not re-read the value.
            lblStatus.Text = (osalNvWriteRx.status == ZComDef.ZSuccess) ? "Written" : "Write Failed - " + otaServerUtils.GetZbErrorMsg(osalNvWriteRx.status);
        }
    }
}
