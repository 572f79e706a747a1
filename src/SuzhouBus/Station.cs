/*
 * LINQ to SQL entity for one saved station, with string columns and a database-generated integer
 * key. Every column property follows one pattern: when the new value differs, it raises
 * PropertyChanging, stores the value, then raises PropertyChanged. This lets a DataContext track
 * edits and lets bound controls refresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace SuzhouBus
{
    /// <summary>
    /// A [Table] attribute with no name maps the class to a table named Station.
    /// </summary>
    [Table]
    public class Station : INotifyPropertyChanged, INotifyPropertyChanging
    {
        private string _href;
        [Column]
        public string Href
        {
            get { return _href; }
            set
            {
                // Equal values skip the update, so reassigning the same value raises no events and
                // does not mark the entity as changed.
                if (_href != value)
                {
                    NotifyPropertyChanging("Href");
                    _href = value;
                    NotifyPropertyChanged("Href");
                }
            }
        }

        private int _id;
        /// <summary>
        /// Primary key filled by the database as an identity column; AutoSync.OnInsert copies the
        /// generated value back into ID after an insert is submitted, so a new entity holds 0 until
        /// then.
        /// </summary>
        [Column(IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert, IsPrimaryKey = true)]
        public int ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    NotifyPropertyChanging("ID");
                    _id = value;
                    NotifyPropertyChanged("ID");
                }
            }
        }

        private string _sid;
        [Column]
        public string SId
        {
            get { return _sid; }
            set
            {
                if (_sid != value)
                {
                    NotifyPropertyChanging("SId");
                    _sid = value;
                    NotifyPropertyChanged("SId");
                }
            }
        }

        private string _name;
        [Column]
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    NotifyPropertyChanging("Name");
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        private string _number;
        [Column]
        public string Number
        {
            get { return _number; }
            set
            {
                if (_number != value)
                {
                    NotifyPropertyChanging("Number");
                    _number = value;
                    NotifyPropertyChanged("Number");
                }
            }
        }

        private string _comingTime;
        [Column]
        public string ComingTime
        {
            get { return _comingTime; }
            set
            {
                if (_comingTime != value)
                {
                    NotifyPropertyChanging("ComingTime");
                    _comingTime = value;
                    NotifyPropertyChanged("ComingTime");
                }
            }
        }

        private string _lineStart;
        [Column]
        public string LineStart
        {
            get { return _lineStart; }
            set
            {
                if (_lineStart != value)
                {
                    NotifyPropertyChanging("LineStart");
                    _lineStart = value;
                    NotifyPropertyChanged("LineStart");
                }
            }
        }

        private string _lineEnd;
        [Column]
        public string LineEnd
        {
            get { return _lineEnd; }
            set
            {
                if (_lineEnd != value)
                {
                    NotifyPropertyChanging("LineEnd");
                    _lineEnd = value;
                    NotifyPropertyChanged("LineEnd");
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Called before the field is written so a listener, such as a DataContext change tracker,
        /// can record the old value first.
        /// </summary>
        private void NotifyPropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion
    }
}
