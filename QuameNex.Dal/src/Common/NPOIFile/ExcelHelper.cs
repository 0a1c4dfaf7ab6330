/*
 * Builds an in-memory .xls workbook with one sheet from a DataTable. Row 0 holds the column names,
 * and each table row follows as text cells. The workbook is returned unsaved.
 */
using System;
using System.Data;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace QuameNex.Common.Common.NPOIFile
{
    /// <summary>
    /// Excel（.xls）导出
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>DataTable 生成工作簿：首行列名，其余为各行文本；sheetName 为空时用表名或 Sheet1</summary>
        public static HSSFWorkbook BuildWorkbook(DataTable dt, string sheetName)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            if (string.IsNullOrEmpty(sheetName)) sheetName = string.IsNullOrEmpty(dt.TableName) ? "Sheet1" : dt.TableName;
            ISheet sheet = workbook.CreateSheet(sheetName);
            IRow header = sheet.CreateRow(0);
            for (int j = 0; j < dt.Columns.Count; j++)
                header.CreateCell(j).SetCellValue(dt.Columns[j].ColumnName);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Data rows are shifted down by one to leave row 0 for the header. The .xls format
                // caps a sheet at 65,536 rows.
                IRow row = sheet.CreateRow(i + 1);
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    object v = dt.Rows[i][j];
                    // Every value is written as a string, so numbers and dates land as text cells,
                    // and null or DBNull become empty cells.
                    row.CreateCell(j).SetCellValue(v == null || v is DBNull ? string.Empty : v.ToString());
                }
            }
            return workbook;
        }
    }
}
