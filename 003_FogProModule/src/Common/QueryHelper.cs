/*
 * Builds SQL where-clause text. Id lists are joined with commas into "field IN (...)" expressions,
 * clauses are chained with AND, and a field can be tested for being neither null nor an empty
 * string. Each builder throws on empty input rather than produce an empty list or clause. Ids are
 * written in their plain text form, with no quotes added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ArcGIS.Core.Data;
using FogProModule.ProxyInterfaces;

namespace FogProModule.Common;

internal static class QueryHelper
{
    /// <summary>
    /// For [3, 7, 12] this returns "3,7,12", with a comma before every item after the first. An
    /// empty sequence throws InvalidOperationException.
    /// </summary>
    public static string CreateCommaSeparatedList<T>(IEnumerable<T> ids)
    {
        var stringBuilder = new StringBuilder();

        foreach (var id in ids)
        {
            if (stringBuilder.Length != 0)
            {
                stringBuilder.Append(",");
            }

            stringBuilder.Append(id);
        }

        if (stringBuilder.Length == 0)
        {
            throw new InvalidOperationException("List of ids is empty");
        }

        return stringBuilder.ToString();
    }

    public static string CreateOidInListQuery(Table table, IEnumerable<long> oids)
    {
        // The sequence is materialised once, so the emptiness check and the list building do not
        // enumerate the source twice.
        var oidList = oids.ToList();
        if (!oidList.Any())
        {
            throw new ArgumentException("Attempting query with empty list. " +
                                        "Check if any oid in oids before using this method");
        }

        // The object-id field name comes from the table definition: a field named OBJECTID with
        // oids [1, 2] gives "OBJECTID IN (1,2)".
        var oidField = table.GetDefinition().GetObjectIDField();
        return $"{oidField} IN ({CreateCommaSeparatedList(oidList)})";
    }

    public static string CreateOidInListQuery(ITable table, IEnumerable<long> oids)
    {
        var oidList = oids.ToList();
        if (!oidList.Any())
        {
            throw new ArgumentException("Attempting query with empty list. " +
                                        "Check if any oid in oids before using this method");
        }

        // This overload disposes the definition it gets from the ITable; the Table overload above
        // does not.
        using var tableDefinition = table.GetDefinition();
        var oidField = tableDefinition.GetObjectIDField();
        return $"{oidField} IN ({CreateCommaSeparatedList(oidList)})";
    }

    public static string CreateIdInListQuery(IEnumerable<int> ids)
    {
        var idList = ids.ToList();
        if (!idList.Any())
        {
            throw new ArgumentException("Attempting query with empty list. " +
                                        "Check if any id in ids before using this method");
        }

        // The field name Id is fixed: [4, 5] gives "Id IN (4,5)".
        return $"Id IN ({CreateCommaSeparatedList(idList)})";
    }

    public static string And(params string[] whereClauses)
    {
        // Null or zero clauses throw. Clauses are joined without parentheses, so And("A=1", "B=2
        // OR C=3") gives "A=1 AND B=2 OR C=3", where the OR binds looser than the AND.
        if (whereClauses == null || !whereClauses.Any())
        {
            throw new ArgumentException("Attempting query with empty list. " +
                                        "Check if any whereClause in whereClauses before using this method");
        }

        var stringBuilder = new StringBuilder();

        foreach (var whereClause in whereClauses)
        {
            if (stringBuilder.Length != 0)
            {
                stringBuilder.Append(" AND ");
            }

            stringBuilder.Append(whereClause);
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Combines the "Is Null" and the "Equals <![CDATA[<>]]> ''" SQL expression using "AND"
    /// </summary>
    /// <param name="fieldName"></param>
    /// <returns></returns>
    public static string FieldIsNotNullOrEmptyString(string fieldName)
    {
        if (string.IsNullOrEmpty(fieldName))
        {
            throw new ArgumentNullException(nameof(fieldName));
        }

        // NAME gives "(NAME IS NOT NULL) AND (NAME<>'')". A null or empty field name throws
        // ArgumentNullException.
        return $"({fieldName} IS NOT NULL) AND ({fieldName}<>\'\')";
    }
}
