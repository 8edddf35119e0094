/*
 * Exposes one ValidateCanceled call for cancellation checks.
 */
namespace Thiessen
{
	public interface IUserCancelValidator
	{
		void ValidateCanceled();
	}
}
