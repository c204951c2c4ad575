using System;
using System.Windows;
using System.Windows.Navigation;
using Cognex.NetworkServer.Administrator.Client.Helpers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.ComponentModel.DataAnnotations;
using Administrator.Client;

namespace Cognex.NetworkServer.Administrator.Client.Framework
{
	/// <summary>
	/// Base for page view models, kept as one instance per type T. It warns before leaving a page
	/// with unsaved changes.
	/// </summary>
	public abstract class PageBase<T> : ViewModelBaseSingleton<T>, IDiscardable, IDisposable where T : ViewModelBaseSingleton<T>
	{
		#region local members

		private bool _isBusy;
		private bool _isDirty;

		[Display(AutoGenerateField = false)]
		public virtual bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				// Raises the notification and calls BusyChanged only on an actual change. The same
				// applies to IsDirty.
				if (_isBusy != value)
				{
					_isBusy = value;
					RaisePropertyChanged("IsBusy");
					BusyChanged();
				}
			}
		}

		/// <summary>
		/// Method for inherited classes which want to handle being busy themselves.
		/// </summary>
		protected virtual void BusyChanged()
		{ }

		[Display(AutoGenerateField = false)]
		public bool IsInDesignMode
		{
			get { return base.IsInDesignMode; }
		}

		#endregion

		#region page handling

		/// <summary>
		/// Gets the page data.
		/// </summary>
		public virtual void LoadPageData()
		{
		}

		/// <summary>
		/// Called when a new page should be displayed
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Navigation.NavigationEventArgs"/> instance containing the event data.</param>
		public virtual void OnNavigatedTo(NavigationEventArgs e)
		{
			// Every navigation to the page runs Initialize again on the same instance.
			Initialize();
		}

		/// <summary>
		/// Called when we should navigate away from the current page
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Navigation.NavigatingCancelEventArgs"/> instance containing the event data.</param>
		public virtual void OnNavigatingAway(NavigatingCancelEventArgs e)
		{
			// check if we have unsaved changes and issue a warning
			if (IsDirty)
			{
				// OK lets the navigation continue, and Cancel blocks it.
				MessageBoxResult result = MessageBox.Show(ApplicationStrings.Navigation_Warning, ApplicationStrings.Warning, MessageBoxButton.OKCancel);
				if (result == MessageBoxResult.Cancel)
				{
					// Cancel stops the navigation. The exception then leaves this method, so the
					// caller's remaining navigation steps are skipped.
					e.Cancel = true;
					throw new UnsavedChangeException();
				}
				else
				{
					// move to another page, discarding our changes. skip if we're trying to log off.
					if (!e.Uri.OriginalString.Equals("/Login"))
					{
						// Changes are kept when the target is exactly "/Login", compared
						// case-sensitively and with no query. This method itself does not reset
						// IsDirty.
						DiscardChanges();
					}
				}
			}
		}

		#endregion

		#region commands

		[Display(AutoGenerateField = false)]
		public RelayCommand ApplyChangesCommand { get; set; }

		[Display(AutoGenerateField = false)]
		public RelayCommand DiscardChangesCommand { get; set; }

		#endregion

		#region properties

		[Display(AutoGenerateField = false)]
		public virtual bool IsDirty
		{
			get { return _isDirty; }
			set
			{
				if (_isDirty != value)
				{
					_isDirty = value;
					RaisePropertyChanged("IsDirty");
					DirtyChanged();
				}
			}
		}

		#endregion

		#region methods

		/// <summary>
		/// User inherited implementation if special actions should be taken.
		/// </summary>
		public virtual void DirtyChanged()
		{
			// empty implementation in case the derived class does not need to implement the interface
		}

		/// <summary>
		/// Discards the changes. This is the default implementation for discarding changes.
		/// </summary>
		public virtual void DiscardChanges()
		{
			// empty implementation in case the derived class does not need to implement the interface
		}

		/// <summary>
		/// Applies the changes. This is the default implementation for applying changes
		/// </summary>
		public virtual void ApplyChanges()
		{
			// empty implementation in case the derived class does not need to implement the interface
		}

		#endregion


		#region IDisposable
		/// <summary>
		/// Called when the singleton should be wiped from the earth. Shouldnt be overriden in derived classes.
		/// </summary>
		public virtual void Dispose()
		{
			// Only the static reference is cleared. The next CreateInstance call stores a new
			// instance.
			SingletonInstance = default(T);
		}
		#endregion
	}

	// Singleton Pattern: http://en.wikipedia.org/wiki/Singleton_pattern
	// Abstract Factory Pattern: http://en.wikipedia.org/wiki/Abstract_factory_pattern
	// CRTP: http://en.wikipedia.org/wiki/Curiously_recurring_template_pattern
	public abstract class ViewModelBaseSingleton<T> : ViewModelBase where T : ViewModelBaseSingleton<T>
	{
		public abstract void Initialize();

		/// <summary>
		/// Each closed type ViewModelBaseSingleton&lt;T&gt; has its own static members, so there is
		/// one slot per T.
		/// </summary>
		protected static T SingletonInstance { get; set; }

		/// <summary>
		/// Calls the provided constructor
		/// </summary>
		/// <param name="newInstance">The new instance.</param>
		/// <returns></returns>
		protected static T CreateInstance(T newInstance)
		{
			if (newInstance == null) throw new ArgumentNullException();
			// The instance is stored before Initialize runs, so Initialize can reach
			// SingletonInstance. If Initialize throws, the slot still holds the new instance.
			SingletonInstance = newInstance;
			SingletonInstance.Initialize();

			return SingletonInstance;
		}
	}
}
