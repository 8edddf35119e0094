/*
 * Service that returns one file name as a string once its Filter is set.
 */
namespace FogProModule.Common.Services {
    interface IOpenFileService {
        string Filter { set; }
        string DetermineFile();
    }
}
