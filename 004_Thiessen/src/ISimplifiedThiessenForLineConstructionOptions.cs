namespace Thiessen
{
	/// <summary>
	/// Options that hold only plain values; the full options add cancel and progress objects.
	/// </summary>
	public interface ISimplifiedThiessenForLineConstructionOptions
	{
		/// <summary>
		/// The overlap tolerance in meters
		/// </summary>
		double Tolerance { get; set; }

		/// <summary>
		/// The max limit on count of polylines, which may be included into thiessen calculation as single polygon feature.
		/// If there are more lines, to work on thiessen calculation algorithm,
		/// the array of input polylines will be split to subarrays with this number of lines
		/// and calculation of thiessen will performed for each subset of lines.
		/// </summary>
		double DiagramScale { get; set; }

		/// <summary>
		/// The progress bar template message.
		/// The contents of this message temporarily used to build the progress bar
		/// with informative text. The current step number and total steps count are
		/// inserted into message. It must include there parameters,
		/// dynamically formatted for concrete polygon calculation step.
		/// Sample: Calculating polygons for lines. Step {0} of {1}.
		/// It implies that first {0} is replaced with the current step number (the current count of processed lines batches)
		/// and second {1} with the total steps count. total steps count will be a result of count of lines divided by
		/// <see cref="DiagramScale"/> and rounded to higher.
		/// If array of lines was split to 231 batches number, message will be changed to
		/// "Calculating polygons for lines. Step 15 of 231.". currently calculating 15-th batch with lines and expecting to calculate 231 batches.
		/// </summary>
		string ProgressTemplateMessage { get; set; }

		/// <summary>
		/// Copies all values from the other options into this one.
		/// </summary>
		void AssignFrom(ISimplifiedThiessenForLineConstructionOptions otherOptions);
		/// <summary>
		/// Fills only the values not set yet, leaving the ones already set.
		/// </summary>
		void InitializeMissingItemsWithDefaults();
	}
}
