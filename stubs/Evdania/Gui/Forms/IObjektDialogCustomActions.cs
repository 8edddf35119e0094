// Stand-in for the maker's object dialog callback interface: what the program does when the user starts an action in an object dialog.
using System;
using Evdania.Business.Framework;

namespace Evdania.Gui.Forms
{
    /// <summary>
    /// The program's behaviour for actions that an object dialog hands over to the program
    /// (choosing an object or a coordinate in the program's own view).
    /// </summary>
    public interface IObjektDialogCustomActions
    {
        /// <summary>True if the program took over the interaction for this object and property.</summary>
        bool UserInteractionStarted(object objekt, string propertyOrActionDescription);

        void UserInteractionEnded(object objekt, string property, string actionDescription);

        void StartAssignment<T>(Action<T> assignmentAction) where T : BusinessEntity;

        void StartAssignment<T>(Action<T> assignmentAction, string message) where T : BusinessEntity;

        void StartPickingCoordinate(Action<double, double> coordinatesAction, string objectDescription);
    }
}
