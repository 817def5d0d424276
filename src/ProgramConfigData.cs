/*
 * Shared static application state: references to the open windows, window type codes, the active
 * connection list and XML path, a filter list and an indexed parameter list. OpenWindow creates a
 * fresh form for a type code and stores it in the matching property. CloseWindow hides or disposes
 * that form, and stops sniffing or the stopwatch where the form has them. P2_ProgramData copies
 * the connection list and XML path in and out of this class. Unknown codes show an error dialog
 * and bring the main window back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AutoEthernetAnalyser
{
    public static class ProgramConfigData
    {
        /// <summary>
        /// ERROR is 0 and the window types follow as 1 to 8; the ushort codes stored and compared
        /// below are these values cast to ushort.
        /// </summary>
        public enum WINDOWS : ushort
        {
            ERROR = 0,
            MAIN_WINDOW,
            NO_FILT_WINDOW,
            ID_FILT_WINDOW,
            IPV6_FILT_WINDOW,
            SIG_FILT_WINDOW,
            SIG_DICT_WINDOW,
            LOG_INT_WINDOW,
            SIG_VIEW_WINDOW
        };

        public static _1_MainWindow mainWindow { get; set; }
        public static _2_NoFiltering noFilteringWindow { get; set; }
        public static _3_IDFiltering idFiltering { get; set; }
        public static _4_IPv6Filtering destFiltering { get; set; }
        public static _5_SignalFiltering signalFiltering { get; set; }
        public static _6_SignalDictionary signalDictionary { get; set; }
        public static _7_LogInterpreter logInterpreter { get; set; }
        public static _8_SignalViewer signalViewer { get; set; }
        public static string filteringType { get; set; }

        /// <summary>
        /// Both start as the main window code; the constants below are aliases for enum values.
        /// </summary>
        public static ushort newWindowType = (ushort)WINDOWS.MAIN_WINDOW;
        public static ushort oldWindowType = (ushort)WINDOWS.MAIN_WINDOW;
        public const ushort notParseId = (ushort)WINDOWS.NO_FILT_WINDOW;
        public const ushort snifferFilteringId = (ushort)WINDOWS.ID_FILT_WINDOW;
        public const ushort destFilteringId = (ushort)WINDOWS.IPV6_FILT_WINDOW;
        public const ushort multiplexerId = (ushort)WINDOWS.SIG_FILT_WINDOW;
        public const ushort signalViewerId = (ushort)WINDOWS.SIG_VIEW_WINDOW;

        /// <summary>
        /// Read and written directly by P2_ProgramData's Save and Load, which copy it element by
        /// element.
        /// </summary>
        public static List<string> actualConnection = new List<string>();
        public static string xmlPath = "ARXML/default.arxml";

        public static System.Collections.ArrayList filters = new System.Collections.ArrayList();


        /// <summary>
        /// Untyped slots read with GetParam and written with SetParam; callers must agree on which
        /// index holds which value.
        /// </summary>
        private static List<Object> parameters = new List<Object>();

        public static object GetParam(int position)
        {
            Object returnValue = null;
            // Out-of-range positions, including negative ones, show an error dialog and return
            // null.
            if (position < parameters.Count && position >= 0)
            {
                returnValue = parameters[position];
            }
            else
            {
                MessageBox.Show("Wrong position to be read, position=" + position + ", List size=" + parameters.Count + ".", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return returnValue;
        }
        public static void SetParam(int position, Object value)
        {
            // Writing past the end grows the list with placeholder objects: with 2 entries and
            // position 4, slots 2, 3 and 4 are added and slot 4 gets the value, while slots 2 and
            // 3 hold plain new objects, not null.
            if (position >= parameters.Count)
            {
                for (int i = parameters.Count; i <= position; i++)
                {
                    parameters.Add(new Object());
                }
            }
            parameters[position] = value;
        }
        public static void ClearParams()
        {
            parameters.Clear();
        }
        public static void CloseWindow(UInt16 winType)
        {

            switch (winType)
            {
                case (UInt16)WINDOWS.MAIN_WINDOW:
                    // The main window is only hidden so it can be shown again; the other forms are
                    // disposed.
                    mainWindow?.Hide();
                    break;
                case (UInt16)WINDOWS.NO_FILT_WINDOW:
                    noFilteringWindow?.Dispose();
                    noFilteringWindow?.StopSniffing();
                    break;
                case (UInt16)WINDOWS.ID_FILT_WINDOW:
                    idFiltering?.Dispose();
                    idFiltering?.StopSniffing();
                    break;
                case (UInt16)WINDOWS.IPV6_FILT_WINDOW:
                    destFiltering?.Dispose();
                    destFiltering?.StopSniffing();
                    break;
                case (UInt16)WINDOWS.SIG_FILT_WINDOW:
                    signalFiltering?.Dispose();
                    signalFiltering?.StopSniffing();
                    break;
                case (UInt16)WINDOWS.SIG_DICT_WINDOW:
                    signalDictionary?.Dispose();
                    break;
                case (UInt16)WINDOWS.LOG_INT_WINDOW:
                    logInterpreter?.Dispose();
                    break;
                case (UInt16)WINDOWS.SIG_VIEW_WINDOW:
                    // The stopwatch is stopped and sniffing ended before the form is disposed.
                    signalViewer?.sw.Stop();
                    signalViewer?.StopSniffing();
                    signalViewer?.Dispose();
                    break;
                case (UInt16)WINDOWS.ERROR:
                default:
                    // ERROR and unknown codes both report the code and show the main window, which
                    // must already be set.
                    MessageBox.Show("Failed to recognize filtering type. No window type: " + winType + ".", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    mainWindow.Show();
                    break;
            }
        }
        public static void OpenWindow(UInt16 winType)
        {
            switch (winType)
            {
                case (UInt16)WINDOWS.MAIN_WINDOW:
                    mainWindow.Show();
                    break;
                case (UInt16)WINDOWS.NO_FILT_WINDOW:
                    // Each open creates a new form and replaces the stored reference; the main
                    // window is the only one reused.
                    noFilteringWindow = new _2_NoFiltering();
                    noFilteringWindow.Show();
                    break;
                case (UInt16)WINDOWS.ID_FILT_WINDOW:
                    idFiltering = new _3_IDFiltering();
                    idFiltering.Show();
                    break;
                case (UInt16)WINDOWS.IPV6_FILT_WINDOW:
                    destFiltering = new _4_IPv6Filtering();
                    destFiltering.Show();
                    break;
                case (UInt16)WINDOWS.SIG_FILT_WINDOW:
                    signalFiltering = new _5_SignalFiltering();
                    signalFiltering.Show();
                    break;
                case (UInt16)WINDOWS.SIG_DICT_WINDOW:
                    signalDictionary = new _6_SignalDictionary();
                    signalDictionary.Show();
                    break;
                case (UInt16)WINDOWS.LOG_INT_WINDOW:
                    logInterpreter = new _7_LogInterpreter();
                    logInterpreter.Show();
                    break;
                case (UInt16)WINDOWS.SIG_VIEW_WINDOW:
                    signalViewer = new _8_SignalViewer();
                    signalViewer.Show();
                    // StartSigViewer runs after Show, once the form is displayed.
                    signalViewer.StartSigViewer();
                    break;
                case (UInt16)WINDOWS.ERROR:
                default:
                    MessageBox.Show("Failed to recognize filtering type. No window type: " + winType + ".", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    mainWindow.Show();
                    break;
            }
        }
    }
}
