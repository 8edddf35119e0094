/*
 * Child progressor that carries the same ArcGIS Progressor as its parent. Its own children are of
 * this type again, so that one Progressor reaches any depth of the tree.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace FogProModule.Common.ProgressBars
{
  internal class EsriChildProgressor : ChildProgressor, IEsriProgressorProvider
  {
    private readonly Progressor _progressor;

    public EsriChildProgressor(FogProProgressor parent, Progressor progressor) : base(parent)
    {
      _progressor = progressor;
    }

    protected override IFogProProgressor CreateChildInstance()
    {
      return new EsriChildProgressor(this, _progressor);
    }

    public Progressor Progressor => _progressor;
  }
}
