/*
 * Holds one observable log entry raised through a worker's message event; each setter goes through
 * SetProperty, so bound views are notified on change. A new entry defaults to the current local
 * time and level "info".
 */
namespace Mitevan.CredentialProvisioning.Worker.API;

using CommunityToolkit.Mvvm.ComponentModel;

public class ProductionLog : ObservableObject
{
    DateTime _date = DateTime.Now;
    string _level = "info";
    string _category = string.Empty;
    string _message = string.Empty;

    public DateTime Date
    {
        get => _date; 
        set => SetProperty(ref _date, value);
    }
    
    public string Level
    {
        get => _level; 
        set => SetProperty(ref _level, value);
    }
    
    public string Category
    {
        get => _category; 
        set => SetProperty(ref _category , value);
    }
    
    public string Message
    {
        get => _message; 
        set => SetProperty(ref _message, value);
    }
}
