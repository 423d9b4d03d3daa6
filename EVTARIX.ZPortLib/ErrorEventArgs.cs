/*
 * Wraps an exception as event data so that handlers can read its message text.
 */
using System;
namespace EVTARIX.ZPortLib
{
    public class ErrorEventArgs :EventArgs
    {
        Exception exception;
        public ErrorEventArgs(Exception ex)
        {
            exception = ex;
        }
        public string ErrorMessage
        {
            // If the constructor was given null, reading this property throws a
            // NullReferenceException.
            get { return exception.Message; }
        }
    }
}
