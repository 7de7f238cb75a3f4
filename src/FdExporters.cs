using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using GemBox.Spreadsheet;

internal enum FdExportType
{
}

internal enum FdReportType
{
}

internal enum FdLineStyle
{
}

/// <summary>Holds a GCHandle to the exporter's current ExcelWorksheet.</summary>
internal struct WorksheetHandle
{
	internal long _handle;
}

/// <summary>Holds a GCHandle to the exporter's ExcelFile.</summary>
internal struct ExcelFileHandle
{
	internal long _handle;
}

// The slots of IFdBaseExporter, IFdReportExporter and ClassInfo hold function pointers as void*:
// Mono 6.8 can't lay out a struct whose field has a function-pointer type. A caller casts the slot
// to the type its comment gives, e.g. ((delegate*<IFdReportExporter*, bool>)exporter->Begin)(exporter).
internal unsafe struct IFdBaseExporter
{
	/// <summary>
	/// delegate*&lt;IFdBaseExporter*, char*, bool&gt;: saves the workbook under the wide-char path
	/// and frees the exporter.
	/// </summary>
	internal void* SaveAs;
}

internal unsafe struct IFdReportExporter
{
	internal IFdBaseExporter _base;

	/// <summary>delegate*&lt;IFdReportExporter*, bool&gt;</summary>
	internal void* Begin;

	/// <summary>delegate*&lt;IFdReportExporter*, std.basic_string*, bool&gt;</summary>
	internal void* WriteLabel;

	/// <summary>delegate*&lt;IFdReportExporter*, std.string_vector*, bool&gt;</summary>
	internal void* WriteHeader;

	/// <summary>delegate*&lt;IFdReportExporter*, std.string_vector*, bool&gt;</summary>
	internal void* WriteData;

	/// <summary>delegate*&lt;IFdReportExporter*, bool&gt;</summary>
	internal void* End;
}

/// <summary>Writes a report to a workbook, one worksheet for each Begin.</summary>
internal struct FdXLSExporter
{
	internal IFdReportExporter _base;

	internal ExcelFileHandle _excelFile;

	internal WorksheetHandle _worksheet;

	/// <summary>The next row to write.</summary>
	internal int _row;

	/// <summary>The label's row, or -1 while there is none.</summary>
	internal int _labelRow;

	/// <summary>The table's width, the widest header or data row so far.</summary>
	internal int _columns;
}

internal struct FdElemListXLSBase
{
	internal FdXLSExporter _base;
}

internal struct FdPLListVpXLSBase
{
	internal FdXLSExporter _base;
}

internal struct FdAcListVpXLSBase
{
	internal FdXLSExporter _base;
}

internal struct FdPLListCpXLSBase
{
	internal FdXLSExporter _base;
}

internal struct FdEscapeWaysXLSBase
{
	internal FdXLSExporter _base;
}

internal struct FdElemListXLS
{
	internal FdElemListXLSBase _base;
}

internal struct FdPLListVpXLS
{
	internal FdPLListVpXLSBase _base;
}

internal struct FdAcListVpXLS
{
	internal FdAcListVpXLSBase _base;
}

internal struct FdPLListCpXLS
{
	internal FdPLListCpXLSBase _base;
}

internal struct FdEscapeWaysXLS
{
	internal FdEscapeWaysXLSBase _base;
}

/// <summary>The registry of report kinds.</summary>
internal struct FdExporterFactory
{
	internal std.class_info_vector _classInfos;

	internal unsafe struct ClassInfo
	{
		/// <summary>delegate*&lt;FdExportType, bool&gt;</summary>
		internal void* SupportsType;

		/// <summary>delegate*&lt;FdReportType&gt;</summary>
		internal void* ReportType;

		/// <summary>delegate*&lt;IFdReportExporter*&gt;: allocates and constructs an exporter of the kind.</summary>
		internal void* Create;
	}
}

internal partial class Module1
{
	[FixedAddressValueType]
	internal static FdExporterFactory exporterFactory;

	/// <summary>
	/// Sets up the workbook writer with no workbook yet, and points every slot at its own call.
	/// </summary>
	internal unsafe static void ConstructXLSExporter(FdXLSExporter* self)
	{
		InitExcelFile(&self->_excelFile);
		InitWorksheet(&self->_worksheet);
		self->_row = 0;
		self->_labelRow = -1;
		self->_columns = 0;
		self->_base._base.SaveAs = (delegate*<FdXLSExporter*, char*, bool>)&XLSSaveAs;
		self->_base.Begin = (delegate*<FdXLSExporter*, bool>)&XLSBegin;
		self->_base.WriteLabel = (delegate*<FdXLSExporter*, std.basic_string*, bool>)&XLSWriteLabel;
		self->_base.WriteHeader = (delegate*<FdXLSExporter*, std.string_vector*, bool>)&XLSWriteHeader;
		self->_base.WriteData = (delegate*<FdXLSExporter*, std.string_vector*, bool>)&XLSWriteData;
		self->_base.End = (delegate*<FdXLSExporter*, bool>)&XLSEnd;
	}

	/// <summary>Adds a worksheet, making the workbook the first time, and starts it at row 0.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool XLSBegin(FdXLSExporter* self)
	{
		ExcelFile excelFile = GetExcelFile(&self->_excelFile);
		if (excelFile == null)
		{
			excelFile = new ExcelFile();
			SetExcelFile(&self->_excelFile, excelFile);
		}
		SetWorksheet(&self->_worksheet, excelFile.Worksheets.Add("Sheet" + (excelFile.Worksheets.Count + 1)));
		self->_row = 0;
		self->_labelRow = -1;
		self->_columns = 0;
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool XLSWriteLabel(FdXLSExporter* self, std.basic_string* label)
	{
		GetWorksheet(&self->_worksheet).Cells[self->_row, 0].Value = StringToManaged(label);
		self->_labelRow = self->_row++;
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool XLSWriteHeader(FdXLSExporter* self, std.string_vector* header)
	{
		return WriteRow(self, header, (FdLineStyle)2);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool XLSWriteData(FdXLSExporter* self, std.string_vector* data)
	{
		return WriteRow(self, data, (FdLineStyle)1);
	}

	/// <summary>Writes the strings into the next row, each cell bordered in style.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool WriteRow(FdXLSExporter* self, std.string_vector* cells, FdLineStyle style)
	{
		ExcelWorksheet worksheet = GetWorksheet(&self->_worksheet);
		LineStyle lineStyle = ToLineStyle(self, style);
		int column = 0;
		std.string_vector_iterator cell;
		for (GetDataBegin(cells, &cell); cell._Ptr != cells->_Mylast; cell._Ptr++)
		{
			ExcelCell excelCell = worksheet.Cells[self->_row, column++];
			excelCell.Value = StringToManaged(cell._Ptr);
			excelCell.Style.Borders.SetBorders(MultipleBorders.Outside, Color.Black, lineStyle);
		}
		self->_columns = Math.Max(self->_columns, column);
		self->_row++;
		return true;
	}

	/// <summary>Merges the label's row across the table's width.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool XLSEnd(FdXLSExporter* self)
	{
		if (self->_labelRow < 0)
		{
			return true;
		}
		return MergeCells(self, 0, self->_labelRow, Math.Max(self->_columns - 1, 0), self->_labelRow);
	}

	/// <summary>Saves the workbook under path, by its extension, then frees the exporter.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool XLSSaveAs(FdXLSExporter* self, char* path)
	{
		try
		{
			GetExcelFile(&self->_excelFile).Save(new string(path));
		}
		finally
		{
			FreeWorksheet(&self->_worksheet);
			FreeExcelFile(&self->_excelFile);
			Marshal.FreeHGlobal((IntPtr)self);
		}
		return true;
	}

	internal unsafe static void ConstructElemListBase(FdElemListXLSBase* self)
	{
		ConstructXLSExporter((FdXLSExporter*)self);
		IFdReportExporter* slots = (IFdReportExporter*)self;
		slots->Begin = (delegate*<FdElemListXLSBase*, bool>)&ElemListBegin;
		slots->WriteLabel = (delegate*<FdElemListXLSBase*, std.basic_string*, bool>)&ElemListWriteLabel;
		slots->WriteHeader = (delegate*<FdElemListXLSBase*, std.string_vector*, bool>)&ElemListWriteHeader;
		slots->WriteData = (delegate*<FdElemListXLSBase*, std.string_vector*, bool>)&ElemListWriteData;
		slots->End = (delegate*<FdElemListXLSBase*, bool>)&ElemListEnd;
	}

	internal unsafe static void ConstructPLListVpBase(FdPLListVpXLSBase* self)
	{
		ConstructXLSExporter((FdXLSExporter*)self);
		IFdReportExporter* slots = (IFdReportExporter*)self;
		slots->WriteLabel = (delegate*<FdPLListVpXLSBase*, std.basic_string*, bool>)&PLListVpWriteLabel;
		slots->WriteHeader = (delegate*<FdPLListVpXLSBase*, std.string_vector*, bool>)&PLListVpWriteHeader;
		slots->WriteData = (delegate*<FdPLListVpXLSBase*, std.string_vector*, bool>)&PLListVpWriteData;
		slots->End = (delegate*<FdPLListVpXLSBase*, bool>)&PLListVpEnd;
	}

	internal unsafe static void ConstructAcListVpBase(FdAcListVpXLSBase* self)
	{
		ConstructXLSExporter((FdXLSExporter*)self);
		IFdReportExporter* slots = (IFdReportExporter*)self;
		slots->WriteLabel = (delegate*<FdAcListVpXLSBase*, std.basic_string*, bool>)&AcListVpWriteLabel;
		slots->WriteHeader = (delegate*<FdAcListVpXLSBase*, std.string_vector*, bool>)&AcListVpWriteHeader;
		slots->WriteData = (delegate*<FdAcListVpXLSBase*, std.string_vector*, bool>)&AcListVpWriteData;
		slots->End = (delegate*<FdAcListVpXLSBase*, bool>)&AcListVpEnd;
	}

	internal unsafe static void ConstructPLListCpBase(FdPLListCpXLSBase* self)
	{
		ConstructXLSExporter((FdXLSExporter*)self);
		IFdReportExporter* slots = (IFdReportExporter*)self;
		slots->WriteLabel = (delegate*<FdPLListCpXLSBase*, std.basic_string*, bool>)&PLListCpWriteLabel;
		slots->WriteHeader = (delegate*<FdPLListCpXLSBase*, std.string_vector*, bool>)&PLListCpWriteHeader;
		slots->WriteData = (delegate*<FdPLListCpXLSBase*, std.string_vector*, bool>)&PLListCpWriteData;
		slots->End = (delegate*<FdPLListCpXLSBase*, bool>)&PLListCpEnd;
	}

	internal unsafe static void ConstructEscapeWaysBase(FdEscapeWaysXLSBase* self)
	{
		ConstructXLSExporter((FdXLSExporter*)self);
		((IFdReportExporter*)self)->Begin = (delegate*<FdEscapeWaysXLSBase*, bool>)&EscapeWaysBegin;
	}

	internal unsafe static IFdReportExporter* NewElemList()
	{
		FdElemListXLS* self = (FdElemListXLS*)Marshal.AllocHGlobal(sizeof(FdElemListXLS)).ToPointer();
		ConstructElemList(self);
		return (IFdReportExporter*)self;
	}

	internal unsafe static IFdReportExporter* NewPLListVp()
	{
		FdPLListVpXLS* self = (FdPLListVpXLS*)Marshal.AllocHGlobal(sizeof(FdPLListVpXLS)).ToPointer();
		ConstructPLListVp(self);
		return (IFdReportExporter*)self;
	}

	internal unsafe static IFdReportExporter* NewAcListVp()
	{
		FdAcListVpXLS* self = (FdAcListVpXLS*)Marshal.AllocHGlobal(sizeof(FdAcListVpXLS)).ToPointer();
		ConstructAcListVp(self);
		return (IFdReportExporter*)self;
	}

	internal unsafe static IFdReportExporter* NewPLListCp()
	{
		FdPLListCpXLS* self = (FdPLListCpXLS*)Marshal.AllocHGlobal(sizeof(FdPLListCpXLS)).ToPointer();
		ConstructPLListCp(self);
		return (IFdReportExporter*)self;
	}

	internal unsafe static IFdReportExporter* NewEscapeWays()
	{
		FdEscapeWaysXLS* self = (FdEscapeWaysXLS*)Marshal.AllocHGlobal(sizeof(FdEscapeWaysXLS)).ToPointer();
		ConstructEscapeWays(self);
		return (IFdReportExporter*)self;
	}

	internal unsafe static void RegisterClassInfo(delegate*<FdExportType, bool> supportsType, delegate*<FdReportType> reportType, delegate*<IFdReportExporter*> create)
	{
		FdExporterFactory.ClassInfo classInfo;
		classInfo.SupportsType = supportsType;
		classInfo.ReportType = reportType;
		classInfo.Create = create;
		fixed (FdExporterFactory* factory = &exporterFactory)
		{
			PushBackClassInfo(&factory->_classInfos, &classInfo);
		}
	}

	internal unsafe static void RegisterElemList()
	{
		RegisterClassInfo(&ElemListSupportsType, &ElemListReportType, &NewElemList);
	}

	internal unsafe static void RegisterPLListVp()
	{
		RegisterClassInfo(&PLListVpSupportsType, &PLListVpReportType, &NewPLListVp);
	}

	internal unsafe static void RegisterAcListVp()
	{
		RegisterClassInfo(&AcListVpSupportsType, &AcListVpReportType, &NewAcListVp);
	}

	internal unsafe static void RegisterPLListCp()
	{
		RegisterClassInfo(&PLListCpSupportsType, &PLListCpReportType, &NewPLListCp);
	}

	internal unsafe static void RegisterEscapeWays()
	{
		RegisterClassInfo(&EscapeWaysSupportsType, &EscapeWaysReportType, &NewEscapeWays);
	}

	/// <summary>A new exporter of the first kind that supports type.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FactoryGetExporter(FdExportType type, IFdReportExporter** pExporter)
	{
		return CreateExporter(type, null, pExporter);
	}

	/// <summary>A new exporter of the kind that supports type and writes reportType.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FactoryGetReporter(FdExportType type, FdReportType reportType, IFdReportExporter** pExporter)
	{
		return CreateExporter(type, &reportType, pExporter);
	}

	/// <summary>
	/// Walks the registry for the first kind that supports type and, unless reportType is null,
	/// writes *reportType; hands out a new exporter of it. False when no kind fits.
	/// </summary>
	internal unsafe static bool CreateExporter(FdExportType type, FdReportType* reportType, IFdReportExporter** pExporter)
	{
		fixed (FdExporterFactory* factory = &exporterFactory)
		{
			std.class_info_vector_iterator classInfo;
			for (GetClassInfoBegin(&factory->_classInfos, &classInfo); classInfo._Ptr != factory->_classInfos._Mypair._Mylast; classInfo._Ptr++)
			{
				if (((delegate*<FdExportType, bool>)classInfo._Ptr->SupportsType)(type) && (reportType == null || ((delegate*<FdReportType>)classInfo._Ptr->ReportType)() == *reportType))
				{
					*pExporter = ((delegate*<IFdReportExporter*>)classInfo._Ptr->Create)();
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>The registry's cleanup, run from the module's exit list: frees its storage.</summary>
	internal unsafe static void DestroyExporterFactory()
	{
		fixed (FdExporterFactory* factory = &exporterFactory)
		{
			std.class_info_vector_val* vector = &factory->_classInfos._Mypair;
			DestroyClassInfoRange(&factory->_classInfos, vector->_Myfirst, vector->_Mylast);
			if (vector->_Myfirst != null)
			{
				Marshal.FreeHGlobal((IntPtr)vector->_Myfirst);
			}
			*vector = default(std.class_info_vector_val);
		}
	}
}
