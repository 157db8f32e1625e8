/*
 * Holds user account settings: registration, Identity lockout and password options, cookie
 * lifetime, default team and roles, and a username header name.
 */
using Microsoft.AspNetCore.Identity;
using System;

namespace Mitevan.CredentialProvisioning.Server.Settings {

    public class UserSettings {

        /// <summary>
        /// Registration is open only when it is allowed and no authentication backend is set; a
        /// null or empty backend name counts as none.
        /// </summary>
        public bool CanRegister() {
            return this.AllowRegistration && string.IsNullOrEmpty(this.AuthenticationBackend);
        }

        public bool AllowRegistration { get; set; } = true;
        public bool AllowUsernameSelection { get; set; } = true;
        public string AuthenticationBackend { get; set; }
        public string DefaultTeam { get; set; }
        public bool AllowPersonalDataControl { get; set; } = true;
        /// <summary>
        /// Lockout and Password have no default and stay null unless configured.
        /// </summary>
        public LockoutOptions Lockout { get; set; }
        public TimeSpan CookieExpireTimeSpan { get; set; } = TimeSpan.FromDays(14);
        public bool CookieSlidingExpiration { get; set; } = true;
        public PasswordOptions Password { get; set; }
        public string[] DefaultRoles { get; set; } = new string[] { "User" };
        public string UsernameHttpHeader { get; set; }

    }
}
