/*
 * Holds a Value and a saved reference to an earlier value. SaveState marks the current reference
 * as the restore point, and RollBack assigns it back through the setter so that Changed fires.
 * Both start as the same new T, so rolling back before any save returns the initial object.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;


namespace Cognex.NetworkServer.Administrator.Client.Framework
{
    public class RollBackableObservableObject<T> : ObservableObject where T : class, new()
	{
		public RollBackableObservableObject()
		{
            _value = new T();
            _oldValue = _value;
        }

        /// <summary>
        /// Gets or sets the Value 
        /// </summary>
        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                if (Changed != null)
                    Changed();
            }
        }

        protected void SaveState()
		{
            _oldValue = _value;
        }


		public void RollBack()
		{
            Value = _oldValue;
        }

		private T _oldValue;
		private T _value;

		public event Action Changed;
	}
}
