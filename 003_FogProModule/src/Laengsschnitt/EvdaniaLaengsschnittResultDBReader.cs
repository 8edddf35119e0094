/*
 * Builds the body of an SQL IN list: each name is wrapped in single quotes, embedded quotes are
 * doubled, and entries are joined by " ,". For example, a and b'c give 'a' ,'b''c'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FogProModule.Laengsschnitt
{
    internal class EvdaniaLaengsschnittResultDBReader
    {
        public static string CreateSQLInString(List<string> lstNames)
        {
            StringBuilder sbRet = new StringBuilder();
            var first = true;
            foreach (string name in lstNames)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sbRet.Append(" ,");
                }

                sbRet.Append("'");
                // A null name yields ''.
                sbRet.Append(name?.Replace("'", "''"));
                sbRet.Append("'");
            }

            return sbRet.ToString();
        }
    }
}
