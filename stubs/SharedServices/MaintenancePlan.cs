// Stand-in for Mitevan.SharedServices.MaintenancePlan (the maker's SharedServices library, not served).
// The real class checks a purchased licence. No licence key exists here: LicenseKey stays empty,
// GetProductCode answers null, and RegisterPlan refuses every key.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Mitevan.SharedServices
{
    public class MaintenancePlan
    {
        private static readonly Lazy<MaintenancePlan> _instance = new Lazy<MaintenancePlan>(() => new MaintenancePlan());

        /// <summary>Product codes a client accepts.</summary>
        public static string[] AllowedProductCodes { get; set; } = new string[0];

        public static MaintenancePlan GetSingletonInstance() => _instance.Value;

        /// <summary>The registered licence key; empty while the installation is not registered.</summary>
        public string LicenseKey { get; private set; } = string.Empty;

        /// <summary>The product code carried by the licence key; null without a key.</summary>
        public string GetProductCode() => string.IsNullOrEmpty(LicenseKey) ? null : LicenseKey.Split('-').FirstOrDefault();

        /// <summary>
        /// Registers a licence key. No licence server or key exists here, so every key is refused.
        /// </summary>
        public void RegisterPlan(string licenseKey, string customerName, string verificationCode)
        {
            throw new UnauthorizedAccessException("The licence key could not be verified.");
        }

        /// <summary>This machine's identifier, in groups of four hex digits, to quote when registering.</summary>
        public static string GetUUID(int groups)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.OSVersion.Platform));
                var hex = BitConverter.ToString(hash).Replace("-", string.Empty);
                groups = Math.Max(1, Math.Min(groups, hex.Length / 4));
                return string.Join("-", Enumerable.Range(0, groups).Select(i => hex.Substring(i * 4, 4)));
            }
        }
    }
}
