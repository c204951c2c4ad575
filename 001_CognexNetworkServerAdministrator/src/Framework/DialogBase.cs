/*
 * Wraps a ChildWindow of type W around an editable copy of a data object T, and hands the copy
 * back only when the dialog is confirmed. A constructor clones the given data into EditedData and
 * creates the window. ShowWindow binds the window to this instance and shows it. On the first
 * focus event, a depth-first walk of the visual tree finds the keyboard-focusable control with the
 * lowest TabIndex and focuses it later through the dispatcher. When the window closes with
 * DialogResult true, the callback receives EditedData; then both handlers are detached and CleanUp
 * runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using Cognex.NetworkServer.ServiceBase.Internal.Interfaces;
using GalaSoft.MvvmLight;

namespace Cognex.NetworkServer.Administrator.Client.Framework
{
	public class DialogBase<T, W> : ObservableObject
		where T : class, ICloneable<T>, new()
		where W : ChildWindow, new()
	{
		private W _window;
		private readonly Action<T> _okCallback;
		private bool firstFocusSet;

		#region Properties
		[Display(AutoGenerateField = false)]
		public T OriginalData { get; set; }

		[Display(AutoGenerateField = false)]
		public T EditedData { get; set; }
		#endregion

		#region Constructors
		protected DialogBase()
		{
			firstFocusSet = false;
			OriginalData = null;
			EditedData = new T();
			Initialize();
		}

		protected DialogBase(T data, Action<T> callback)
		{
			firstFocusSet = false;
			OriginalData = data;
			// data must not be null, because Clone is called on it; the window edits the clone,
			// and only the clone reaches the callback.
			EditedData = data.Clone();
			_okCallback = callback;
			Initialize();
		}
        #endregion

		#region Initialize

        private void Initialize()
		{
			// Initialize window
			_window = new W();
            _window.Closing += _window_Closing;
			_window.GotFocus += _window_GotFocus;
		}

		private void _window_GotFocus(object sender, RoutedEventArgs routedEventArgs)
		{
			// firstFocusSet only becomes true inside the deferred call, so several focus events
			// before it runs can each queue a Focus call.
			if (!firstFocusSet)
			{
				Control firstFocusableControl = GetFirstFocusableControl(_window);
				// Checks if an element is focussable
				if (firstFocusableControl != null)
				{
					// Wait until the control gets placed on the screen
					_window.Dispatcher.BeginInvoke(() =>
						{
							firstFocusableControl.Focus();
							firstFocusSet = true;
						});
				}
			}
		}
        #endregion

		#region Event handling
        void _window_Closing(object sender, CancelEventArgs e)
		{
			// A null or false DialogResult skips the callback, so closing without OK discards
			// EditedData.
			if (_window.DialogResult.HasValue)
			{
                if (_window.DialogResult.Value)
                {
					// handle the ok button result
					if (_okCallback != null)
						_okCallback(EditedData);
                }					
            }
			// Unhooking both handlers stops further window events from reaching this instance once
			// the dialog is closed.
			_window.Closing -= _window_Closing;
			_window.GotFocus -= _window_GotFocus;
			CleanUp();
		}

		public void ShowWindow()
		{
			_window.DataContext = this; // window has all neccessary references ok
			_window.Show();
		}
        #endregion

		#region Focus handling
		/// <summary>
		/// Gets the first focusable control.
		/// </summary>
		/// <param name="dependencyObject">The dependency object.</param>
		/// <returns></returns>
		private Control GetFirstFocusableControl(DependencyObject dependencyObject)
		{
			int lowestTabIndex = int.MaxValue;
			Control firstFocusableControl=null;

			if (dependencyObject == null) return firstFocusableControl;

			Stack<DependencyObject> todoStack = new Stack<DependencyObject>();
			todoStack.Push(dependencyObject);

			// The loop can stop early: once a control with TabIndex 0 or lower is chosen, no lower
			// index can beat it.
			while (todoStack.Count > 0 && lowestTabIndex > 0)
			{
				DependencyObject item = todoStack.Pop();

				// Check if item is a valid focus target
				Control c = item as Control;
				// A qualifying control is not searched into. Example: a Grid holding a TextBox
				// with TabIndex 3 and a Button with TabIndex 1 ends with the Button, since 1 < 3.
				if (c != null && c.TabIndex < lowestTabIndex && IsKeyboardFocusable(c))
				{
					lowestTabIndex = c.TabIndex;
					firstFocusableControl = c;
				}
				else
				{
					// Add child controls to stack
					int childNumber = VisualTreeHelper.GetChildrenCount(item);
					for (int i = 0; i < childNumber; i++)
					{
						DependencyObject child = VisualTreeHelper.GetChild(item, i);
						todoStack.Push(child);
					}
				}
			}

			return firstFocusableControl;

		}

		private bool IsKeyboardFocusable(FrameworkElement element)
		{
			if (element == null) return false;
			FrameworkElementAutomationPeer peer = FrameworkElementAutomationPeer.CreatePeerForElement(element) as FrameworkElementAutomationPeer;
			return peer != null && peer.IsKeyboardFocusable();
		}

		#endregion

		public virtual void CleanUp()
		{
			// implemented in derived classes
		}
	}
	
}
