/*
 * Exception thrown when a tree id matches no dataset table.
 */
using System;

namespace Privozo.NetworkCommand.Helper;

public class ConverterException : Exception
{
    public ConverterException(string message) : base(message)
    {

    }
}
