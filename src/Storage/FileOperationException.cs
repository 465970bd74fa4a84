using System;

namespace PELRAZO.Storage
{
    /// <summary>
    /// Carries an error text and details, but neither is passed to the base class, so Message stays
    /// the default.
    /// </summary>
    public class FileOperationException : Exception
    {
        private readonly string _error;
        private readonly string _details;

        public FileOperationException(string error, string details)
        {
            _error = error;
            _details = details;
        }
    }
}
