using System;

namespace ValvoZa.DW.Scanner
{
    /// <summary>
    /// The driver server could not be reached or answered with an error status.
    /// </summary>
    public class HTTPException : Exception
    {
        public HTTPException(string message) : base(message) { }
        public HTTPException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The driver server's reply could not be understood.
    /// </summary>
    public class APIException : Exception
    {
        public APIException(string message) : base(message) { }
        public APIException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// A driver package could not be downloaded, written or run.
    /// </summary>
    public class FileIOException : Exception
    {
        public FileIOException(string message) : base(message) { }
        public FileIOException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Any other scanner failure.
    /// </summary>
    public class DRException : Exception
    {
        public DRException(string message) : base(message) { }
        public DRException(string message, Exception inner) : base(message, inner) { }
    }
}
