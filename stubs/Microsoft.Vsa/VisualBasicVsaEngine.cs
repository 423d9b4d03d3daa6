// Stand-in for Microsoft.VisualBasic.Vsa.VsaEngine (VB.NET scripts): no VB script engine exists here, so Compile reports that through the site.
namespace Microsoft.VisualBasic.Vsa
{
  public class VsaEngine : Microsoft.Vsa.BaseVsaEngine
  {
    public override bool Compile()
    {
      ReportError(1, "VB scripts cannot be compiled here: no Visual Basic script engine on this machine; use a .zjs (JScript) script");
      return false;
    }

    public override void Run()
    {
      throw new Microsoft.Vsa.VsaException("VB scripts cannot be run here");
    }
  }
}
