namespace FogProModule.ProxyInterfaces
{
    /// <summary>
    /// Interface for an edit context within the FogPro environment.
    /// </summary>
    public interface IFogProEditContext
    {
        /// <summary>
        /// Indicate that a specific dataset should be invalidated after the edit operation is completed.
        /// </summary>
        /// <param name="dataset">The dataset.</param>
        void Invalidate(IDataset dataset);

        /// <summary>
        /// Indicate that a specific row should be invalidated after the edit operation is complete.
        /// </summary>
        /// <param name="row">The row.</param>
        void Invalidate(IRow row);

        /// <summary>
        /// Cancel the edit operation.
        /// </summary>
        void Abort();

        /// <summary>
        /// Cancel the edit operation with a custom error message.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        void Abort(string errorMessage);
    }
}
