#region

using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Configuration;

#endregion

namespace vSphereNodeManager.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        #region Constructors

        public Settings()
        {
        }

        #endregion

        private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, CancelEventArgs e)
        {
        }

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        #region Attributes

        private static Settings defaultInstance =
            ((Settings) (Synchronized(new Settings())));

        #endregion
    }
}
