/*
 * Describes a topology check rule as a name, a rule type and at least one feature class, each
 * class carrying an optional where clause. The string constructor wraps every class name in a
 * definition that uses the default where clause.
 */
namespace FogProModule.Topology;

public class TopologyFeatureClassDefinition
{
    public TopologyFeatureClassDefinition(string featureClassName, string whereClause = "")
    {
        FeatureClassName = featureClassName;
        WhereClause = whereClause;
    }

    public string FeatureClassName { get; }

    public string WhereClause { get; }
}

/// <summary>
/// Diese Klasse beschreibt eine Prüfvorschrift für einen topologischen Fehler.
/// Es gibt vordefinierte Prüfregeln im Klassendatenmodell, die sich auf Polygonklassen (FeatureClasses) beziehen.
/// </summary>
public class TopologyRule
{
    private readonly TopologyFeatureClassDefinition[] _featureClassDefinitions;

    public string Name { get; }

    public TopologyRuleType RuleType { get; }

    /// <summary>
    /// Returns a new list on each access, so changes made by callers do not reach the rule's array.
    /// </summary>
    public List<TopologyFeatureClassDefinition> FeatureClassDefinitions => _featureClassDefinitions.ToList();

    public TopologyRule(string name, TopologyRuleType ruleType, params string[] featureClassNames) : this(name, ruleType,
        featureClassNames.Select(n => new TopologyFeatureClassDefinition(n)).ToArray())
    {
    }

    public TopologyRule(string name, TopologyRuleType ruleType, params TopologyFeatureClassDefinition[] featureClassDefinitions)
    {
        Name = name;
        RuleType = ruleType;
        _featureClassDefinitions = featureClassDefinitions;

        // A rule needs at least one feature class; an empty array throws ArgumentException.
        if (featureClassDefinitions.Length < 1)
        {
            throw new ArgumentException("Es muss mindestens eine FeatureClass angegeben werden.");
        }
    }
}
