/*
 * Child progressor that updates its parent after its own update, so progress propagates up to the
 * root.
 */
namespace FogProModule.Common.ProgressBars
{
  internal abstract class ChildProgressor : FogProProgressor
  {
    readonly FogProProgressor _parent;

    public ChildProgressor(FogProProgressor parent)
    {
      _parent = parent;
    }

    public override void Update()
    {
      base.Update();

      _parent.Update();
    }
  }
}
