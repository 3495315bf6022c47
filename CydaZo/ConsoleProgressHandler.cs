/*
 * Turns progress reports into console text. The IProgressMonitor callback on an instance forwards
 * to the static ReportProgress, which the PanaCast updater also calls directly, so both paths
 * print the same text.
 */
using System;

namespace CydaZo
{
    class ConsoleProgressHandler : IProgressMonitor
    {
        /// <summary>
        /// Keeps no state, so every instance prints exactly what the static method prints.
        /// </summary>
        public void ProgressChanged(int percentage, ProgressState state) => ReportProgress(percentage, state);

        /// <summary>
        /// Prints one line per report; unknown states print nothing.
        /// </summary>
        public static void ReportProgress(int percentage, ProgressState state)
        {
                // The percentage is printed as given, with no range check; for example, 42 with
                // Updating prints "42%  updating..".
                switch (state)
                {
                    case ProgressState.Starting:
                        Console.WriteLine($"{percentage}%  starting..");
                        break;
                    case ProgressState.Updating:
                        Console.WriteLine($"{percentage}%  updating..");
                        break;
                    case ProgressState.Complete:
                        Console.WriteLine($"{percentage}%  complete");
                        break;
                    case ProgressState.Error:
                        Console.WriteLine($"{percentage}%  failed");
                        break;
                    case ProgressState.AlreadyUpToDate:
                        Console.WriteLine($"{percentage}%  already up-to-date");
                        break;
                    default:
                        break;
                }
        }
    }
}
