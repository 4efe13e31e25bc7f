/*
 * Thrown by ViewModelFactory when a type lacks exactly one public constructor; the inner exception
 * is optional.
 */
using System;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public class ViewModelFactoryException : Exception
    {
        public ViewModelFactoryException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
