using Evdania.Business.Framework;

namespace Evdania.Extran.Database
{
    /// <summary>
    /// An object that is stored as one row of the model database, keyed by its Id.
    /// </summary>
    public abstract class DatabaseEntity
    {
        [DBModel("int")]
        public virtual int Id { get; set; }
    }
}
