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

/// <summary>
/// Named by a using only. A namespace with no type in it is not written to the assembly, so this
/// one holds an empty internal class to be seen by the programs that name it.
/// </summary>
namespace GaldaRo.Ports
{
    internal static class PortsNamespace
    {
    }
}
