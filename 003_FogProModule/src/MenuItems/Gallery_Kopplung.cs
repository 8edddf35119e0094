using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

using FogProModule.Common.UI;
using FogProModule.Properties;

namespace FogProModule.MenuItems
{
  /// <summary>
  /// Gallery FlaechenkopplungWerkzeuge
  /// </summary>
  /// <seealso cref="ArcGIS.Desktop.Framework.Contracts.Gallery" />
  /// <remarks>
  /// Gallery muss durch Nutzung des SDKDESIGNER-Addin-Item-Templates als Designstruktur aufbauen.
  /// Styleset-Eigenschaft entfernen und ein Groups-Element hinzufügen:
  /// <![CDATA[
  /// <Groups>
  ///    <group refID="dummyGroup1">
  ///       <tool refID="MenuItems_Button1" size="small" />
  ///       <tool refID="MenuItems_Button2" size="small" />
  ///       <tool refID="MenuItems_Button3" size="small" />
  ///     </group>
  ///  </Groups>
  /// ]]>
  /// </remarks>
  internal class Gallery_Kopplung : FPGallery
  {
    #region Constructors
    /// <summary>
    /// The Groups layout in the remarks belongs to the add-in configuration, not to this class.
    /// Here only the key handed to FPGallery is set.
    /// </summary>
    public Gallery_Kopplung() : base("FbCustom_KopplungsTools") { }
    #endregion Constructors
  }
}
