/*
 * Shared WPF helpers: extension methods for checking modifier keys, forcing a render pass and
 * checking validation errors across a logical tree, plus a base view model. Properties on that
 * base raise PropertyChanged through SetProperty, so bound controls update.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Collections.Generic;

namespace C3DReportPointAlignTable.Utilities
{
    #region WindowExtensions

    #region Command Line User Inputs
    public static class WindowExtensions
	{
		/// <summary>
		/// Does nothing; Refresh queues it only so that Dispatcher.Invoke waits until pending work
		/// at Render priority or higher has run.
		/// </summary>
		private static Action EmptyDelegate = delegate () { };

		public static bool IsUserMultiSelect(this Window wndw)
		{
			// True while either Shift or either Ctrl key is held down.
			if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift) ||
				Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public static void Refresh(this UIElement uiElement)
		{
			uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
		}

        /// <summary>
        /// Recurses through logical children. A leaf with no error is valid, because All on an
        /// empty sequence returns true.
        /// </summary>
        public static bool IsValid(this DependencyObject obj)
        {
            // The dependency object is valid if it has no errors, and all of its children (that are dependency objects) are error-free.
            return !Validation.GetHasError(obj) &&
            LogicalTreeHelper.GetChildren(obj)
            .OfType<DependencyObject>()
            .All(IsValid);
        }

    }
	#endregion
	#endregion

	#region BaseViewModel -- Used in most databound controls
	public class BaseViewModel : INotifyPropertyChanged
	{
		#region Properties
		/// <summary>
		/// XmlIgnore keeps the parent link and selection state out of XML serialization.
		/// </summary>
		[XmlIgnore]
		public BaseViewModel _parent { get; set; }

        [XmlIgnore]
        private bool _isSelected = false;
		[XmlIgnore]
		public bool IsSelected { get { return this._isSelected; } set { this.SetProperty(ref this._isSelected, value); } }

		#endregion

		#region Constructors
		// non parameter default constructor needed for serialization
		public BaseViewModel() { }

		public BaseViewModel(BaseViewModel parent)
		{
			this._parent = parent;
		}

		#endregion

		#region Instance Functions

		protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] String propertyName = "")
		{
			// Returns false and raises no event when the value is unchanged, e.g. setting
			// IsSelected to false while it is already false.
			if (EqualityComparer<T>.Default.Equals(storage, value)) return false;

			storage = value;
			// CallerMemberName fills in the calling property's name, e.g. "IsSelected".
			this.NotifyPropertyChanged(propertyName);

			return true;
		}

		#endregion

		#region Event Handling

		// Property changed
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
		{
			// With no subscribers the event is null, so raising it unchecked would throw.
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

	}
	#endregion
}
