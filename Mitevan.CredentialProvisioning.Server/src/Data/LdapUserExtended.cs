/*
 * Extends the LDAP user with a stored-password value read from stitchMdp and an identifier read
 * from stitchId, each mapped under three directory schemas. The identifier is also published as
 * the primary SID, SID and name-identifier claims.
 */
using Visus.LdapAuthentication;

namespace Mitevan.CredentialProvisioning.Server.Data
{
    public class LdapUserExtended : LdapUserBase
    {
        [LdapAttribute("Active Directory", "stitchMdp")]
        [LdapAttribute("IDMU",             "stitchMdp")]
        [LdapAttribute("RFC 2307",         "stitchMdp")]
        public string? StoredPassword { get; set; }

        [LdapAttribute("Active Directory", "stitchId")]
        [LdapAttribute("IDMU",             "stitchId")]
        [LdapAttribute("RFC 2307",         "stitchId")]
        [Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/primarysid")]
        [Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/sid")]
        [Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")]
        public string? CustomId { get; set; }
    }
}
