/*
 * Holds a start and end date and time plus status, ids and two flags for a view to bind to.
 * Setting StartDato also moves SlutDato to the same value, and the date and time setters raise
 * PropertyChanged for the computed DateDiff and EndBeforeStart, so the view reads those flags
 * again after an edit.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MauiApp1.Models
{
    public class ManRegModel : INotifyPropertyChanged // Since this is our Model we will implement the INotifyPropertyChanged Interface present in System.ComponentModel library
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private DateTime _StartDato;
        public DateTime StartDato
        {
            get { return _StartDato; }
            // Acts only when the value differs, and writes the SlutDato backing field directly, so
            // the SlutDato setter does not run and its notifications are raised here by name.
            set { if (_StartDato != value) { _StartDato = value; _SlutDato = value; OnPropertyChanged("SlutDato"); OnPropertyChanged("DateDiff"); } }
        }

        private DateTime _SlutDato;
        public DateTime SlutDato
        {
            get { return _SlutDato; }
            // Has no equality check, so every assignment notifies DateDiff, even when the value is
            // unchanged.
            set { _SlutDato = value; OnPropertyChanged("DateDiff"); }
        }

        private TimeSpan _StartTid;
        public TimeSpan StartTid
        {
            get { return _StartTid; }
            // EndBeforeStart depends on both times, so each time setter notifies it.
            set { _StartTid = value; OnPropertyChanged("EndBeforeStart"); }
        }

        private TimeSpan _SlutTid;
        public TimeSpan SlutTid
        {
            get { return _SlutTid; }
            set { _SlutTid = value; OnPropertyChanged("EndBeforeStart"); }
        } 
        
        private string? _status;
        public string? Status
        {
            get { return _status; }
            set { _status = value; }
        } 

        private int _startId;
        public int StartId
        {
            get { return _startId; }
            set { _startId = value; }
        } 

        private int _slutId;
        public int SlutId
        {
            get { return _slutId; }
            set { _slutId = value; }
        }
        private bool _syg;
        public bool Syg
        {
            get { return _syg; }
            set { _syg = value; }
        }
        private bool _fri;
        public bool Fri
        {
            get { return _fri; }
            set { _fri = value; }
        } 
        public bool DateDiff {
            // Compares calendar dates only, so a start on the 3rd at 23:00 and an end on the 4th
            // at 01:00 gives true.
            get { return StartDato.Date != SlutDato.Date; }
        } 
        public bool EndBeforeStart {
            // Compares time of day only and ignores the dates: a start at 22:00 and an end at
            // 06:00 gives true.
            get { return StartTid > SlutTid; }
        }

        public void OnPropertyChanged([CallerMemberName] string name = "") // We will use OnPropertyChanged method to inform the view about the change in property value of our model
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // Constructor where are manually setting new start/end times and dates for the view.
        public ManRegModel()
        {
            _StartDato = DateTime.Now;
            _SlutDato = DateTime.Now;
            _StartTid = DateTime.Now.TimeOfDay;
            // TimeOfDay wraps past midnight, so when created at 20:00 SlutTid is 04:00 and
            // EndBeforeStart is true while both dates are today.
            _SlutTid = DateTime.Now.AddHours(8).TimeOfDay;
            _status = "";
            _syg = false;
            _fri = false;
            
            OnPropertyChanged("StartDato");
            OnPropertyChanged("SlutDato");
            OnPropertyChanged("StartTid");
            OnPropertyChanged("SlutTid");
            OnPropertyChanged();
        }
    }
}
