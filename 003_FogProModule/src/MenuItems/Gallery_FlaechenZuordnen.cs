using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

using FogProModule.Common.UI;
using FogProModule.Properties;

namespace FogProModule.MenuItems
{
  /// <summary>
  /// Gallery Flächen zuordnen
  /// </summary>
  /// <seealso cref="ArcGIS.Desktop.Framework.Contracts.Gallery" />
  /// <remarks>
  /// Gallery muss durch Nutzung des SDKDESIGNER-Addin-Item-Templates als Designstruktur aufbauen.
  /// </remarks>
  internal class Gallery_FlaechenZuordnen : FPGallery
  {
    #region Constructors
    /// <summary>
    /// This class adds nothing to FPGallery except this key. Keep the key unique, since it is all
    /// that sets the galleries apart.
    /// </summary>
    public Gallery_FlaechenZuordnen() : base("FbCustom_FlaechenZuordnenTools") { }
    #endregion Constructors
  }
}
