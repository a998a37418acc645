using System;
using System.Collections.Generic;
using System.Linq;

namespace alleNor.CommonBL.Exceptions
{
    /// <summary>
    /// Collects exceptions under a key each, e.g. one per program that failed, to be thrown together.
    /// </summary>
    public class ExceptionCollection : Exception
    {
        private readonly List<KeyValuePair<string, Exception>> _exceptions = new List<KeyValuePair<string, Exception>>();

        public void Add(string key, Exception exception)
        {
            _exceptions.Add(new KeyValuePair<string, Exception>(key, exception));
        }

        public int Count
        {
            get { return _exceptions.Count; }
        }

        /// <summary>
        /// The exceptions in the order they were added.
        /// </summary>
        public IEnumerable<KeyValuePair<string, Exception>> ExceptionsByKey
        {
            get { return _exceptions; }
        }

        public override string Message
        {
            get { return string.Join("\n", _exceptions.Select(x => x.Key)); }
        }
    }
}
