/*
 * Storage layout for recorded data: a RecordingData folder with Sent, Error and Pending subfolders
 * and no single base file.
 */
using PELRAZO.Storage.Interfaces;

namespace PELRAZO.Storage.Abstracts
{
    public abstract class ARecordingData : IStorageAbstracts
    {
        public string GetBaseDir() { return "RecordingData"; }
        public string GetBaseFile() { return ""; }
        public string GetErrorDir() { return "Error"; }
        public string GetPendingDir() { return "Pending"; }
        public string GetSentDir() { return "Sent"; }
    }
}
