namespace Evdania.Basestructures
{
    public static class Enums
    {
        /// <summary>
        /// Severity of a validation result; ordered, so callers can filter with >=.
        /// </summary>
        public enum ValidationType
        {
            Info = 0,
            Hint = 1,
            Warning = 2,
            Error = 3,
            Fatal = 4
        }
    }
}
