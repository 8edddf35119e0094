using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

using FogProModule.Common.UI;
using FogProModule.Properties;

namespace FogProModule.MenuItems
{
  /// <summary>
  /// Gallery Kanalnetz (Sonstige)
  /// </summary>
  /// <seealso cref="ArcGIS.Desktop.Framework.Contracts.Gallery" />
  /// <remarks>
  /// Gallery muss durch Nutzung des SDKDESIGNER-Addin-Item-Templates als Designstruktur aufbauen.
  /// </remarks>
  internal class Gallery_Kanalnetz_Sonstige : FPGallery
  {
    #region Constructors
    /// <summary>
    /// This class adds nothing to FPGallery except this key. Keep the key unique, since it is all
    /// that sets the galleries apart.
    /// </summary>
    public Gallery_Kanalnetz_Sonstige() : base("FbCustom_KanalnetzSonstigeTools") { }
    #endregion Constructors

  }
}
