using System;

namespace VentBackend {
    /// <summary>
    /// Thrown when the native patient model cannot be used.
    /// </summary>
    public class QuasavelAPIException: Exception {
        public QuasavelAPIException(string message): base(message)
        {
        }
    }
}
