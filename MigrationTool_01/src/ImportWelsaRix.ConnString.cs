/*
 * Builds the connection string for the import database, with only the server taken from the
 * caller.
 */
namespace MigrationTool_01
{
    public partial class ImportWelsaRix
    {
        #region [ IMPORTAR DATABSE ]

     
        public static string ImportConnString(string DataSource)
        {
            // DataSource is inserted as given, so "srv01" yields "Data Source=srv01;".
            return "Connect Timeout=600;Persist Security Info=False;Initial Catalog=gartevio;Packet Size=4096;Data Source="+ DataSource + ";User=gartevio_admin;Password=<DB_PASSWORD>";
        }
        #endregion
    }
}
