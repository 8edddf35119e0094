/*
 * Compares a new line with an existing one, using given line properties and a tolerance.
 */
namespace Thiessen
{
	public interface IThiessenLineRelationshipChecker
	{
		double Tolerance {get; set;}
		ILineRelationship GetPolylineRelationship(IThiessenLine newThiessenLine,
														  IThiessenLine existingThiessenLine,
														  ILineProperties lineProperties);
	}
}
