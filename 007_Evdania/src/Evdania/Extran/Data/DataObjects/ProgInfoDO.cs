using System;
using Evdania.Business.Framework;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>
    /// Which program wrote the model database last, and the version of its layout (table
    /// Evdania$ProgInfo, one row).
    /// </summary>
    [DBModel("Evdania$ProgInfo")]
    public class ProgInfoDO
    {
        [DBModel("string")]
        public string Programm { get; set; }

        [DBModel("string")]
        public string Version { get; set; }

        [DBModel("double")]
        public double Rechenzeit { get; set; }

        [DBModel("string")]
        public string Projekt { get; set; }

        [DBModel("int")]
        public int DBVersion { get; set; }

        [DBModel("DateTime")]
        public DateTime LastModified { get; set; }
    }
}
