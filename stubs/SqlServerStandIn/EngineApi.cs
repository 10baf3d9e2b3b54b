// A stand-in for Microsoft SQL Server, used because none runs here.
// The contract between the TDS front end (Tds*.cs) and the T-SQL engine (Engine*.cs).
namespace SqlServerStandIn
{
    // One column of a result set. Type is one of: long, int, short, byte, bool, string, DateTime, decimal, double, byte[].
    public sealed class Column
    {
        public string Name = "";
        public Type Type = typeof(string);
    }

    // Where the engine sends what a batch or RPC produces, in order.
    public interface IResultSink
    {
        // One result set; a value of null is SQL NULL.
        void Rows(IList<Column> columns, IList<object[]> rows);
        // The end of one statement; rowCount is reported unless SET NOCOUNT ON is in force (hasCount false).
        void Done(long rowCount, bool hasCount);
        // A statement failed (the batch or procedure may go on, as T-SQL does).
        void Error(int number, string message);
    }

    // One RPC parameter as the client sent it.
    public sealed class RpcParam
    {
        public string Name = "";      // with '@', as the client spelled it; "" when sent by position
        public string TypeDecl = "";  // T-SQL type, e.g. "bigint", "int", "nvarchar(100)", "datetime", "bit", "tinyint", "nvarchar(max)"
        public object Value;          // input value (null = NULL); for an OUTPUT parameter the engine writes the result here
        public bool IsOutput;
        public bool IsDefault;        // sent with the default-value flag: the procedure's default applies
    }
}
