/*
 * Declares a contract for enabling or disabling a whole set of controls at once.
 */
namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
  public interface IControlEnable
  {
    void EnableAll();
    void DisableAll();

  }
}
