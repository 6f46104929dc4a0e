/*
 * Settings class with one shared Default instance, wrapped by ApplicationSettingsBase.Synchronized
 * so its members can be used from several threads. It declares no setting properties itself. Its
 * changing and saving handlers are empty and are not subscribed in this class.
 */
namespace App.Injection.Settings
{
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
  internal sealed class AppSettings : global::System.Configuration.ApplicationSettingsBase
  {

    /// <summary>
    /// Created once by the static initializer, before the first use of Default.
    /// </summary>
    private static AppSettings defaultInstance = ((AppSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AppSettings())));

    #region default constructor
    public AppSettings()
    {
    }
    #endregion

    #region codebehind-ish
    #region private
    #region events
    private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e)
    {
    }

    private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e)
    {
    } 
    #endregion

    #endregion

    #region public (app scope) property(s)
    public static AppSettings Default
    {
      get
      {
        return defaultInstance;
      }
    } 
    #endregion
    #endregion
  }
}
