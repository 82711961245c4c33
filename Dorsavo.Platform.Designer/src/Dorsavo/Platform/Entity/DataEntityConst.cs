/*
 * Gathers the column names of the query-scheme tables as string constants, each value being the
 * constant's name without the FIELD_ prefix. Being const, every value is compiled into the
 * assemblies that use it, so changing one needs those callers rebuilt too.
 */
namespace Dorsavo.Platform.Entity
{
    /// <summary>
    /// 查询方案及其明细表(SYS_QUERYPARAMS、SYS_QUERYCOLUMNS、SYS_QUERYDETAILS、SYS_QUERYSUBAREA)的字段名
    /// </summary>
    public static class DataEntityConst
    {
        /// <summary>
        /// Constants are kept in ordinal order of their names; for example, SUBAREAHEIGHT comes
        /// before SUB_ID because 'A' sorts before '_'.
        /// </summary>
        public const string FIELD_ALTROWBG = "ALTROWBG";
        public const string FIELD_BUTTONQUESTION = "BUTTONQUESTION";
        public const string FIELD_BUTTONSCRIPT = "BUTTONSCRIPT";
        public const string FIELD_BUTTONTYPE = "BUTTONTYPE";
        public const string FIELD_CAPTION = "CAPTION";
        public const string FIELD_CELLTYPE = "CELLTYPE";
        public const string FIELD_CHECKBOX_FIELD = "CHECKBOX_FIELD";
        public const string FIELD_CONNNO = "CONNNO";
        public const string FIELD_CTRLHEIGHT = "CTRLHEIGHT";
        public const string FIELD_CTRLMARGIN = "CTRLMARGIN";
        public const string FIELD_CTRLTYPE = "CTRLTYPE";
        public const string FIELD_CTRLWIDTH = "CTRLWIDTH";
        public const string FIELD_DATAPARENTINDEX = "DATAPARENTINDEX";
        public const string FIELD_DATATYPE = "DATATYPE";
        public const string FIELD_DATETYPE = "DATETYPE";
        public const string FIELD_DBLCLK_BUSIURL = "DBLCLK_BUSIURL";
        public const string FIELD_DETAILSPOS = "DETAILSPOS";
        public const string FIELD_DLL_NAME = "DLL_NAME";
        public const string FIELD_FIELDNAME = "FIELDNAME";
        public const string FIELD_FILLFIXED = "FILLFIXED";
        public const string FIELD_FILLSQL = "FILLSQL";
        public const string FIELD_FILLTYPE = "FILLTYPE";
        public const string FIELD_FROZENCOL = "FROZENCOL";
        public const string FIELD_GRIDLINECOLOR = "GRIDLINECOLOR";
        public const string FIELD_GRIDLINESTYLE = "GRIDLINESTYLE";
        public const string FIELD_GRIDROWHEIGHT = "GRIDROWHEIGHT";
        public const string FIELD_HASCHECKBOX = "HASCHECKBOX";
        public const string FIELD_HYPERLINK = "HYPERLINK";
        public const string FIELD_INPUTTYPE = "INPUTTYPE";
        public const string FIELD_ISAUTOQUERY = "ISAUTOQUERY";
        public const string FIELD_ISDATAFROMPARENT = "ISDATAFROMPARENT";
        public const string FIELD_ISDEBUG = "ISDEBUG";
        public const string FIELD_ISPOPUP = "ISPOPUP";
        public const string FIELD_ISPOPUPMAX = "ISPOPUPMAX";
        /// <summary>
        /// FIELD_MENU_ID and FIELD_MENU_NAME match the two columns that
        /// Public_Shortcut_DataRefresh's table is documented to return.
        /// </summary>
        public const string FIELD_MENU_ID = "MENU_ID";
        public const string FIELD_MENU_NAME = "MENU_NAME";
        public const string FIELD_MENU_SITE = "MENU_SITE";
        public const string FIELD_ORDERNO = "ORDERNO";
        public const string FIELD_PARAMNAME = "PARAMNAME";
        public const string FIELD_PARAMPOS = "PARAMPOS";
        public const string FIELD_POPUPHEIGHT = "POPUPHEIGHT";
        public const string FIELD_POPUPWIDTH = "POPUPWIDTH";
        public const string FIELD_PREVWIDTH = "PREVWIDTH";
        public const string FIELD_QUERYSQL = "QUERYSQL";
        public const string FIELD_ROWPOS = "ROWPOS";
        public const string FIELD_SHOWDATAGRID = "SHOWDATAGRID";
        public const string FIELD_SHOWDETAILS = "SHOWDETAILS";
        public const string FIELD_SHOWPARAMAREA = "SHOWPARAMAREA";
        public const string FIELD_SHOWQUERYSQL = "SHOWQUERYSQL";
        public const string FIELD_SHOWSUBAREA = "SHOWSUBAREA";
        public const string FIELD_SHOWWIDTH = "SHOWWIDTH";
        public const string FIELD_SUBAREAHEIGHT = "SUBAREAHEIGHT";
        public const string FIELD_SUB_ID = "SUB_ID";
        public const string FIELD_SUB_MENUID = "SUB_MENUID";
        public const string FIELD_SUB_SUBID = "SUB_SUBID";
        public const string FIELD_SUB_TITLE = "SUB_TITLE";
        public const string FIELD_SYS_ID = "SYS_ID";
        public const string FIELD_TABHEADER = "TABHEADER";
        public const string FIELD_TEMPLATE = "TEMPLATE";
        public const string FIELD_TEXTVALUE = "TEXTVALUE";
        public const string FIELD_TREESQL = "TREESQL";
        public const string FIELD_TREE_CODERULE = "TREE_CODERULE";
        public const string FIELD_URL_ADDRESS = "URL_ADDRESS";
        public const string FIELD_WHEREOPER = "WHEREOPER";
    }
}
