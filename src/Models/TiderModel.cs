using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MauiApp1.Models
{
    /// <summary>
    /// Label texts for the start and end time fields, plus a sick flag.
    /// </summary>
    class TiderModel : INotifyPropertyChanged // Since this is our Model we will implement the INotifyPropertyChanged Interface present in System.ComponentModel library
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private string? _start;
        public string? Start
        {
            get { return _start; }
            set { _start = value; }
        }

        private string? _end;
        public string? End
        {
            get { return _end; }
            set { _end = value; }
        }
        private bool _syg;
        public bool Syg
        {
            get { return _syg; }
            set { _syg = value; }
        }

        public TiderModel()
        {
            // Default labels. The setters raise no change event, so later values reach the view
            // only when it reads them again.
            _start = "Start";
            _end = "Slut";
            OnPropertyChanged("Start");
            OnPropertyChanged("End");
            OnPropertyChanged();
        }

        public void OnPropertyChanged([CallerMemberName] string name = "") // We will use OnPropertyChanged method to inform the view about the change in property value of our model
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
