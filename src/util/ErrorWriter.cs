/*
 * Shows a message in a modal box titled "Error" with an OK button.
 */
using System.Windows;

namespace Scorerol.util
{
    public class ErrorWriter
    {
        public static void Write(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButton.OK);
        }
    }
}
