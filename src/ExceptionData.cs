using System;

namespace ObjectPresentation {
    /// <summary>
    /// Stores information about an exception.
    /// </summary>
    public class ExceptionData {

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionData"/> class.
        /// </summary>
        /// <param name="ex">
        /// The <see cref="T:System.Exception"/> object which information to be stored in this <see cref="ExceptionData"/>.
        /// </param>
        public ExceptionData(Exception ex) {
            // A null exception leaves every property null, so the result is an empty record rather
            // than an error.
            if(ex != null) {
                ExceptionType = ex.GetType().FullName;
                ExceptionMessage = ex.Message; 
                // Recursion builds one nested ExceptionData per level of the inner-exception chain
                // and stops at the first null InnerException.
                if(ex.InnerException != null) {
                    InnerException = new ExceptionData(ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the exception.
        /// </summary>
        /// <returns>It is equal to the exception's type FullName property.</returns>
        public string ExceptionType { get; set; }

        /// <summary>
        /// Gets or sets the message that describes the occurred exception.
        /// </summary>
        /// <returns>It is equal to the exception's type Message property.</returns>
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// Gets or sets an object which stores the information about inner exception
        /// </summary>
        /// <returns>
        /// Another instance of this <see cref="ExceptionData"/> object that is equivalent of InnerException property.
        /// </returns>
        public ExceptionData InnerException { get; set; }
    }
}
