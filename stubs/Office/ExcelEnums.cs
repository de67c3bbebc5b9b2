// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), not Excel itself.
// Written from the add-in's calls: the enumerations it names, with Excel's own numeric values.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Only xlColumnClustered is defined here, unlike Excel's XlChartType, which lists many chart
    /// types.
    /// </summary>
    public enum XlChartType
    {
        xlColumnClustered = 51
    }

    public enum XlYesNoGuess
    {
        xlYes = 1,
        xlNo = 2
    }

    public enum XlReferenceStyle
    {
        xlA1 = 1
    }

    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetHidden = 0,
        xlSheetVeryHidden = 2
    }

    public enum XlConnectionType
    {
        xlConnectionTypeOLEDB = 1
    }

    public enum XlCmdType
    {
        xlCmdSql = 2
    }

    public enum XlListObjectSourceType
    {
        xlSrcExternal = 0,
        xlSrcRange = 1
    }

    public enum XlCellInsertionMode
    {
        xlOverwriteCells = 0,
        xlInsertEntireRows = 2
    }

    public enum XlPivotTableSourceType
    {
        xlExternal = 2
    }

    public enum XlPivotTableVersionList
    {
        xlPivotTableVersion15 = 5
    }

    public enum XlBordersIndex
    {
        xlDiagonalDown = 5,
        xlDiagonalUp = 6,
        xlEdgeLeft = 7,
        xlEdgeTop = 8,
        xlEdgeBottom = 9,
        xlEdgeRight = 10,
        xlInsideVertical = 11,
        xlInsideHorizontal = 12
    }
}
