using System;

namespace alleNor.Updater.Exceptions
{
    /// <summary>
    /// An exception together with the object it happened for, e.g. the program being updated.
    /// </summary>
    public class ExceptionWithParameter : Exception
    {
        public ExceptionWithParameter(string message, object parameter, Exception inner)
            : base(message, inner)
        {
            Parameter = parameter;
        }

        public object Parameter { get; private set; }
    }
}
