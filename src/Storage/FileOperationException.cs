using System;

namespace PELRAZO.Storage
{
    /// <summary>
    /// Carries an error text and details; both make up the Message.
    /// </summary>
    public class FileOperationException : Exception
    {
        private readonly string _error;
        private readonly string _details;

        public FileOperationException(string error, string details) : base(error + ": " + details)
        {
            _error = error;
            _details = details;
        }
    }
}
