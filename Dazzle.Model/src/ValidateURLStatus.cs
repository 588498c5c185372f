namespace Dazzle.Model {
    /// <summary>
    /// Validate URL
    /// </summary>
    public enum ValidateURLStatus {
        /// <summary>
        /// Success
        /// </summary>
        Success = 0,

        /// <summary>
        /// Format Error
        /// </summary>
        FormatError = 1,

        /// <summary>
        /// Certificate Error
        /// </summary>
        CertificateError = 2,

        /// <summary>
        /// Comunication error
        /// </summary>
        ComunicationError = 3
    }
}
