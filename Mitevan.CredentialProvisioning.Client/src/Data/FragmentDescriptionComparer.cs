/*
 * Treats fragment descriptions as equal when their Type and SubType match, ignoring their other
 * members.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Client.Data;

public class FragmentDescriptionComparer : IEqualityComparer<FragmentDescription>
{
    public bool Equals(FragmentDescription? x, FragmentDescription? y)
    {
        // The same reference, including both null, counts as equal; a null on one side only does
        // not.
        if (ReferenceEquals(x, y)) return true;
        if (ReferenceEquals(x, null)) return false;
        if (ReferenceEquals(y, null)) return false;
        
        return x.Type == y.Type && x.SubType == y.SubType;
    }

    public int GetHashCode(FragmentDescription obj)
    {
        if (ReferenceEquals(obj, null)) return 0;
        var hashType = obj.Type == null ? 0 : obj.Type.GetHashCode();
        var hashSubType = obj.SubType == null ? 0 : obj.SubType.GetHashCode();

        // The hash uses the same two fields as Equals, so equal descriptions always hash alike; a
        // null part counts as 0.
        return hashType ^ hashSubType;
    }
}
