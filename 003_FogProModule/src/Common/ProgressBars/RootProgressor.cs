/*
 * Top of the progress tree, owning the ArcGIS progress objects. It either shows a ProgressDialog
 * with maximum 100 or, when simple, creates only a ProgressorSource. Children share its
 * Progressor, and each Update writes the 0 to 100 value to it.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System;

namespace FogProModule.Common.ProgressBars;

internal class RootProgressor : FogProProgressor, IEsriProgressorProvider, IDisposable
{
  public Progressor Progressor => _progressor;

  private readonly Progressor _progressor;
  private readonly ProgressDialog _progressDialog;
  private readonly ProgressorSource _progressorSource;

  public RootProgressor(string taskName, bool simple = false)
  {
    if (simple)
    {
      _progressorSource = new ProgressorSource(taskName, false);
    }
    else
    {
      _progressDialog = new ProgressDialog(taskName, 100u, false);
      _progressDialog.Show();

      _progressorSource = new ProgressorSource(_progressDialog);
    }

    _progressor = _progressorSource.Progressor;
  }

  protected override IFogProProgressor CreateChildInstance()
  {
    return new EsriChildProgressor(this, _progressor);
  }

  public override void Update()
  {
    base.Update();

    // Update progress
    _progressor.Value = Convert.ToUInt32(CurrentValueStandardized);
  }

  public void Dispose()
  {
    _progressDialog?.Dispose();
    _progressorSource?.Dispose();
  }
}
