/*
 * Storage layout for master data: a MasterData folder holding one MasterData.txt file, with empty
 * names for the sent, error and pending folders.
 */
using PELRAZO.Storage.Interfaces;

namespace PELRAZO.Storage.Abstracts
{
    public abstract class AMasterData : IStorageAbstracts
    {
        public string basedir = "MasterData";

        public string GetBaseDir() { return "MasterData"; }
        public string GetBaseFile() {  return "MasterData.txt"; }
        public string GetErrorDir() { return ""; }
        public string GetPendingDir() { return ""; }
        public string GetSentDir() { return ""; }

    }
}
