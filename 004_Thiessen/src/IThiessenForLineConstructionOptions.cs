/*
 * Line-construction options extended with a cancel validator and an auxiliary progress bar.
 */
namespace Thiessen
{
	public interface IThiessenForLineConstructionOptions : ISimplifiedThiessenForLineConstructionOptions
	{
		IUserCancelValidator UserCancelValidator { get; set; }
		IThiessenProgressBar AuxiliaryProgressBar { get; set; }
	}
}
