// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), not Excel itself.
// Written from the add-in's calls: the enumerations it names, with Excel's own numeric values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlChartType
    {
        xlColumnClustered = 51
    }

    public enum XlYesNoGuess
    {
        xlGuess = 0,
        xlYes = 1,
        xlNo = 2
    }

    public enum XlReferenceStyle
    {
        xlA1 = 1,
        xlR1C1 = -4150
    }

    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetHidden = 0,
        xlSheetVeryHidden = 2
    }

    public enum XlConnectionType
    {
        xlConnectionTypeOLEDB = 1,
        xlConnectionTypeODBC = 2,
        xlConnectionTypeXMLMAP = 3,
        xlConnectionTypeTEXT = 4,
        xlConnectionTypeWEB = 5,
        xlConnectionTypeDATAFEED = 6,
        xlConnectionTypeMODEL = 7,
        xlConnectionTypeWORKSHEET = 8,
        xlConnectionTypeNOSOURCE = 9
    }

    public enum XlCmdType
    {
        xlCmdCube = 1,
        xlCmdSql = 2,
        xlCmdTable = 3,
        xlCmdDefault = 4,
        xlCmdList = 5,
        xlCmdTableCollection = 6,
        xlCmdExcel = 7,
        xlCmdDAX = 8
    }

    public enum XlListObjectSourceType
    {
        xlSrcExternal = 0,
        xlSrcRange = 1,
        xlSrcXml = 2,
        xlSrcQuery = 3,
        xlSrcModel = 4
    }

    public enum XlCellInsertionMode
    {
        xlOverwriteCells = 0,
        xlInsertDeleteCells = 1,
        xlInsertEntireRows = 2
    }

    public enum XlPivotTableSourceType
    {
        xlDatabase = 1,
        xlExternal = 2,
        xlConsolidation = 3,
        xlScenario = 4,
        xlPivotTable = -4148
    }

    public enum XlPivotTableVersionList
    {
        xlPivotTableVersion2000 = 0,
        xlPivotTableVersion10 = 1,
        xlPivotTableVersion11 = 2,
        xlPivotTableVersion12 = 3,
        xlPivotTableVersion14 = 4,
        xlPivotTableVersion15 = 5,
        xlPivotTableVersionCurrent = -1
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
