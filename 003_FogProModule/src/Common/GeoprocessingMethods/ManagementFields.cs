/*
 * Adds and deletes table fields through the Add Field and Delete Field tools, calling the
 * geoprocessing framework directly with no progress callback and no environment. Each method logs
 * every error message and throws on failure, and it returns nothing because the change is made to
 * the given table in place.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;

namespace FogProModule.Common.GeoprocessingMethods
{
    internal static class ManagementFields
    {
        public static async Task AddField(Table table, string fieldName, FieldType fieldType, int? fieldLength = null)
        {
            var fieldTypeText = GetFieldTypeText(fieldType);
            // Without a length, only table, name and type are passed, so the tool defaults apply.
            // With a length, precision and scale are given as 0 and the length follows them, as in
            // 50 for a TEXT field of 50 characters.
            var parameters = !fieldLength.HasValue
                                 ? Geoprocessing.MakeValueArray(table, fieldName, fieldTypeText)
                                 : Geoprocessing.MakeValueArray(table, fieldName, fieldTypeText, 0, 0, fieldLength.Value);
            var flags = GPExecuteToolFlags.None;
            var result = await Geoprocessing.ExecuteToolAsync("management.AddField", parameters, null, null, null, flags);
            if (result.IsFailed)
            {
                foreach (var message in result.ErrorMessages)
                {
                    Evdania.IO.Logger.Log.Message(
                        $"Geoprocessing Error: Code = {message.ErrorCode}: {message.Text}");

                }

                throw new Exception("Add field failed");
            }
        }

        public static async Task AddFieldWithAlias(Table table, string fieldName, FieldType fieldType, string fieldAlias)
        {
            var fieldTypeText = GetFieldTypeText(fieldType);
            // Precision, scale and length are given as 0 so that the alias can take its position
            // as the seventh parameter.
            var parameters = Geoprocessing.MakeValueArray(table, fieldName, fieldTypeText, 0, 0, 0, fieldAlias);
            var flags = GPExecuteToolFlags.None;
            var result = await Geoprocessing.ExecuteToolAsync("management.AddField", parameters, null, null, null, flags);
            if (result.IsFailed)
            {
                foreach (var message in result.ErrorMessages)
                {
                    Evdania.IO.Logger.Log.Message(
                        $"Geoprocessing Error: Code = {message.ErrorCode}: {message.Text}");

                }

                throw new Exception("Add field failed");
            }
        }

        public static async Task DeleteField(Table table, string fieldName)
        {
            var parameters = Geoprocessing.MakeValueArray(table, fieldName);
            var flags = GPExecuteToolFlags.None;
            var result = await Geoprocessing.ExecuteToolAsync("management.DeleteField", parameters, null, null, null, flags);
            if (result.IsFailed)
            {
                foreach (var message in result.ErrorMessages)
                {
                    Evdania.IO.Logger.Log.Message(
                        $"Geoprocessing Error: Code = {message.ErrorCode}: {message.Text}");
                }

                throw new Exception("Delete field failed");
            }
        }

        /// <summary>
        /// Maps the five supported field types to tool keywords; for example, Integer gives LONG
        /// and Single gives FLOAT. Any other type throws ArgumentException.
        /// </summary>
        private static string GetFieldTypeText(FieldType fieldType)
        {
            return fieldType switch
            {
                FieldType.String => "TEXT",
                FieldType.Single => "FLOAT",
                FieldType.Double => "DOUBLE",
                FieldType.SmallInteger => "SHORT",
                FieldType.Integer => "LONG",
                _ => throw new ArgumentException("fieldType")
            };
        }
    }
}
