/*
 * Modal dialog offering every DeviceFamily value in a drop-down list: a caller preselects one with
 * SetDeviceFamily, shows the dialog and, on OK, reads the choice back with GetDeviceFamily.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SerialBootTool
{
    /// <summary>
    /// Dialog that picks the device family; Ask means the choice is asked again at every start.
    /// </summary>
    public class DeviceFamilySelect : Form
    {
        public enum DeviceFamily
        {
            Ask,
            BLE,
            RF4CE,
            ZIGBEE
        }

        private ComboBox cbDeviceFamily = new ComboBox();
        private Button btnOk = new Button();
        private Button btnCancel = new Button();

        public DeviceFamilySelect()
        {
            Text = "Select Device Family";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(260, 90);

            // DropDownList lets the user pick only listed items, so the selection is always a
            // DeviceFamily value or nothing.
            cbDeviceFamily.DropDownStyle = ComboBoxStyle.DropDownList;
            // Values are listed in declaration order, Ask first.
            foreach (DeviceFamily deviceFamily in Enum.GetValues(typeof(DeviceFamily)))
            {
                cbDeviceFamily.Items.Add(deviceFamily);
            }
            cbDeviceFamily.SetBounds(20, 15, 220, 21);

            btnOk.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.SetBounds(60, 55, 80, 23);
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(160, 55, 80, 23);

            Controls.AddRange(new Control[] { cbDeviceFamily, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// The list holds the enum values themselves, so an equal value selects its entry.
        /// </summary>
        public void SetDeviceFamily(DeviceFamily deviceFamily)
        {
            cbDeviceFamily.SelectedItem = deviceFamily;
        }

        public DeviceFamily GetDeviceFamily()
        {
            // With nothing selected, SelectedItem is null and unboxing it throws, so a value must
            // be set or chosen first.
            return (DeviceFamily)cbDeviceFamily.SelectedItem;
        }
    }
}
