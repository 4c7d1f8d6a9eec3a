/*
 * Gives WPF pages shared modal error and warning dialogs. Both build their text through
 * FormatMessage, which stacks the title, message, optional detail and optional exception as
 * blank-line-separated blocks. The error path closes the application once the user dismisses the
 * box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    public class BasePage : Page
    {
        internal void ShowErrorAndExit(string message, string detail = null, string title = "Error", Exception ex = null)
        {
            MessageBox.Show(FormatMessage(message, detail, title, ex), title, MessageBoxButton.OK,
                            MessageBoxImage.Error);

            // MessageBox.Show is modal, so shutdown starts only after the user clicks OK.
            Application.Current.Shutdown();
        }

        internal void ShowWarning(string message, string detail = null, string title = "Warning", Exception ex = null)
        {
            MessageBox.Show(FormatMessage(message, detail, title, ex),
                            title, MessageBoxButton.OK,
                            MessageBoxImage.Warning);
        }

        private string FormatMessage(string message, string detail = null, string title = null, Exception ex = null)
        {
            var sb = new System.Text.StringBuilder();

            // The title is written into the body as well as the caption, so it stays visible if
            // the caption is cut off.
            if (!string.IsNullOrWhiteSpace(title))
            {
                sb.AppendLine(title);
                sb.AppendLine();
            }

            sb.AppendLine(message);
            sb.AppendLine();

            if (!string.IsNullOrWhiteSpace(detail))
            {
                sb.AppendLine(detail);
                sb.AppendLine();
            }

            if (ex != null)
            {
                sb.AppendLine("Exception:");
                // Exception.ToString gives the type, message, inner exceptions and stack trace,
                // not just Message.
                sb.AppendLine(ex.ToString());
                sb.AppendLine();
            }

            return sb.ToString();
        }
    }
}
