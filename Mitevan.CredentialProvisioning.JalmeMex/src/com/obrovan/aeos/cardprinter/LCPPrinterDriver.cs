using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Mitevan.CredentialProvisioning.JalmeMex;

namespace com.obrovan.aeos.cardprinter
{
    /// <summary>
    /// Card printer that hands each print request to the local provisioning client as a production.
    /// </summary>
    public class LCPPrinterDriver : PrinterDriver
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        public string Name { get; private set; }
        public string ProductionSetField { get; private set; }
        public string ProductionSet { get; private set; }

        public LCPPrinterDriver(string name, string productionSetField, string productionSet)
        {
            Name = name;
            ProductionSetField = productionSetField;
            ProductionSet = productionSet;
        }

        /// <summary>
        /// The production set is the fixed one when it is set, else the value of the field named by
        /// ProductionSetField; all fields go along as the production's data.
        /// </summary>
        public override void print(Hashtable fields)
        {
            string layout = string.IsNullOrEmpty(ProductionSet)
                ? Convert.ToString(fields[ProductionSetField])
                : ProductionSet;
            IDictionary<string, string> data = new Dictionary<string, string>();
            foreach (DictionaryEntry field in fields)
            {
                data[Convert.ToString(field.Key)] = Convert.ToString(field.Value);
            }

            log.Info(@"print(" + Name + @"): production set " + layout + @", " + data.Count + @" fields");
            LCPClient.GetSingleton().Produce(layout, data);
        }
    }
}
