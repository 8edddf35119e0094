/*
 * Disposable, cancel-checking progress bar set up with a message and a maximum. It is then moved
 * by position, by steps, or by covering the rest.
 */
using System;

namespace Thiessen
{
	public interface IThiessenProgressBar : IDisposable, IUserCancelValidator
	{
		void Initialize(string message, double max);
		void Update(string message, double max);
		string Message { get; set; }
		double Maximum { get; }
		void CoverRest();
		void Hide();
		void SetPosition(double position);
		void Step(double delta);
		void Step();
		double Position { get; }
	}
}
