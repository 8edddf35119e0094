/*
 * A scope object that switches the current thread's UI culture to de-DE when constructed and
 * restores the earlier culture on Dispose. Used in a using block, it limits the switch to that
 * block and affects only the thread that created it.
 */
using System;
using System.Globalization;
using System.Threading;

namespace FogProModule.Common.Utils;

public class ResourceSwitcher : IDisposable
{
    /// <summary>
    /// Static, so all instances share one culture object.
    /// </summary>
    private static readonly CultureInfo _fogCulture = new("de-DE");
    private readonly CultureInfo _prevCulture;
    

    public ResourceSwitcher()
    {
        _prevCulture = Thread.CurrentThread.CurrentUICulture;

        if (_fogCulture != null)
        {
            Thread.CurrentThread.CurrentUICulture = _fogCulture;
        }
    }

    private void Restore()
    {
        if (_prevCulture != null)
        {
            Thread.CurrentThread.CurrentUICulture = _prevCulture;
        }
    }

    #region IDisposable

    public void Dispose()
    {
        Restore();
    }
    #endregion
}
