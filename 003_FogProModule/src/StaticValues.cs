/*
 * Fixed names for result and model geodatabases, feature classes, folders and file extensions.
 * Constants1D holds the result geodatabase name and the suffixes appended to feature class names.
 * Constants2D holds the directory and file extensions and the names used for two-dimensional model
 * and result data.
 */
namespace FogProModule
{
  public static class Constants1D
  {
    public const string RESULT_GDB_NAME = "Ergebnis.gdb";
    public const string FEATURECLASS_SUFFIX_SCHACHT = "_Schacht";
    public const string FEATURECLASS_SUFFIX_HALTUNG = "_Haltung";
    public const string FEATURECLASS_SUFFIX_RWB = "_RWB";
    public const string FEATURECLASS_SUFFIX_STRABLA = "_StrAbla";
  }
  public static class Constants2D
  {
    public const string MODEL_DIR_EXTENSION = ".model";
    public const string MODEL_DEFINITION_EXTENSION = ".def";
    public const string RESULT_DIR_EXTENSION = ".result";
    public const string RESULT_GDB_NAME = "Result2D.gdb";
    public const string MODEL_GDB_NAME = "Model2D.gdb";
    public const string TOPO_DECIMATED_FEATURE_CLASS_NAME = "Topo_decimated";
    public const string VELOCITY_FEATURE_CLASS_NAME = "velocity";
    public const string TOPO_FEATURE_CLASS_NAME = "Topo";
    public const string MODEL_2D_FOLDER_NAME = "2D_Model";
    public const string RAINSERIES_FILE_EXTENSION = ".2dr";
  }
}
