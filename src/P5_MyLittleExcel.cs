/*
 * Helpers that read and write cells of a WinForms DataGridView and convert table contents to and
 * from text, CSV, packet captures and tagged strings. FillAt, FillRow, AppendRow, GetAllTableData
 * and GetColumn check InvokeRequired and re-invoke themselves on the grid's UI thread through a
 * matching delegate, so worker threads can call them. FillRow is the central writer: the text, CSV
 * and capture importers all route rows through it, and it grows the grid as needed. The 15-column
 * packet layout built by BlfOrPcapDataToTable, with the raw packet in column 14, is the layout
 * that GetRoughPackets and GetAllTableData expect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using static AutoEthernetAnalyser.P3_ArxmlParser;

namespace AutoEthernetAnalyser
{
    public static class P5_MyLittleExcel
    {
        /// <summary>
        /// Delegate signatures matching the methods below, used to marshal those calls onto the
        /// grid's owning thread.
        /// </summary>
        public delegate void AppendRowDelegate(DataGridView table, List<object> values);
        public delegate void FillAtDelegate(DataGridView table, int row, int column, object value);
        public delegate void FillRowDelegate(DataGridView table, List<object> values, int row = 0);
        public delegate void GetAllTableDataDelegate(DataGridView table, out List<List<string>> output);
        public delegate void GetColumnDelegate(DataGridView table, int column, out List<string> value);



        public static void FillAt(DataGridView table, int row, int column, object value)
        {
            if (table.InvokeRequired)
            {
                var t = new FillAtDelegate(FillAt);
                table.Invoke(t, new object[] { table, row, column, value });
                return;
            }
            // Negative indexes and cells outside the current size are reported in an error dialog
            // and nothing is written; unlike FillRow, FillAt never adds rows.
            if (row < 0 || column < 0)
            {
                MessageBox.Show("Row and collumn cannot be negative number, row=" + row + " column=" + column + ".", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            int rowCount = table.RowCount;
            int columnCount = table.ColumnCount;
            if (row < rowCount && column < columnCount)
            {
                table.Rows[row].Cells[column].Value = value;
            }
            else
            {
                MessageBox.Show("Cannot write to table at {row,col}=[" + row + "," + column + "] because size of table is {row,col}=[" + rowCount + "," + columnCount + "].", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        public static void FillRow(DataGridView table, string[] values, int row = 0)
        {
            // Copies the strings into a List<object> so the string-array overload reuses the list
            // overload's logic.
            List<object> list = new List<object>(values);
            FillRow(table, list, row);
        }

        public static void FillRow(DataGridView table, List<object> values, int row = 0)
        {
            if (table.InvokeRequired)
            {
                var t = new FillRowDelegate(FillRow);
                table.Invoke(t, new object[] { table, values, row });
                return;
            }
            if (row < 0)
            {
                MessageBox.Show("Row cannot be negative number, row=" + row + ".", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            int rowCount = table.RowCount;
            int columnCount = table.ColumnCount;
            // A grid with no columns is rejected because it has no cells to fill.
            if (columnCount == 0)
            {
                MessageBox.Show("ERROR! Table is not inited, number of table columns=" + columnCount + ".", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Only the first min(values.Count, ColumnCount) values are written; extra values are
            // dropped and extra columns keep their old contents.
            int maxCol = values.Count;
            if (columnCount < maxCol)
            {
                maxCol = columnCount;
            }

            // Adds rows until index row exists with at least one row after it: with RowCount 1 and
            // row 0, one row is added; with RowCount 3 and row 2, one is added; with RowCount 3
            // and row 1, none are added.
            for (int i = rowCount - 1; i <= row; i++)
            {
                table.Rows.Add();
            }

            for (int i = 0; i < maxCol; i++)
            {
                table.Rows[row].Cells[i].Value = values[i];
            }
        }
        public static void AppendRow(DataGridView table, List<object> values)
        {
            if (table.InvokeRequired)
            {
                var t = new AppendRowDelegate(AppendRow);
                table.Invoke(t, new object[] { table, values });
                return;
            }
            // Targets the current last row; FillRow then adds one row after it, so each append
            // leaves a fresh last row for the next call.
            int row = table.RowCount - 1;
            // InvalidOperationException and ArgumentException from the grid are logged to the
            // console instead of being passed to the caller.
            try
            {
                FillRow(table, values, row);
            }
            catch (System.InvalidOperationException e)
            {
                Console.WriteLine("Ivalid Op ex: {0}", e);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("Argument ex: {0}", e);
            }
        }
        public static void DeleteTable(DataGridView table)
        {
            if (table != null)
            {
                // Removes the top row RowCount - 1 times, leaving one row: with 5 rows, 4 are
                // removed.
                int rows = table.RowCount;
                for (int i = rows; i > 1; i--)
                {
                    table.Rows.RemoveAt(0);
                }
            }
        }
        public static void SetAllTableData(DataGridView table, List<List<object>> input)
        {
            if (input.Count == 0)
            {
                return;
            }
            // input[0] is skipped and input[i] goes to grid row i - 1, so the first list acts as a
            // header; each row goes through FillRow, which handles thread marshalling and growth.
            int count = input.Count;
            for (int i = 1; i < count; i++)
            {
                FillRow(table, input[i], i - 1);
            }
        }
        /// <summary>Get all data from a table, @return List-List string-"output" </summary>
        public static void GetAllTableData(DataGridView table, out List<List<string>> output)
        {
            if (table.InvokeRequired)
            {
                var t = new GetAllTableDataDelegate(GetAllTableData);
                // output must be assigned before returning; the real list is read back from
                // args[1], where the invoked call on the UI thread leaves its out value.
                output = new List<List<string>>();
                object[] args = new object[] { table, output };
                table.Invoke(t, args);
                output = (List<List<string>>)args[1];
                return;
            }
            output = new List<List<string>>();
            int maxRow = table.RowCount;
            int maxCol = table.ColumnCount;
            // With exactly 15 columns, the last column (index 14, the raw packet in the capture
            // layout) is left out of the result.
            if (15 == maxCol)
            {
                maxCol--;
            }
            for (int i = 0; i < maxRow; i++)
            {
                output.Add(new List<string>());
                for (int j = 0; j < maxCol; j++)
                {
                    // Empty cells become "N/A", so every row of the result has the same number of
                    // entries.
                    if (table.Rows[i].Cells[j].Value != null)
                    {
                        output[i].Add(table.Rows[i].Cells[j].Value.ToString());
                    }
                    else
                    {
                        output[i].Add("N/A");
                    }

                }
            }
        }
        /// <summary>Get Column of data from a table, @return List-String-"output" </summary>
        public static void GetColumn(DataGridView table, int column, out List<string> output)
        {
            if (table.InvokeRequired)
            {
                var t = new GetColumnDelegate(GetColumn);
                // As in GetAllTableData, the result comes back through args[2] after the UI-thread
                // call.
                output = new List<string>();
                object[] args = new object[] { table, column, output };
                table.Invoke(t, args);
                output = (List<string>)args[2];
                return;
            }
            output = new List<string>();
            int maxRow = table.RowCount;
            int maxCol = table.ColumnCount;
            // A column past the end is reported in a dialog and an empty list is returned.
            if (column >= maxCol)
            {
                MessageBox.Show("ERROR! Desired column index=" + column + " is out of table range.\nMaximum column ID=" + maxCol + ".", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            for (int i = 0; i < maxRow; i++)
            {
                // Null cells are skipped rather than padded, so list positions no longer match row
                // indexes when the column has gaps.
                if (table.Rows[i].Cells[column].Value != null)
                {
                    output.Add(table.Rows[i].Cells[column].Value.ToString());
                }
            }
        }
        /// <summary>Get wanted column and extracts it to string</summary>
        public static void GetColumnToString(DataGridView table, int column, out int packetsCount, out string packets, string tagName = "COLUMN")
        {
            packets = "";
            GetColumn(table, column, out List<string> outputList);

            // Each value is wrapped with the tag name plus its list position, such as "COLUMN0"
            // and "COLUMN1", and the pieces are concatenated.
            packetsCount = outputList.Count;
            for (int i = 0; i < packetsCount; i++)
            {
                packets += EncapsulateDataNoParams(tagName + i, outputList[i]);
            }
        }
        public static void GetRoughPackets(DataGridView table, out int packetsCount, out string packets, string tagName = "COLUMN")
        {
            // The number and the raw packet are read from the same row, so a row without a raw
            // packet adds to neither list and the two lists stay aligned.
            List<string> outputTime = new List<string>();
            List<string> outputPackets = new List<string>();
            foreach (DataGridViewRow row in table.Rows)
            {
                // Only rows with a non-null cell 14 are taken; Convert.ToString turns a null
                // number cell into an empty string.
                if (row.Cells[14].Value != null)
                {
                    outputTime.Add(Convert.ToString(row.Cells[0].Value));
                    outputPackets.Add(row.Cells[14].Value.ToString());
                }
            }
            // Drops each entry whose number equals the last kept one, and any leading "N/A"
            // numbers, since tempTime starts as "N/A": numbers "N/A", "3", "3", "4" keep only "3"
            // and "4".
            string tempTime = "N/A";
            for (int i = 0; i < outputTime.Count; i++)
            {
                if (string.Compare(outputTime[i], tempTime) == 0)
                {
                    // Both lists are trimmed together so they stay aligned; i-- re-examines the
                    // entry that moved into slot i.
                    outputTime.RemoveAt(i);
                    outputPackets.RemoveAt(i);
                    i--;
                    continue;
                }
                tempTime = outputTime[i];
            }
            packets = "";
            // The count is taken after removal, so the tags run 0 to packetsCount-1 without gaps.
            packetsCount = outputPackets.Count;
            for (int i = 0; i < packetsCount; i++)
            {
                packets += EncapsulateDataNoParams(tagName + i, outputPackets[i]);
            }

        }
        public static string AllDataToString(List<List<string>> tableData)
        {
            string fileOutput = "";
            // output
            for (int i = 0; i < tableData.Count; i++)
            {
                // Rows with one or zero cells are left out, but the row label still uses the
                // original index i.
                if (tableData[i].Count > 1)
                {
                    // Format is "[row=i]" followed by the cells, separated by three spaces, which
                    // TxtDataToTable splits on when reading back; ["a","b"] at index 2 gives
                    // "[row=2]   a   b".
                    fileOutput += "[row=" + i + "]   ";
                    for (int j = 0; j < tableData[i].Count; j++)
                    {
                        fileOutput += tableData[i][j];
                        if (j < tableData[i].Count - 1)
                        {
                            fileOutput += "   ";
                        }
                    }
                    // No newline follows the last index, but a trailing newline remains if that
                    // last row was skipped.
                    if (i < tableData.Count - 1)
                    {
                        fileOutput += "\n";
                    }
                }
            }

            return fileOutput;
        }
        /// <summary>Converts txt data to data in a given table</summary>
        public static void TxtDataToTable(DataGridView table, string inputFileText)
        {
            string[] delimiters = { "   " };
            // Each line is split on three spaces, and the first piece, the "[row=i]" label written
            // by AllDataToString, is dropped.
            string[] rows = inputFileText.Split(new[] { '\n' });
            for (int i = 0; i < rows.Length; i++)
            {
                string[] collumns = rows[i].Split(delimiters, System.StringSplitOptions.None);
                // Requires the label plus at least two values, so lines holding only one value are
                // ignored; the target row is the line's position, not the number in its label.
                if (collumns.Length > 2)
                {
                    string[] collumnsWithoutId = new string[collumns.Length - 1];
                    Array.Copy(collumns, 1, collumnsWithoutId, 0, collumnsWithoutId.Length);
                    FillRow(table, collumnsWithoutId, i);
                }
            }
        }
        /// <summary>Converts a .csv data to data in a given table </summary>
        public static void CsvDataToTable(DataGridView table, string inputFileText)
        {
            string[] rows = inputFileText.Split(new[] { '\n' });
            for (int i = 1; i < rows.Length; i++) // Reading from first index omits headers
            {
                // Fields are split on ';' with no quote handling, so a value holding ';' splits
                // into two cells. The '\r' of a CRLF line end is not kept in the last cell.
                string[] collumns = rows[i].TrimEnd('\r').Split(';');
                if (collumns.Length > 1)
                {
                    FillRow(table, collumns, i - 1);
                }
            }
        }
        /// <summary>Interprets .blf|.pcap data and outputs it to a given table</summary>
        public static void BlfOrPcapDataToTable(DataGridView table, string inputFileText)
        {
            // PACKETS is built from the whole input text, and each packet fills one grid row at
            // its own index.
            PACKETS pckts = new PACKETS(inputFileText);
            for (int i = 0; i < pckts.packets.Count; i++)
            {
                PACKET pckt = pckts.packets[i];
                // Fixed 15-column layout: index, timestamp, source and destination IPv6, source
                // and destination port, seven "N/A" fields, payload data, and the raw packet in
                // column 14.
                string[] row = new string[] { i.ToString(), pckt.timestamp, pckt.sIPv6, pckt.dIPv6, pckt.sPort, pckt.dPort, "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", pckt.data, pckt.roughPacket };
                FillRow(table, row, i);
            }
        }
        /// <summary>Exports given data to stringBuilder, in .csv style</summary>
        public static StringBuilder AllDataToCsv(DataGridView table)
        {
            StringBuilder csvfile = new StringBuilder();
            string row = "";
            GetAllTableData(table, out List<List<string>> allData);
            // The header line holds the text of every column, joined by ';' with no trailing
            // separator.
            for (int j = 0; j < table.ColumnCount; j++)
            {
                row += table.Columns[j].HeaderText;
                if (j < table.ColumnCount - 1)
                {
                    row += ";";
                }
            }
            csvfile.AppendLine(row);

            // Cells are joined with ';' and no quoting; CsvDataToTable reads this format back and
            // skips the header line.
            for (int i = 0; i < allData.Count; i++)
            {
                row = "";
                for (int j = 0; j < allData[i].Count; j++)
                {
                    row += allData[i][j];
                    if (j < allData[i].Count - 1)
                    {
                        row += ";";
                    }
                }
                // The final row of the read data is not written; AppendLine ends each written row
                // with the platform line ending.
                if (i < allData.Count - 1)
                {
                    csvfile.AppendLine(row);
                }
            }
            return csvfile;
        }
    }
}
