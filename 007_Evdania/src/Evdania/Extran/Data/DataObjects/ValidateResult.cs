using System;
using Evdania.Basestructures;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>
    /// One problem found by a check. Two results are equal when type, message and object are
    /// equal, so results of two checks can be compared.
    /// </summary>
    public class ValidateResult : IEquatable<ValidateResult>
    {
        public Enums.ValidationType Typ { get; set; }

        public string Message { get; set; }

        public string Objekttyp { get; set; }

        public string Objektname { get; set; }

        public bool Equals(ValidateResult other)
        {
            return other != null && Typ == other.Typ && Message == other.Message && Objekttyp == other.Objekttyp && Objektname == other.Objektname;
        }

        public override bool Equals(object obj) => Equals(obj as ValidateResult);

        public override int GetHashCode() => HashCode.Combine(Typ, Message, Objekttyp, Objektname);

        public override string ToString() => $"{Typ}: {Objekttyp} {Objektname}: {Message}";
    }
}
