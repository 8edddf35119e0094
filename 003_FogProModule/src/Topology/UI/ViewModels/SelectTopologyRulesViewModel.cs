/*
 * Builds the rule choice dialog from five predefined area rules, each wrapped as a checkable item
 * that starts ticked. OK and Cancel set DialogResult and close the window through CloseAction. The
 * caller then reads the ticked rules from SelectedItems.
 */
using System.Windows.Input;
using FogProModule.Common.UI;
using FogProModule.Properties;

namespace FogProModule.Topology.UI.ViewModels;

/// <summary>
/// Offers the predefined check rules of the area classes; the ticked ones are checked.
/// </summary>
public class SelectTopologyRulesViewModel : IDialogResultViewModel, IHelpCommandViewModel
{
    public SelectTopologyRulesViewModel()
    {
        // The last rule is built with two feature class names; the other four each name a single
        // class.
        Items = new List<CheckableItem<TopologyRule>>
        {
            CreateItem(new TopologyRule(Resources.TopologyRuleEinzelflaecheKeinUeberlapp, TopologyRuleType.AreaNoOverlap, "Flaeche")),
            CreateItem(new TopologyRule(Resources.TopologyRuleEinzelflaecheKeineLuecke, TopologyRuleType.AreaNoGap, "Flaeche")),
            CreateItem(new TopologyRule(Resources.TopologyRuleEinzugsflaechenKeinUeberlapp, TopologyRuleType.AreaNoOverlap, "GipsEinzugsflaeche")),
            CreateItem(new TopologyRule(Resources.TopologyRuleEinzugsflaechenKeineLuecke, TopologyRuleType.AreaNoGap, "GipsEinzugsflaeche")),
            CreateItem(new TopologyRule(Resources.TopologyRuleAbflusshindernisGelaendeaenderungKeinUeberlapp, TopologyRuleType.AreaNoOverlap, "Abflusshindernis2D", "Gelaendeaenderung")),
        };
    }

    private static CheckableItem<TopologyRule> CreateItem(TopologyRule rule)
    {
        // Every rule starts ticked, so OK without changes checks all five; the rule's Name is the
        // text shown.
        return new CheckableItem<TopologyRule>(rule, rule.Name) { IsChecked = true };
    }

    public List<CheckableItem<TopologyRule>> Items { get; }

    /// <summary>
    /// Evaluated on each read, so it reflects the ticks at the moment the caller asks.
    /// </summary>
    public IEnumerable<TopologyRule> SelectedItems => Items.Where(i => i.IsChecked).Select(i => i.Value);

    public bool? DialogResult { get; private set; }

    public Action CloseAction { get; set; }

    /// <summary>
    /// OK is always possible; with no rule ticked the check finds nothing.
    /// </summary>
    public bool OkEnabled => true;

    /// <summary>
    /// A new command is built on each read of the property; DialogResult is set before closing, so
    /// it is in place once the window is gone.
    /// </summary>
    public RelayCommand OkCommand => new(_ =>
    {
        DialogResult = true;
        CloseAction?.Invoke();
    });

    public RelayCommand CancelCommand => new(_ =>
    {
        DialogResult = false;
        CloseAction?.Invoke();
    });

    public ICommand HelpCommand => new HelpCommand(FogProHelpIds.Topologiepruefung);
}
