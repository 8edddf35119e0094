/*
 * Names three assignment actions: add or change, delete, and reassign all assigned to a target.
 */
namespace FogProModule.ManualAssignment
{
    public enum EActionType
    {
        AddOrChangeAssignment,
        DeleteAssignment,
        ReassignAllAssignedToTarget
    }
}
