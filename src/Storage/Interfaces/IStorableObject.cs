/*
 * Storage code uses this contract to get a name and runtime type, sent, error and pending list
 * keys, and a file name it can set.
 */
using System;

namespace PELRAZO.Storage.Interfaces
{
    public interface IStorableObject
    {
        string GetName();
        string GetSentFileListKey();
        string GetErrorFileListKey();
        string GetPendingFileListKey();
        Type GetObjectType();
        string GetFileName();
        void SetFileName(string filename);
    }
}
