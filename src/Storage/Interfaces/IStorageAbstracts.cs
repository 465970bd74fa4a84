/*
 * Declares accessors for a base directory and file plus pending, sent and error directories. With
 * no modifier, the interface is internal to the assembly.
 */
namespace PELRAZO.Storage.Interfaces
{
    interface IStorageAbstracts
    {
        string GetBaseDir();
        string GetBaseFile();
        string GetPendingDir();
        string GetSentDir();
        string GetErrorDir();
    }
}
