namespace QuavoTra.Helper.DBHelper
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DbProviderType : byte
    {
        /// <summary>
        /// Microsoft SQL Server数据库。
        /// </summary>
        SqlServer = 0,
        /// <summary>
        /// MySql数据库。
        /// </summary>
        MySql = 1,
        /// <summary>
        /// SQLite数据库。
        /// </summary>
        SQLite = 2,
        /// <summary>
        /// Oracle数据库
        /// </summary>
        Oracle = 3,
        /// <summary>
        /// OracleClient数据库 OledbProvider
        /// </summary>
        ODOracle = 4,
        /// <summary>
        /// OraOLED数据库 
        /// </summary>
        SysOracle = 5,
        /// <summary>
        /// Microsoft ODBC 数据源数据库。
        /// </summary>
        ODBC = 6,
        /// <summary>
        /// OLE DB 数据源数据库。
        /// </summary>
        OleDb = 7,
        /// <summary>
        /// Firebird数据库
        ///</summary>
        Firebird = 8,
        /// <summary>
        /// PostgreSql数据库。
        ///</summary>
        PostgreSql = 9,
        /// <summary>
        /// IBM DB2数据库（除IBM DB2 For Os/390与IBM DB2 AS/400）。
        ///</summary>
        DB2 = 10,
        /// <summary>
        /// Informix数据库。
        ///</summary>
        Informix = 11,
        /// <summary>
        /// SQL Server Mobile数据库。
        ///</summary>
        SqlServerCe = 12


    }
}
