/*
 * An exception that carries what the parser expected next and where: the expected items plus
 * stream position, line and column, which only this assembly sets.
 */
using System;
using System.Linq;
using static System.Linq.Enumerable;

namespace Grimoire
{
    [Serializable]
    internal sealed class StrupleExpectingException : Exception
    {
        public StrupleExpectingException(string message) : base(message)
        {
        }

        public string[] Expecting { get; internal set; }
        public long Position { get; internal set; }
        public int Line { get; internal set; }
        public int Column { get; internal set; }
    }
}
