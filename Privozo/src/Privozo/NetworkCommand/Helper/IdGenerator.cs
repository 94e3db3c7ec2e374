/*
 * Builds ids by appending a new GUID, as 32 uppercase hex digits without hyphens, to a fixed
 * prefix.
 */
using System;
using Privozo.DataType;

namespace Privozo.NetworkCommand.Helper;

public class IdGenerator
{
    string Prefix { get; }

    public IdGenerator(UPString prefix)
    {
        Prefix = prefix;
    }

    public UPString Next()
    {
        return new UPString(Prefix + GenerateGuid);
    }

    private string GenerateGuid => Guid.NewGuid().ToString("N").ToUpper();
}
