namespace ODataServerLib
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Base of every view of the service's data model (abstract entity type ODataServerLib.View in
    /// Container.cs): a row is keyed by row_id and belongs to the transaction that wrote it.
    /// </summary>
    public abstract class View : INotifyPropertyChanged
    {
        private Guid _row_id;
        private Guid _transaction_id;

        public Guid row_id
        {
            get { return this._row_id; }
            set
            {
                this._row_id = value;
                this.OnPropertyChanged("row_id");
            }
        }

        public Guid transaction_id
        {
            get { return this._transaction_id; }
            set
            {
                this._transaction_id = value;
                this.OnPropertyChanged("transaction_id");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
