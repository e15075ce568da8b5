using System.Diagnostics;
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace VideoCatalogService
{
    public partial class SQLiteVideoCatalog
    {
        /// <summary>
        /// Copy-recovery: salvages the catalog row by row into a new file at target_path keyed
        /// with the same password. Tables are recreated from sqlite_master and copied in rowid
        /// order; a read error is passed by skipping ahead in growing steps. Returns a summary,
        /// or null with m_LastError set (the partial target is deleted).
        /// </summary>
        public string RecoverCatalog(string target_path, CancellationToken token, Action<RecoverStatus> progress)
        {
            // The error is cleared first so a message left over from an earlier call is never
            // reported. It stays empty on success.
            m_LastError = "";
            StringBuilder diag = new StringBuilder();
            string diagPath = GetDiagLogPath(".recover.log");
            // Percent and EtaSeconds stay -1, meaning unknown, until the copy phase sets them.
            // Tables starts as an empty array rather than null.
            RecoverStatus status = new RecoverStatus { State = "running", Phase = "check", Percent = -1, EtaSeconds = -1, Table = "", Result = "", Details = "", ErrorCode = "", ErrorDrive = "", ErrorDetail = "", Tables = new RecoverTableResult[0] };
            List<RecoverTableResult> damaged = new List<RecoverTableResult>();
            Stopwatch swPublish = Stopwatch.StartNew();
            // This sends at most one report per 250 ms. Passing true sends it at once; every phase
            // change and every final state does so. The callback receives status.Clone() rather
            // than the live object, which keeps changing.
            Action<bool> publish = (bool force) =>
            {
                if (!force && swPublish.ElapsedMilliseconds < 250) return;
                swPublish.Restart();
                // Tables is rebuilt from the damaged list on each report, so the report includes
                // every damaged table found so far.
                status.Tables = damaged.ToArray();
                progress?.Invoke(status.Clone());
            };
            // These are declared outside the try so the handlers below can use them. The target
            // file is deleted on failure only once it has been opened; an earlier failure does not
            // delete it.
            string drive = "";
            bool targetCreated = false;

            try
            {
                // 1. The target must not be the catalog itself, and its drive must hold a copy.
                string fullTarget = Path.GetFullPath(target_path);
                // Both sides are full paths compared without case, so a relative and an absolute
                // spelling of the catalog file still match. When the catalog path is null, this
                // check is skipped.
                if (m_CatalogFilePath != null && string.Equals(fullTarget, Path.GetFullPath(m_CatalogFilePath), StringComparison.OrdinalIgnoreCase))
                {
                    m_LastError = "The recovery target must not be the catalog itself";
                    return null;
                }
                string destDir = Path.GetDirectoryName(fullTarget);
                if (!Directory.Exists(destDir)) Directory.CreateDirectory(destDir);
                diag.AppendLine(DescribeBackupSource());
                // The WAL file is added because committed pages may still be there rather than in
                // the main file. If either size cannot be read, the estimate is smaller, down to
                // 0.
                try { status.SourceBytes = new FileInfo(m_CatalogFilePath).Length; } catch { /* best effort */ }
                try { if (File.Exists(m_CatalogFilePath + "-wal")) status.SourceBytes += new FileInfo(m_CatalogFilePath + "-wal").Length; } catch { /* best effort */ }
                drive = Path.GetPathRoot(fullTarget);
                // long.MaxValue lets the check below pass whenever free space cannot be measured.
                long free = long.MaxValue;
                try { free = new DriveInfo(drive).AvailableFreeSpace; } catch (ArgumentException) { /* no drive letter (UNC): not checked */ }
                // This compares against the source size, which is only an estimate. Running out of
                // space during the copy is caught as SQLITE_FULL further down.
                if (free < status.SourceBytes)
                {
                    SetRecoverDiskFull(status, drive, free, "");
                    m_LastError = $"Not enough free space on {drive}: {status.SourceBytes} bytes needed, {free} free";
                    publish(true);
                    return null;
                }
                // Any existing file at the target is removed so the new file starts empty.
                if (File.Exists(target_path)) File.Delete(target_path);

                // 2. Snapshot: a read transaction on a connection of its own keeps the copy
                // consistent while the catalog stays usable.
                status.Phase = "snapshot";
                publish(true);
                // With Pooling off, disposing dst really closes the file, so the verification and
                // DeleteRecoverTarget below can open or remove it.
                using (SqliteConnection src = OpenConnection(true))
                using (SqliteConnection dst = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = target_path, Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false, Password = m_CatalogPassword ?? "" }.ConnectionString))
                using (SqliteTransaction snapshot = src.BeginTransaction(deferred: true))
                {
                    List<(string Type, string Name, string Sql)> schema = new List<(string, string, string)>();
                    using (SqliteCommand cmd = src.CreateCommand())
                    {
                        // Automatic indexes have NULL sql and are left out; the constraints in the
                        // table SQL recreate them. Ordering by rowid keeps creation order, so a
                        // virtual table comes before its shadow tables and a table before its
                        // indexes.
                        cmd.CommandText = "SELECT type, name, sql FROM sqlite_master WHERE sql IS NOT NULL OR name = 'sqlite_sequence' ORDER BY rowid;";
                        using (SqliteDataReader rdr = cmd.ExecuteReader())
                            while (rdr.Read()) schema.Add((rdr.GetString(0), rdr.GetString(1), rdr.IsDBNull(2) ? "" : rdr.GetString(2)));
                    }

                    // The new file is keyed with the catalog password when it opens.
                    dst.Open();
                    targetCreated = true;
                    using (SqliteCommand cmd = dst.CreateCommand())
                    {
                        // page_size only takes effect before the first table exists, so it has to
                        // run before any CREATE below.
                        cmd.CommandText = $"PRAGMA page_size = {CatalogPageSize};";
                        cmd.ExecuteNonQuery();
                    }

                    // 3. Tables: plain and virtual ones as the schema has them; the search index's
                    // shadow tables come with their virtual table and are filled through it.
                    List<string> virtualTables = schema.Where(s => s.Type == "table" && s.Sql.StartsWith("CREATE VIRTUAL", StringComparison.OrdinalIgnoreCase)).Select(s => s.Name).ToList();
                    // Only tables created here are copied. The flag marks virtual tables, such as
                    // the search index.
                    List<(string Name, bool IsSearchIndex)> tables = new List<(string, bool)>();
                    // SQLite creates sqlite_sequence by itself with the first AUTOINCREMENT table,
                    // so it is only copied, never created.
                    foreach (var s in schema.Where(s => s.Type == "table" && !s.Name.StartsWith("sqlite_", StringComparison.OrdinalIgnoreCase)))
                    {
                        // Any table named after a virtual table plus "_" is skipped, for example
                        // SubtitleSearch_content. That includes a plain table that merely has such
                        // a name.
                        if (virtualTables.Any(v => s.Name.StartsWith(v + "_", StringComparison.OrdinalIgnoreCase) && !virtualTables.Contains(s.Name))) continue;
                        try
                        {
                            using (SqliteCommand cmd = dst.CreateCommand()) { cmd.CommandText = s.Sql; cmd.ExecuteNonQuery(); }
                            status.TablesCreated++;
                            tables.Add((s.Name, virtualTables.Contains(s.Name)));
                        }
                        catch (SqliteException ex)
                        {
                            // A table that cannot be created is counted and logged, and none of
                            // its rows are copied. It is not part of TablesTotal.
                            status.TablesCreateFailed++;
                            diag.AppendLine($"[create] {s.Name} FAILED code={ex.SqliteErrorCode} msg={ex.Message}");
                        }
                    }
                    // AUTOINCREMENT counters go last, so they overwrite what the copies left.
                    if (schema.Any(s => s.Name == "sqlite_sequence")) tables.Add(("sqlite_sequence", false));

                    // 4. Copy every table in rowid order.
                    status.Phase = "copy";
                    status.TablesTotal = tables.Count;
                    // The copy phase covers 0 to 90 percent. Indexes and verification use the
                    // rest.
                    status.Percent = 0;
                    Stopwatch swCopy = Stopwatch.StartNew();
                    foreach (var t in tables)
                    {
                        status.Table = t.Name;
                        RecoverSetCopyProgress(status, 0, swCopy);
                        publish(true);
                        // Each table is copied in its own transaction on the target.
                        RecoverTableResult r = RecoverCopyTable(src, dst, t.Name, status, token, publish, swCopy);
                        r.IsSearchIndex = t.IsSearchIndex;
                        if (r.Failed) status.TablesFailed++;
                        // Only tables with a failure, a damaged area or unreadable rows are
                        // listed. Clean tables are only counted.
                        if (r.Failed || r.DamagedAreas > 0 || r.Unreadable > 0)
                        {
                            damaged.Add(r);
                            diag.AppendLine($"[copy] {r.Name} copied={r.Copied} damaged_areas={r.DamagedAreas} unreadable={r.Unreadable} reclaimed={r.Reclaimed} lost_up_to={r.LostUpTo} failed={r.Failed}");
                        }
                        // Failed tables count as done too; the summary subtracts them.
                        status.TablesDone++;
                    }
                    diag.AppendLine($"[copy] OK rows={status.RowsCopied} ({swCopy.ElapsedMilliseconds}ms)");

                    // 5. Indexes, once the rows are in.
                    status.Phase = "indexes";
                    status.Table = "";
                    status.Percent = 90;
                    status.EtaSeconds = -1;
                    publish(true);
                    // Indexes are built after the rows so the inserts do not have to maintain
                    // them. An index the salvaged rows violate, such as a UNIQUE one, fails on its
                    // own and is only logged.
                    foreach (var s in schema.Where(s => s.Type == "index" && s.Sql.Length > 0))
                    {
                        token.ThrowIfCancellationRequested();
                        // SQLITE_FULL (13) is not caught here. It reaches the outer handler and
                        // ends the whole recovery.
                        try
                        {
                            using (SqliteCommand cmd = dst.CreateCommand()) { cmd.CommandText = s.Sql; cmd.ExecuteNonQuery(); }
                            status.IndexesCreated++;
                        }
                        catch (SqliteException ex) when (ex.SqliteErrorCode != 13)
                        {
                            status.IndexesFailed++;
                            diag.AppendLine($"[index] {s.Name} FAILED code={ex.SqliteErrorCode} msg={ex.Message}");
                        }
                    }
                }

                // 6. Verify the new file with the catalog password.
                status.Phase = "verify";
                status.Percent = 95;
                publish(true);
                string verifyErr;
                // The using block has closed both connections by now, so the file being checked is
                // complete.
                status.Verified = VerifyDatabaseIntegrity(target_path, m_CatalogPassword, out verifyErr);
                if (!status.Verified)
                {
                    diag.AppendLine("[verify_target] FAILED - " + verifyErr);
                    DeleteRecoverTarget(target_path);
                    m_LastError = "The recovered catalog failed verification: " + verifyErr;
                    publish(true);
                    return null;
                }
                // The size is read after the target is closed.
                status.RecoveredBytes = new FileInfo(target_path).Length;
                publish(true);

                // For example, 12 tables with 1 failed reads "11 of 12 tables". Tables that could
                // not be created are not in either number.
                string summary = $"Recovered {status.RowsCopied:N0} rows in {status.TablesDone - status.TablesFailed} of {status.TablesTotal} tables to {target_path}.";
                if (status.DamagedAreas > 0 || status.RowsUnreadable > 0)
                    summary += $" Damaged areas: {status.DamagedAreas:N0}; rows lost: up to {status.RowsInLostAreas:N0}; recovered past damage: {status.RowsReclaimed:N0}; unreadable: {status.RowsUnreadable:N0}.";
                if (status.TablesFailed > 0 || status.TablesCreateFailed > 0)
                    summary += $" Tables failed: {status.TablesFailed + status.TablesCreateFailed}.";
                summary += $" Indexes: {status.IndexesCreated} created, {status.IndexesFailed} failed. Verified.";
                diag.AppendLine(summary);
                return summary;
            }
            catch (OperationCanceledException)
            {
                diag.AppendLine("[cancelled]");
                // The partial file is removed only if it was opened. An open target transaction
                // was rolled back when its using block was left.
                if (targetCreated) DeleteRecoverTarget(target_path);
                m_LastError = "cancelled";
                return null;
            }
            catch (Exception ex)
            {
                diag.AppendLine("[exception] msg=" + ex.Message);
                if (targetCreated) DeleteRecoverTarget(target_path);
                // SQLITE_FULL: the target drive ran out of space during the copy.
                if (ex is SqliteException sx && sx.SqliteErrorCode == 13)
                {
                    // -1 marks free space that could not be read.
                    long free = -1;
                    try { free = new DriveInfo(drive).AvailableFreeSpace; } catch { /* best effort */ }
                    SetRecoverDiskFull(status, drive, free, ex.Message);
                    publish(true);
                }
                // m_LastError holds the raw message even for a full disk. The structured disk_full
                // details are in status.
                m_LastError = ex.Message;
                return null;
            }
            finally
            {
                // This also runs for the early returns inside the try, so every outcome is logged.
                AppendDiagLog(diagPath, "Recover", diag);
            }
        }

        /// <summary>
        /// Copies one table. A read error with the next rowid still readable marks that row
        /// unreadable; otherwise a damaged area starts and reading resumes further on in
        /// doubling steps (at most COPY_MAX_SKIP), until a row is found, the table's end is
        /// passed, or the resume limits are reached.
        /// </summary>
        private RecoverTableResult RecoverCopyTable(SqliteConnection src, SqliteConnection dst, string table, RecoverStatus status, CancellationToken token, Action<bool> publish, Stopwatch swCopy)
        {
            RecoverTableResult r = new RecoverTableResult { Name = table };
            // Quotes inside the name are doubled: a"b becomes "a""b".
            string q = "\"" + table.Replace("\"", "\"\"") + "\"";
            List<string> cols = new List<string>();
            // These sentinels mean the range is unknown. Reading then runs until no more rows come
            // back.
            long minRowid = long.MinValue, maxRowid = long.MaxValue;
            using (SqliteCommand cmd = src.CreateCommand())
            {
                try
                {
                    // Without the column list nothing can be copied, so the table is failed with
                    // no rows.
                    cmd.CommandText = $"PRAGMA table_info({q});";
                    using (SqliteDataReader rdr = cmd.ExecuteReader())
                        while (rdr.Read()) cols.Add("\"" + rdr.GetString(1).Replace("\"", "\"\"") + "\"");
                }
                catch (SqliteException) { r.Failed = true; return r; }
                try
                {
                    // The ends of the rowid range read only the edges of the table, so they
                    // often survive damage in between; they give the progress and the end.
                    cmd.CommandText = $"SELECT min(rowid), max(rowid) FROM {q};";
                    // min(rowid) is NULL for an empty table, which returns with nothing copied and
                    // not failed.
                    using (SqliteDataReader rdr = cmd.ExecuteReader())
                        if (rdr.Read() && !rdr.IsDBNull(0)) { minRowid = rdr.GetInt64(0); maxRowid = rdr.GetInt64(1); }
                        else return r;
                }
                catch (SqliteException) { /* unknown: read until the end is found */ }
            }
            // The AUTOINCREMENT inserts already wrote counters into the target. sqlite_sequence
            // has no unique key, so without this delete each table would end up with two rows.
            if (table == "sqlite_sequence")
                using (SqliteCommand cmd = dst.CreateCommand()) { cmd.CommandText = "DELETE FROM sqlite_sequence;"; cmd.ExecuteNonQuery(); }

            using (SqliteTransaction tx = dst.BeginTransaction())
            using (SqliteCommand sel = src.CreateCommand())
            using (SqliteCommand probe = src.CreateCommand())
            using (SqliteCommand ins = dst.CreateCommand())
            {
                // rowid is always column 0. A table with no columns listed copies only its rowid.
                string colList = cols.Count > 0 ? ", " + string.Join(", ", cols) : "";
                sel.CommandText = $"SELECT rowid{colList} FROM {q} WHERE rowid >= @from ORDER BY rowid;";
                probe.CommandText = $"SELECT rowid FROM {q} WHERE rowid >= @from ORDER BY rowid LIMIT 1;";
                ins.Transaction = tx;
                // rowid is inserted explicitly so every row keeps its id. With 3 columns the
                // parameters are @p0 (rowid) to @p3.
                ins.CommandText = $"INSERT INTO {q} (rowid{colList}) VALUES ({string.Join(", ", Enumerable.Range(0, cols.Count + 1).Select(i => "@p" + i))});";
                for (int i = 0; i <= cols.Count; i++) ins.Parameters.Add(new SqliteParameter("@p" + i, null));
                SqliteParameter selFrom = sel.Parameters.Add(new SqliteParameter("@from", long.MinValue));
                SqliteParameter probeFrom = probe.Parameters.Add(new SqliteParameter("@from", long.MinValue));

                // Without a readable minimum, reading starts where the catalog's ids start.
                long from = minRowid != long.MinValue ? minRowid : 0, damageStart = 0, step = 1;
                // resumes counts every restart of the read in this table. noProgress counts
                // restarts in a row that found nothing; it is reset by a copied row or a passed
                // unreadable key.
                int resumes = 0, noProgress = 0;
                bool inDamage = false, outOfOrder = false;
                // The count includes every rowid in the area, so it is an upper bound when ids are
                // sparse. For example, an area from 100 to 163 adds 64.
                void EndDamage(long upTo)
                {
                    r.LostUpTo = upTo;
                    status.RowsInLostAreas += upTo - damageStart + 1;
                    inDamage = false;
                }
                while (true)
                {
                    try
                    {
                        selFrom.Value = from;
                        using (SqliteDataReader rdr = sel.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                token.ThrowIfCancellationRequested();
                                long rowid = rdr.GetInt64(0);
                                // Keys out of order come from a damaged page.
                                if (rowid < from) { outOfOrder = true; break; }
                                // A damaged area ends where this read started: rows in it are lost.
                                if (inDamage) EndDamage(from - 1);
                                for (int i = 0; i <= cols.Count; i++) ins.Parameters[i].Value = rdr.GetValue(i);
                                // Only a failed insert is counted as an unreadable row.
                                // SQLITE_FULL escapes and ends the recovery.
                                try
                                {
                                    ins.ExecuteNonQuery();
                                    r.Copied++;
                                    status.RowsCopied++;
                                    // Rows copied after the table's first damaged area are also
                                    // counted as reclaimed.
                                    if (r.DamagedAreas > 0) { r.Reclaimed++; status.RowsReclaimed++; }
                                }
                                catch (SqliteException ex) when (ex.SqliteErrorCode != 13)
                                {
                                    r.Unreadable++;
                                    status.RowsUnreadable++;
                                }
                                noProgress = 0;
                                // A restart resumes just after the last copied row. long.MaxValue
                                // cannot be passed, so the table ends there.
                                from = rowid == long.MaxValue ? rowid : rowid + 1;
                                if (rowid == long.MaxValue) break;
                                // The share is worked out in double so a range spanning the whole
                                // long range cannot overflow. For example, min 1, max 1000 and
                                // rowid 250 give 0.25.
                                if (maxRowid != long.MaxValue && minRowid != long.MinValue)
                                    RecoverSetCopyProgress(status, (double)(rowid - minRowid + 1) / ((double)maxRowid - minRowid + 1), swCopy);
                                publish(false);
                            }
                        }
                        // A read that ends before the table's last row passed a damaged page
                        // without an error.
                        if (!outOfOrder && (maxRowid == long.MaxValue || from > maxRowid)) break;
                    }
                    catch (SqliteException ex) when (ex.SqliteErrorCode != 13) { /* read error: resumed below */ }

                    // Every path to this point counts as one resume: a read error, out-of-order
                    // keys, or a read that stopped short.
                    outOfOrder = false;
                    // Past the limit the table is failed. The rows copied so far are still
                    // committed below.
                    if (++resumes > COPY_MAX_RESUMES) { r.Failed = true; break; }
                    long? next = null;
                    try
                    {
                        probeFrom.Value = from;
                        object o = probe.ExecuteScalar();
                        if (o != null && o != DBNull.Value) next = Convert.ToInt64(o, CultureInfo.InvariantCulture);
                        // A key outside the range comes from a damaged page, not from a row.
                        if (next < from || next > maxRowid) next = null;
                        if (next != null)
                        {
                            // A key whose row reads fine when looked up by itself also came from
                            // a damaged page.
                            selFrom.Value = next.Value;
                            using (SqliteDataReader rdr = sel.ExecuteReader())
                                if (rdr.Read() && rdr.GetInt64(0) == next)
                                {
                                    // Every column is read, so a column that fails throws here,
                                    // next stays set, and the row counts as unreadable.
                                    for (int i = 0; i <= cols.Count; i++) rdr.GetValue(i);
                                    next = null;
                                }
                        }
                    }
                    catch (SqliteException) { /* the tree itself is damaged here, or the row is unreadable */ }
                    // Exactly one id is skipped, and reading restarts right after it.
                    if (next != null)
                    {
                        // The row's key is readable but its data is not.
                        if (inDamage) EndDamage(from - 1);
                        noProgress = 0;
                        r.Unreadable++;
                        status.RowsUnreadable++;
                        if (next == long.MaxValue) break;
                        from = next.Value + 1;
                        continue;
                    }
                    // Steps grow 1, 2, 4, and so on up to COPY_MAX_SKIP. From the area's start,
                    // the reads resume at +1, +3, +7, +15.
                    if (!inDamage)
                    {
                        inDamage = true;
                        damageStart = from;
                        step = 1;
                        r.DamagedAreas++;
                        status.DamagedAreas++;
                    }
                    else step = Math.Min(step * 2, COPY_MAX_SKIP);
                    // The second test keeps from + step from overflowing long.MaxValue.
                    if (++noProgress > COPY_MAX_NO_PROGRESS_RESUMES || from > long.MaxValue - step) { r.Failed = true; break; }
                    from += step;
                    // Past the table's last row: the area runs to the end.
                    if (from > maxRowid) { EndDamage(maxRowid); break; }
                }
                // When a limit ends the loop inside an area, the area runs to the known maximum
                // or, without one, to the last id tried.
                if (inDamage) EndDamage(maxRowid != long.MaxValue ? maxRowid : from - 1);
                tx.Commit();
            }
            return r;
        }

        /// <summary>Copy takes percent 0..90; the ETA follows the share done so far.</summary>
        private static void RecoverSetCopyProgress(RecoverStatus status, double tableShare, Stopwatch swCopy)
        {
            // For example, 4 tables with 1 done and the second half copied gives done = 1.5/4 =
            // 0.375, so Percent is 33. After 30 s the ETA is 30 × 0.625 / 0.375 = 50 s. Below 1 %
            // the ETA stays unknown. Math.Max avoids dividing by zero when there are no tables.
            double done = (status.TablesDone + Math.Min(1.0, Math.Max(0.0, tableShare))) / Math.Max(1, status.TablesTotal);
            status.Percent = (int)(done * 90);
            status.EtaSeconds = done > 0.01 ? (int)(swCopy.Elapsed.TotalSeconds * (1 - done) / done) : -1;
        }

        private static void SetRecoverDiskFull(RecoverStatus status, string drive, long free, string detail)
        {
            status.ErrorCode = "disk_full";
            status.ErrorDrive = drive;
            // The needed size reported is the source estimate, not what the copy actually used.
            status.NeededBytes = status.SourceBytes;
            status.FreeBytes = free;
            status.ErrorDetail = detail;
        }

        /// <summary>Removes a partial recovery target and its journal files; never throws.</summary>
        private static void DeleteRecoverTarget(string target_path)
        {
            // Each file is tried on its own, so one that cannot be deleted does not keep the rest.
            foreach (string p in new[] { target_path, target_path + "-journal", target_path + "-wal", target_path + "-shm" })
            {
                try { if (File.Exists(p)) File.Delete(p); } catch { /* best effort */ }
            }
        }
    }
}
