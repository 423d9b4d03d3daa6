namespace GaldaRo
{
    /// <summary>
    /// Hands a line of status text to the GUI.
    /// </summary>
    public delegate void GuiStatusMsgDelegate(string statusMsg);

    /// <summary>
    /// Reports progress in percent, 0 to 100.
    /// </summary>
    public delegate void ReportProgressDelegate(byte progress);
}
