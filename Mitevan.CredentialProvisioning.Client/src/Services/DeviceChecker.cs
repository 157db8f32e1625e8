/*
 * Checks that a configured reader or printer can be reached, throwing an exception with a
 * localized message that names the device when it cannot. A disabled device is skipped without any
 * check. The reader check goes through the LibLogicalAccess provider, and the printer check goes
 * through the Windows print server. Both release the objects they opened once the check succeeds.
 */
using LibLogicalAccess;
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Client.Properties;
using System;
using System.Linq;
using System.Printing;

namespace Mitevan.CredentialProvisioning.Client.Services;

public class DeviceChecker
{
    public static void CheckReader(DevicesConfig.ReaderConfig config)
    {
        if (config.Enabled)
        {
            var provider = LibraryManager.getInstance().getReaderProvider(config.ReaderProvider);
            if (provider == null)
            {
                throw new Exception("Cannot initialize reader provider `" + config.ReaderProvider + "`");
            }
            provider.refreshReaderList();

            // An empty unit name takes the provider's default reader unit. Otherwise the name must
            // exactly match one of the readers listed after the refresh above.
            var reader = string.IsNullOrEmpty(config.ReaderUnit) ? provider.createReaderUnit() : provider.getReaderList().Where(r => r.getName() == config.ReaderUnit).FirstOrDefault();
            if (reader == null)
            {
                throw new Exception(string.Format(Resources.DeviceErrorReaderInitialize, config.ReaderUnit));
            }
            reader.Dispose();
            provider.Dispose();
        }
    }

    public static void CheckPrinter(DevicesConfig.PrinterConfig config, bool checkIsOffline)
    {
        if (config.Enabled)
        {
            var srv = new PrintServer();
            // Names are compared case-insensitively, so "Card Printer" matches "card printer".
            var printer = srv.GetPrintQueues().Where(p => p.Name.ToLower() == config.PrinterName.ToLower()).FirstOrDefault();
            if (printer == null)
            {
                throw new Exception(string.Format(Resources.DeviceErrorPrinterInitialize, config.PrinterName));
            }
            if (checkIsOffline)
            {
                // This runs only when asked, so a printer can pass the check by existing while it
                // is offline.
                if (printer.IsOffline || printer.IsNotAvailable)
                {
                    throw new Exception(string.Format(Resources.DeviceErrorPrinterOffline, config.PrinterName));
                }
            }
            srv.Dispose();
        }
    }
}
