// Stand-in for the Oracle provider for .NET Framework (Oracle.ManagedDataAccess.Client), which no
// registry serves here: only the parameter and its type names that QuavoTra's FormHelper builds.
// A parameter holds its name, type and value; DbUtility hands name and value to the configured
// provider like any other DbParameter.
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Clob,
        Int32,
        NVarchar2,
        Varchar2
    }

    public sealed class OracleParameter : DbParameter
    {
        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
            DbType = type == OracleDbType.Int32 ? DbType.Int32 : DbType.String;
        }

        public OracleDbType OracleDbType { get; set; }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }
}
