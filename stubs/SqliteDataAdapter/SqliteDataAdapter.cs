// Stand-in: Microsoft.Data.Sqlite has no data adapter. This one fills a DataSet/DataTable from a
// SqliteCommand through System.Data's own DbDataAdapter.
using System.Data.Common;

namespace Microsoft.Data.Sqlite
{
    public class SqliteDataAdapter : DbDataAdapter
    {
        public SqliteDataAdapter(SqliteCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
