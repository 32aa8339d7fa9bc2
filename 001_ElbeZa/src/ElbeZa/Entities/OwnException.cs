/*
 * Plain exception that only passes a message to its base.
 */
using System;

namespace ElbeZa.Entities
{
    public class OwnException : Exception
    {
        public OwnException(string msg) : base(msg)
        {
        }
    }
}
