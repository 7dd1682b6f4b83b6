using System;
using System.Runtime.Serialization;
using BrariVan.Framework.ErrorHandling;

namespace BrariVan.Core.Search
{
    /// <summary>
    /// Thrown by objects and methods to signal an error occured while executing a Search service operation.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerNonUserCode]
    public class SearchException : BaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchException"/> class.
        /// </summary>
        public SearchException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchException"/> class.
        /// </summary>
        /// <param name="code"><see cref="ErrorCode"/> associated with the exception.</param>
        /// <param name="parameters">Optional parameters that will be used to build the underlying error message.</param>
        public SearchException(ErrorCode code, params object[] parameters) : base(code, parameters) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchException"/> class.
        /// </summary>
        /// <param name="wrappedException">The exception instance to wrap.</param>
        /// <param name="parameters">Optional parameters that will be used to build the underlying error message.</param>
        public SearchException(Exception wrappedException, ErrorCode code, params object[] parameters) : base(wrappedException, code, parameters) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchException"/> class.
        /// </summary>
        /// <param name="wrappedException">The exception instance to wrap.</param>
        public SearchException(Exception wrappedException) : base(wrappedException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchException"/> class with 
        /// serialized data.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected SearchException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
