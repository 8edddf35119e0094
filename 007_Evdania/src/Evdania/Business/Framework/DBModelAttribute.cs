using System;

namespace Evdania.Business.Framework
{
    /// <summary>
    /// Marks a class as stored in the model database table named by Hinweis, or a property as a
    /// column of that table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
    public class DBModelAttribute : Attribute
    {
        public DBModelAttribute()
        {
        }

        public DBModelAttribute(string hinweis)
        {
            Hinweis = hinweis;
        }

        /// <summary>Table name (on a class) or column note (on a property).</summary>
        public string Hinweis { get; set; }

        /// <summary>Maximal length of a text column; 0 means unlimited.</summary>
        public int StringLaenge { get; set; }

        /// <summary>The table gets a primary key on Id.</summary>
        public bool CreatePrimaryKey { get; set; } = true;
    }
}
