/*
 * Holds the login form's username, password and message text and exposes a PropertyChanged event
 * for bindings. The setters only store values, so listeners learn of changes only through calls to
 * OnPropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MauiApp1.Models;

internal class LoginModel : INotifyPropertyChanged
{
    private string _brugernavn;
    private string _kode;
    private string _message;

    public event PropertyChangedEventHandler PropertyChanged;

    public string Bruger
    {
        get { return _brugernavn; }
        set { _brugernavn = value; }
    }
    public string Kode
    {
        get { return _kode; }
        set { _kode = value; }
    }
    public string Message
    {
        get { return _message; }
        set { _message = value; }
    }

    public LoginModel()
    {
        _brugernavn = "Brugernavn";
        _kode = "Kode";
        _message = "";

        OnPropertyChanged("Bruger");
        OnPropertyChanged("Kode");
        OnPropertyChanged("Message");
        OnPropertyChanged();
    }

    /// <summary>
    /// When no name is passed, CallerMemberName supplies the calling member's name. A listener is
    /// notified only if someone subscribed before the call.
    /// </summary>
    public void OnPropertyChanged([CallerMemberName] string name = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
