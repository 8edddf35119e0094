using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

using FogProModule.Common.UI;
using FogProModule.Properties;

namespace FogProModule.MenuItems
{
  /// <summary>
  /// Gallery GALMEVIK-Tools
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
  internal class Gallery_GALMEVIK : FPGallery
  {
    #region Constructors
    /// <summary>
    /// The Groups layout in the remarks belongs to the add-in configuration. This class only sets
    /// the key for FPGallery.
    /// </summary>
    public Gallery_GALMEVIK() : base("FbCustom_GALMEVIK_Tools") { }
    #endregion Constructors
  }
}
