using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Cognex.NetworkServer.Administrator.Client.Helpers
{
    public static class DataFieldExtensions
    {
        /// <summary>
        /// Same as the overload below, with the copied binding applied unchanged.
        /// </summary>
        public static void ReplaceTextBox(this DataField field, FrameworkElement newControl, DependencyProperty dataBindingProperty)
        {
            ReplaceTextBox(field, newControl, dataBindingProperty, null);
        }

        /// <summary>
        /// Replaces the default TextBox created for a DataField with a custom control.
        /// </summary>
        /// <remarks>
        /// The binding is copied from the existing field to maintain consistency with how the
        /// default TextBox is data bound.
        /// </remarks>
        /// <param name="field">The DataField instance used for the custom control.</param>
        /// <param name="newControl">The custom control.</param>
        /// <param name="dataBindingProperty">
        /// The property on the <paramref name="newControl"/> that should receive the binding.
        /// </param>
        /// <param name="bindingSetupFunction">
        /// An optional function that sets up a binding.
        /// </param>
        public static void ReplaceTextBox(this DataField field, FrameworkElement newControl,
  DependencyProperty dataBindingProperty, Action<Binding> bindingSetupFunction)
        {
            // Content must still be the generated TextBox bound through TextProperty, or
            // GetBindingExpression returns null and the code below throws NullReferenceException.
            // A second call on the same field therefore fails.
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            if (newControl == null)
            {
                throw new ArgumentNullException("newControl");
            }
            // Get the binding used in creation of the current TextBox.
            Binding b = field.Content.GetBindingExpression(TextBox.TextProperty).ParentBinding;
            // Create a copy that can be modified or just used directly.
            Binding bindingCopy = b.CreateCopy();
            if (bindingSetupFunction != null)
            {
                // Edits go to the copy before SetBinding, because a Silverlight binding cannot be
                // changed once it is in use.
                bindingSetupFunction(bindingCopy);
            }
            // Apply the copy to the new control.
            newControl.SetBinding(dataBindingProperty, bindingCopy);
            // Replace the content.
            field.Content = newControl;
        }

        /// <summary>
        /// Creates a copy of the specified <see cref="Binding"/>.
        /// </summary>
        /// <param name="binding">The binding to replicate.</param>
        /// <returns>
        /// A copy of the specified <paramref name="binding"/>.
        /// </returns>
        private static Binding CreateCopy(this Binding binding)
        {
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }
            // Create a copy.
            Binding copy = new Binding();
            // Copy all the needed properties.
            copy.BindsDirectlyToSource = binding.BindsDirectlyToSource;
            // Only the properties set below are carried over. Any other Binding setting keeps its
            // default on the copy.
            copy.Converter = binding.Converter;
            copy.ConverterParameter = binding.ConverterParameter;
            copy.ConverterCulture = binding.ConverterCulture;
            copy.Mode = binding.Mode;
            copy.NotifyOnValidationError = binding.NotifyOnValidationError;
            copy.Path = binding.Path;
            copy.UpdateSourceTrigger = binding.UpdateSourceTrigger;
            copy.ValidatesOnExceptions = binding.ValidatesOnExceptions;
            // Copy the source.
            if (binding.ElementName != null)
            {
                // ElementName, RelativeSource and Source are mutually exclusive on a Binding, and
                // setting more than one throws. So only the first one present is copied.
                copy.ElementName = binding.ElementName;
            }
            else if (binding.RelativeSource != null)
            {
                copy.RelativeSource = binding.RelativeSource;
            }
            else
            {
                copy.Source = binding.Source;
            }
            return copy;
        }
    }
}
