using System;

namespace Evdania.Business.Framework.CommonValidation
{
    /// <summary>A named check; its hash code keys the errors it records on an entity.</summary>
    public class ValidationRule
    {
        public ValidationRule(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public int HashCodeRule => StringComparer.Ordinal.GetHashCode(Name);
    }
}
