/*
 * Writes the rows of an import error set to a file, either as an Excel workbook or as
 * semicolon-separated UTF-8 text, chosen by the file name's ending. Export is the entry point and
 * passes the same arguments on to ExportToExcel or ExportToText. Both writers take column names
 * from the DataSet's first table and skip its column 0. Both read cell values from the first array
 * of each pair in fullData, and the Excel writer also reads the second array to colour cells.
 * CheckDataSizeForExcel can be called beforehand to avoid the exception ExportToExcel throws when
 * the data is too large.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Reporting;
using System.Globalization;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    class ErrorWriter
    {
        /// <summary>
        /// Returns false when the row count exceeds the sheet height, or when the first table's
        /// column count, column 0 included, exceeds the sheet width. Equal counts still fit.
        /// Example: with a 100 by 10 limit, fullRowCount 101 gives false, while 100 rows and 10
        /// columns give true.
        /// </summary>
        public static bool CheckDataSizeForExcel(string fileName, DataSet errorDataSet, int fullRowCount)
        {
            System.Drawing.Size sheetSize = ExcelExportManager.MaximumSheetSize(fileName);
            if ((fullRowCount > sheetSize.Height) || (errorDataSet.Tables[0].Columns.Count > sheetSize.Width))
            {
                return false;
            }
            return true;
        }

        public static void Export(string fileName, DataSet errorDataSet, int fullRowCount, IEnumerable<PairOf<object[]>> fullData)
        { 
            // The name is lowercased with the invariant culture so endings like .XLS or .Xlsx also
            // match. Both endings are tested because "xlsx" does not end in "xls". Any other name
            // goes to the text writer.
            if (
                (fileName.ToLower(CultureInfo.InvariantCulture).EndsWith("xls"))
                || (fileName.ToLower(CultureInfo.InvariantCulture).EndsWith("xlsx"))
                )
            {
                ExportToExcel(fileName, errorDataSet, fullRowCount, fullData);
                return;
            }
            ExportToText(fileName, errorDataSet, fullRowCount, fullData);
        }

        #region private Methods
        
        private static void ExportToExcel(string fileName, DataSet errorDataSet, int fullRowCount, IEnumerable<PairOf<object[]>> fullData)
        {
            // The size is checked before the workbook is created, so nothing is written when the
            // data will not fit.
            if (!CheckDataSizeForExcel(fileName, errorDataSet, fullRowCount))
            {
                throw new ArgumentException("Data won't fit!");
            }

            ExcelExportManager excelExportManager = new ExcelExportManager(fileName);

            string errorSheetName = excelExportManager.AddWorksheet(GuiManager.StringTable.Get("ErrorTableName"));
            excelExportManager.ActivateWorksheet(errorSheetName);


            // The arrays are one shorter than the column count because column 0 is never exported,
            // so table column i maps to index i - 1. They are reused for every row, and each row
            // overwrites every index.
            object[] values = new object[errorDataSet.Tables[0].Columns.Count - 1];
            bool[] stringBasedColumns = new bool[values.Length];
            string[] numberFormats = new string[values.Length];
            System.Drawing.Font[] fonts = new System.Drawing.Font[] { new System.Drawing.Font("Arial", 10) };
            System.Drawing.Color[] foreColors = new System.Drawing.Color[] { System.Drawing.Color.Black };
            System.Drawing.Color[] backColors = new System.Drawing.Color[values.Length];
            for (int i = 1; i < errorDataSet.Tables[0].Columns.Count; i++)
            {
                values[i - 1] = errorDataSet.Tables[0].Columns[i].ColumnName;
                // The flag is true for columns whose type is not string.
                stringBasedColumns[i - 1] = (errorDataSet.Tables[0].Columns[i].DataType != typeof(string));
                numberFormats[i - 1] = "#0";
                backColors[i - 1] = System.Drawing.Color.White;
            }

            // The header row of column names is inserted first, with the last argument true; every
            // data row below passes false.
            excelExportManager.InsertRow(values, fonts, foreColors, backColors, stringBasedColumns, numberFormats, true);

            foreach (PairOf<object[]> item in fullData)
            {
                for (int i = 1; i < errorDataSet.Tables[0].Columns.Count; i++)
                {
                    // DBNull cells become empty strings. The matching entry of the second array
                    // picks the background: text starting with "M" gives light green, "F" gives
                    // light pink, and anything else gives white, so no colour carries over from a
                    // previous row.
                    values[i - 1] = item[0][i] == DBNull.Value ? "" : item[0][i];
                    string targetFieldSplit = item[1][i].ToString();
                    if (targetFieldSplit.StartsWith("M"))
                    {
                        backColors[i - 1] = System.Drawing.Color.LightGreen;
                    }
                    else if (targetFieldSplit.StartsWith("F"))
                    {
                        backColors[i - 1] = System.Drawing.Color.LightPink;
                    }
                    else
                    {
                        backColors[i - 1] = System.Drawing.Color.White;
                    }
                }
                excelExportManager.InsertRow(values, fonts, foreColors, backColors, stringBasedColumns, numberFormats, false);
            }

            // Saves to the same path the sheet size limit was read for.
            excelExportManager.Save(fileName);
        }

        private static void ExportToText(string fileName, DataSet errorDataSet, int fullRowCount, IEnumerable<PairOf<object[]>> fullData)
        {
            // An existing file is replaced, as the save dialog's overwrite prompt has confirmed.
            // The output is UTF-8.
            using (StreamWriter sWriter = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
            {
                // One builder is cleared and reused for the header and for every row.
                StringBuilder buf = new StringBuilder();
                for (int i = 1; i < errorDataSet.Tables[0].Columns.Count; i++)
                {
                    buf.Append(errorDataSet.Tables[0].Columns[i].ColumnName);
                    // The separator goes only between fields, so three exported columns give a
                    // line like a;b;c with no trailing semicolon.
                    if (i < errorDataSet.Tables[0].Columns.Count - 1)
                    {
                        buf.Append(";");
                    }
                }
                sWriter.WriteLine(buf.ToString());

                foreach (PairOf<object[]> item in fullData)
                {
                    buf.Clear(); 
                    for (int i = 1; i < errorDataSet.Tables[0].Columns.Count; i++)
                    {
                        // Values are written as their ToString text with no quoting, and a DBNull
                        // prints as an empty field.
                        buf.Append(item[0][i].ToString());
                        if (i < errorDataSet.Tables[0].Columns.Count - 1)
                        {
                            buf.Append(";");
                        }
                    }
                    sWriter.WriteLine(buf.ToString());
                }
                sWriter.Flush();
                sWriter.Close();
            }
        }

        #endregion
    }
}
