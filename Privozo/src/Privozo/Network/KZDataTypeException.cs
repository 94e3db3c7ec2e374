/*
 * Message-only exception, thrown by ResourceBar.SetTreeNode for any non-resource tree.
 */
using System;

namespace Privozo.Network
{
    public class KZDataTypeException : Exception
    {
        public KZDataTypeException(string message)
            : base(message)
        {
        }
    }
}
