/*
 * Picks the descriptor service that generates data fields for a fragment description, based on its
 * Type string: RFID, Print or Biometric. Unknown types, and RFID descriptions that are low
 * frequency, yield null.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using System;

namespace Mitevan.CredentialProvisioning.Server.Services;

public class CredentialFragmentTemplateDescriptorFactory
{
    public CredentialFragmentTemplateDescriptorService? Create(FragmentDescription fragmentDescription)
    {
        CredentialFragmentTemplateDescriptorService? result = null;

        if(fragmentDescription.Type == "RFID")
        {
            // Low-frequency RFID falls through and returns null.
            if(!fragmentDescription.IsRFIDLowFrequency())
            {
                return new RFIDFragmentTemplateDescriptorService();
            }
        }else if(fragmentDescription.Type == "Print")
        {
            return new PrintFragmentTemplateDescriptorService();
        }
        else if (fragmentDescription.Type == "Biometric")
        {
            return new BiometricFragmentTemplateDescriptorService();
        }

        return result;
    }
}
