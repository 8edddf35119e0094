using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

using FogProModule.Common.UI;
using FogProModule.Properties;

namespace FogProModule.MenuItems
{
  /// <summary>
  /// Gallery Anzeigen
  /// </summary>
  /// <seealso cref="ArcGIS.Desktop.Framework.Contracts.Gallery" />
  /// <remarks>
  /// Gallery muss durch Nutzung des SDKDESIGNER-Addin-Item-Templates als Designstruktur aufbauen.
  /// </remarks>
  internal class Gallery_Anzeigen : FPGallery
  {
    #region Constructors
    /// <summary>
    /// Only this key differs from the other galleries. Each FPGallery subclass passes its own
    /// FbCustom key.
    /// </summary>
    public Gallery_Anzeigen() : base("FbCustom_AnzeigenTools") { }
    #endregion Constructors
  }
}
