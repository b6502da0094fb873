/*
 * Course-capable installation fixed to InstallationConfig.VirtualGolf2, with an optional install
 * path.
 */
namespace IxtaNia.Install
{
  public class VirtualGolf2Installation : IxtaNiaInstallation
  {
    public VirtualGolf2Installation(string installPath = null) : base(InstallationConfig.VirtualGolf2, installPath)
    {
    }
  }
}
