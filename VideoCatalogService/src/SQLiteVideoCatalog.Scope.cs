namespace VideoCatalogService
{
    public partial class SQLiteVideoCatalog
    {
        /// <summary>
        /// Per-operation connection: the outermost scope on a thread opens its own keyed connection
        /// and makes it the one <see cref="Db"/> returns; nested scopes reuse it. Without a catalog
        /// connection nothing is opened and calls see the shared (null) connection as before.
        /// </summary>
        public sealed class DbScope : IDisposable
        {
            readonly bool m_Owner;

            public DbScope(SQLiteVideoCatalog catalog)
            {
                if (t_opConnection == null && catalog.m_SqlCon != null)
                {
                    t_opConnection = catalog.OpenConnection();
                    m_Owner = true;
                }
            }

            public void Dispose()
            {
                if (!m_Owner)
                    return;
                var con = t_opConnection;
                t_opConnection = null;
                con.Dispose();
            }
        }
    }
}
