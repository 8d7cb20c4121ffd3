/*
 * Writes one-sheet .xlsx workbooks (a bold header row, then one row per record, right-to-left
 * with set column widths) and reads the first sheet of a workbook back as rows of cell text,
 * through ClosedXML. Read keeps column positions from column A and turns numbers, dates and times
 * into invariant text, so the importers parse every cell the same way.
 */
using System.Globalization;
using ClosedXML.Excel;

namespace SolteBex.Services;

public static class XlsxService
{
    public static void Write(
        string path,
        string sheet,
        IReadOnlyList<string> headers,
        IEnumerable<IReadOnlyList<object?>> rows,
        IReadOnlyList<double> widths)
    {
        using var workbook = new XLWorkbook();
        var worksheet = workbook.Worksheets.Add(sheet);
        worksheet.RightToLeft = true;
        for (var c = 0; c < headers.Count; c++)
        {
            worksheet.Cell(1, c + 1).Value = headers[c];
        }

        worksheet.Row(1).Style.Font.Bold = true;

        var r = 2;
        foreach (var row in rows)
        {
            for (var c = 0; c < row.Count; c++)
            {
                worksheet.Cell(r, c + 1).Value = ToCellValue(row[c]);
            }

            r++;
        }

        for (var c = 0; c < widths.Count; c++)
        {
            worksheet.Column(c + 1).Width = widths[c];
        }

        workbook.SaveAs(path);
    }

    /// <summary>
    /// The first sheet's rows up to its last used row and column, as cell text;
    /// empty cells are empty strings. Throws with an Arabic message when the file cannot be read.
    /// </summary>
    public static List<List<string>> Read(string path)
    {
        try
        {
            using var workbook = new XLWorkbook(path);
            var result = new List<List<string>>();
            var worksheet = workbook.Worksheets.FirstOrDefault();
            var lastRow = worksheet?.LastRowUsed()?.RowNumber() ?? 0;
            var lastColumn = worksheet?.LastColumnUsed()?.ColumnNumber() ?? 0;
            for (var r = 1; r <= lastRow; r++)
            {
                var cells = new List<string>(lastColumn);
                for (var c = 1; c <= lastColumn; c++)
                {
                    cells.Add(CellText(worksheet!.Cell(r, c).Value));
                }

                result.Add(cells);
            }

            return result;
        }
        catch (Exception ex)
        {
            throw new IOException("تعذر قراءة ملف Excel: " + ex.Message, ex);
        }
    }

    private static XLCellValue ToCellValue(object? value) => value switch
    {
        null => Blank.Value,
        string s => s,
        int i => i,
        long l => l,
        double d => d,
        bool b => b,
        DateTime dt => dt,
        _ => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "",
    };

    private static string CellText(XLCellValue value)
    {
        switch (value.Type)
        {
            case XLDataType.Number:
                return value.GetNumber().ToString(CultureInfo.InvariantCulture);
            case XLDataType.Boolean:
                return value.GetBoolean() ? "true" : "false";
            case XLDataType.DateTime:
                var dt = value.GetDateTime();
                // A time-only cell sits on Excel's day zero; a date at midnight is a plain date.
                if (dt.Year < 1901) return dt.ToString("HH:mm", CultureInfo.InvariantCulture);
                return dt.TimeOfDay == TimeSpan.Zero
                    ? dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    : dt.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            case XLDataType.TimeSpan:
                var ts = value.GetTimeSpan();
                return $"{(int)ts.TotalHours:00}:{ts.Minutes:00}";
            case XLDataType.Blank:
                return "";
            default:
                return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
