/*
 * Keeps the notification owner and reloads the MGeckoSettings singleton each time an instance is
 * constructed.
 */
using GalaSoft.MvvmLight;
using System.Windows;

namespace EldeTra.MVVM.Settings
{
    public class VMSettings
    {
        private ISettingsNotification owner;
        public VMSettings(ISettingsNotification owner) 
        {
            this.owner = owner;
            MGeckoSettings.Instance.Deserialize();
        }
    }
}
