// Stand-in for GemBox.Spreadsheet, which no package registry here serves: the members the module's
// workbook writer calls (add a worksheet, set a cell's text, border a cell, merge a range, save).
// The workbook is kept in memory and written at Save through NPOI, as .xls (HSSF) or .xlsx (XSSF)
// by the file's extension.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace GemBox.Spreadsheet
{
	public enum LineStyle
	{
		Hair,
		Thin,
		Medium
	}

	[Flags]
	public enum MultipleBorders
	{
		Outside = 15
	}

	public sealed class ExcelFile
	{
		private static readonly HSSFPalette Palette = new HSSFPalette(new PaletteRecord());

		public ExcelWorksheetCollection Worksheets { get; } = new ExcelWorksheetCollection();

		public void Save(string path)
		{
			string extension = Path.GetExtension(path).ToLowerInvariant();
			// Only .xls and .xlsx are written in this stub and any other extension throws, whereas
			// GemBox also saves other formats such as CSV.
			if (extension != ".xls" && extension != ".xlsx")
			{
				throw new NotSupportedException("Can't save a workbook as '" + extension + "'.");
			}
			IWorkbook workbook = extension == ".xls" ? new HSSFWorkbook() : (IWorkbook)new XSSFWorkbook();
			var styles = new Dictionary<(LineStyle, int), ICellStyle>();
			foreach (ExcelWorksheet worksheet in Worksheets)
			{
				ISheet sheet = workbook.CreateSheet(worksheet.Name);
				foreach (KeyValuePair<(int Row, int Column), ExcelCell> entry in worksheet.Cells.Cells)
				{
					IRow row = sheet.GetRow(entry.Key.Row) ?? sheet.CreateRow(entry.Key.Row);
					ICell cell = row.CreateCell(entry.Key.Column);
					// Every value is written as text here, unlike GemBox, which keeps numbers and
					// other value types as they are.
					cell.SetCellValue(Convert.ToString(entry.Value.Value));
					CellBorders borders = entry.Value.Style.Borders;
					if (borders.LineStyle != null)
					{
						if (!styles.TryGetValue((borders.LineStyle.Value, borders.Color.ToArgb()), out ICellStyle style))
						{
							style = styles[(borders.LineStyle.Value, borders.Color.ToArgb())] = workbook.CreateCellStyle();
							BorderStyle border = (BorderStyle)Enum.Parse(typeof(BorderStyle), borders.LineStyle.ToString());
							short color = Palette.FindSimilarColor(borders.Color.R, borders.Color.G, borders.Color.B).Indexed;
							style.BorderTop = style.BorderBottom = style.BorderLeft = style.BorderRight = border;
							style.TopBorderColor = style.BottomBorderColor = style.LeftBorderColor = style.RightBorderColor = color;
						}
						cell.CellStyle = style;
					}
				}
				foreach (CellRangeAddress merged in worksheet.Cells.MergedRanges)
				{
					sheet.AddMergedRegion(merged);
				}
			}
			using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				workbook.Write(stream);
			}
		}
	}

	public sealed class ExcelWorksheetCollection : List<ExcelWorksheet>
	{
		public ExcelWorksheet Add(string name)
		{
			ExcelWorksheet worksheet = new ExcelWorksheet(name);
			base.Add(worksheet);
			return worksheet;
		}
	}

	public sealed class ExcelWorksheet
	{
		internal ExcelWorksheet(string name)
		{
			Name = name;
			Cells = new CellRange(this, 0, 0, int.MaxValue, int.MaxValue);
		}

		public string Name { get; }

		public CellRange Cells { get; }
	}

	public sealed class CellRange
	{
		private readonly ExcelWorksheet worksheet;

		private readonly int firstRow, firstColumn, lastRow, lastColumn;

		internal readonly SortedDictionary<(int Row, int Column), ExcelCell> Cells = new SortedDictionary<(int Row, int Column), ExcelCell>();

		internal readonly List<CellRangeAddress> MergedRanges = new List<CellRangeAddress>();

		internal CellRange(ExcelWorksheet worksheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
		{
			this.worksheet = worksheet;
			this.firstRow = firstRow;
			this.firstColumn = firstColumn;
			this.lastRow = lastRow;
			this.lastColumn = lastColumn;
		}

		public ExcelCell this[int row, int column]
		{
			get
			{
				if (!Cells.TryGetValue((row, column), out ExcelCell cell))
				{
					cell = Cells[(row, column)] = new ExcelCell();
				}
				return cell;
			}
		}

		public CellRange GetSubrangeAbsolute(int firstRow, int firstColumn, int lastRow, int lastColumn)
		{
			return new CellRange(worksheet, firstRow, firstColumn, lastRow, lastColumn);
		}

		/// <summary>Merges the range's cells into one; a range of one cell stays as it is.</summary>
		public bool Merged
		{
			set
			{
				if (value && (lastRow > firstRow || lastColumn > firstColumn))
				{
					worksheet.Cells.MergedRanges.Add(new CellRangeAddress(firstRow, lastRow, firstColumn, lastColumn));
				}
			}
		}
	}

	public sealed class ExcelCell
	{
		public object Value { get; set; }

		public CellStyle Style { get; } = new CellStyle();
	}

	public sealed class CellStyle
	{
		public CellBorders Borders { get; } = new CellBorders();
	}

	public sealed class CellBorders
	{
		internal LineStyle? LineStyle { get; private set; }

		internal Color Color { get; private set; }

		/// <summary>Sets the outside borders of the cell; they are the only ones a cell has here.</summary>
		public void SetBorders(MultipleBorders multipleBorders, Color lineColor, LineStyle lineStyle)
		{
			// The multipleBorders argument is ignored and all four borders of the cell take the
			// style, whereas GemBox sets only the borders it names.
			LineStyle = lineStyle;
			Color = lineColor;
		}
	}
}
