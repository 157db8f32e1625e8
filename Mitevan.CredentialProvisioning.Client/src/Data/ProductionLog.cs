/*
 * Holds one log entry as four values (time, level, category and message), each written through the
 * inherited SetProperty.
 */
using SharedServices.Services;
using System;

namespace Mitevan.CredentialProvisioning.Client.Data
{
    public class ProductionLog : NotifyPropertyBase
    {
        /// <summary>
        /// Set from the local clock when the object is built, so an entry keeps its creation time
        /// unless Date is assigned.
        /// </summary>
        private DateTime _date = DateTime.Now;
        public DateTime Date
        {
            get => _date;
            set => SetProperty(ref _date, value);
        }

        private string _level = "info";
        public string Level
        {
            get => _level;
            set => SetProperty(ref _level, value);
        }

        private string _category = string.Empty;
        public string Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        private string _message = string.Empty;
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }
    }
}
