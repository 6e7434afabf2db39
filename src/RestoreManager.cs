/*
 * Replays backup files holding rows that could not be written to a database. Each file holds one
 * serialized value per target column, and Restore inserts those values as one row and then deletes
 * the file. The constructor chooses an ODBC or OLE DB writer from the connection string's Provider
 * key. Initialize opens the connection, builds a prepared positional insert and takes each
 * parameter's type and nullability from the table schema, so Initialize must succeed before
 * Restore is called. Static helpers find the backup directory from environment variables, list
 * backup files per action id in creation order, and keep per-action count files in a DBInfo
 * subdirectory whose file names carry the count; the Win32 FindFirstFileEx family does the
 * enumeration.
 */
using CommonHelpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// DBへの書込み失敗時にバックアップデータをリストアする機能を提供します。
    /// </summary>
    public class RestoreManager : IDisposable
    {
        /// <summary>
        /// DB情報ファイルを格納するディレクトリ名です。
        /// </summary>
        private static readonly string DB_INFO_DIR = "DBInfo";

        /// <summary>
        /// DB書込みコンポーネント。
        /// </summary>
        private IDBManager _manager;

        /// <summary>
        /// DBへの書込み用接続文字列。
        /// </summary>
        private string _connectionString;

        /// <summary>
        /// 書込み対象テーブルの名称。
        /// </summary>
        private string _tableName;

        /// <summary>
        /// バックアップファイルからDBに書込むカラムのリスト。
        /// </summary>
        private string[] _columnList;

        /// <summary>
        /// ODBC接続を使うか？
        /// </summary>
        private bool _isOdbc;

        /// <summary>
        /// DB書込みコンポーネントの共通インタフェースを宣言します。
        /// </summary>
        private interface IDBManager : IDisposable
        {
            /// <summary>
            /// コンポーネントを初期化します。
            /// </summary>
            /// <param name="connectionString">DBへの接続文字列。</param>
            /// <param name="tableName">書込み対象テーブルの名称。</param>
            /// <param name="columnList">バックアップファイルからDBに書込むカラムのリスト。</param>
            void Initialize(string connectionString, string tableName, IList<string> columnList);

            /// <summary>
            /// DB書込みをおこない、バックアップファイルを削除します。
            /// </summary>
            /// <param name="fileName">バックアップファイルの名称。</param>
            void Restore(string fileName);
        }

        /// <summary>
        /// DB書込みコンポーネントの共通実装を提供します。
        /// </summary>
        /// <typeparam name="ConnectionType">DB接続オブジェクトの型。</typeparam>
        /// <typeparam name="CommandType">DBコマンドオブジェクトの型。</typeparam>
        /// <typeparam name="ParameterType">DBパラメータオブジェクトの型。</typeparam>
        private abstract class DBManager<ConnectionType, CommandType, ParameterType>
                                                                         : IDBManager
            where ConnectionType : IDbConnection
            where CommandType : IDbCommand
            where ParameterType : IDbDataParameter
        {
            /// <summary>
            /// DBパラメータオブジェクト。
            /// </summary>
            private List<ParameterType> _paramList = new List<ParameterType>();

            /// <summary>
            /// DB接続オブジェクト
            /// </summary>
            private ConnectionType _connection;

            /// <summary>
            /// DB Insertコマンドオブジェクト
            /// </summary>
            private CommandType _insertCommand;

            /// <summary>
            /// クローズ済みか？
            /// </summary>
            private bool _closed;

            /// <summary>
            /// ConnectionTypeのインスタンスの作成を行います。
            /// </summary>
            /// <param name="connectionString">接続文字列。</param>
            /// <returns>ConnectionTypeのインスタンス。</returns>
            protected abstract ConnectionType CreateConnection(string connectionString);

            /// <summary>
            /// ParameterTypeのインスタンスの作成を行います。
            /// </summary>
            /// <param name="schemaRow">スキーマテーブルの行。</param>
            /// <returns>ParameterTypeのインスタンス。</returns>
            protected abstract ParameterType CreateParameter(DataRow schemaRow);

            /// <summary>
            /// コマンドと接続をクローズします。
            /// </summary>
            private void Close()
            {
                // Close runs from both Dispose and the finalizer. The flag turns every call after
                // the first into a no-op, so the command and connection are released at most once.
                if (_closed)
                {
                    return;
                }

                if (_insertCommand != null)
                {
                    // Each release step swallows its own exception, so a failing command dispose
                    // still lets the connection be closed and disposed and the closed flag be set.
                    try
                    {
                        _insertCommand.Dispose();
                    }
                    catch
                    {
                    }
                }
                if (_connection != null)
                {
                    try
                    {
                        // Close and Dispose are tried separately, so an exception from Close does
                        // not skip Dispose.
                        _connection.Close();
                    }
                    catch
                    {
                    }
                    try
                    {
                        _connection.Dispose();
                    }
                    catch
                    {
                    }
                }
                _closed = true;
            }

            /// <summary>
            /// GC回収時のクローズ処理。
            /// </summary>
            ~DBManager()
            {
                // Runs only when Dispose was never called, because Dispose suppresses finalization
                // of this object.
                Close();
            }

            /// <summary>
            /// 各種リソースを初期化します。
            /// </summary>
            /// <param name="connectionString">DBへの接続文字列。</param>
            /// <param name="tableName">DBへの書込み対象のテーブルの名称。</param>
            /// <param name="columnList">バックアップファイルからDBに書込むカラムのリスト。</param>
            public void Initialize(string connectionString, string tableName, IList<string> columnList)
            {
                // Joining and splitting again flattens entries that themselves hold
                // comma-separated names and drops empty entries. For example ["a,b", "", "c"]
                // becomes "a,b,,c" and then a, b, c. Only these names are used in both statements
                // built below.
                string columns = string.Join(",", columnList);
                string[] reservedColumns = columns.Split(new char[] { ',' },
                                                         StringSplitOptions.RemoveEmptyEntries);

                // DBコネクションを開く
                _connection = CreateConnection(connectionString);
                // The connection stays open for the whole life of the manager; every Restore call
                // reuses it, and only Close releases it.
                _connection.Open();

                // DB書込みコマンドを作成
                StringBuilder sb = new StringBuilder();
                // Builds a positional insert. For table T and columns a, b, c the finished text is
                // insert into T(a,b,c) values (?,?,?).
                sb.Append("insert into ");
                sb.Append(tableName);
                sb.Append("(");
                sb.Append(string.Join(",", reservedColumns));

                //
                //  values (＜カラム数＞個の"?", ...)
                //
                sb.Append(") values (");
                // Writes one ? placeholder per column, with a comma before every placeholder
                // except the first, so three columns give ?,?,?.
                for (int i = 0; i < reservedColumns.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(",");
                    }
                    sb.Append("?");
                }
                sb.Append(")");

                // DB書込みコマンドを準備
                _insertCommand = (CommandType)_connection.CreateCommand();
                _insertCommand.CommandText = sb.ToString();
                _insertCommand.CommandType = System.Data.CommandType.Text;
                // The insert is prepared before any parameter is attached. The parameters are
                // added to this same command object afterwards, from the schema query.
                _insertCommand.Prepare();

                // スキーマ情報を取得するコマンドを作成
                sb = new StringBuilder();
                sb.Append("select ");
                sb.Append(string.Join(",", reservedColumns));
                sb.Append(" from ");
                sb.Append(tableName);
                // The always-false condition returns no rows, so the query yields only the result
                // schema of the named columns, for example select a,b,c from T where 1 = 0.
                sb.Append(" where 1 = 0");

                //
                // DBパラメータを作成
                //
                _paramList = new List<ParameterType>();

                // A separate command runs the schema query, so the prepared insert command keeps
                // its own text and parameters.
                using (CommandType cmd = (CommandType)_connection.CreateCommand())
                {
                    cmd.CommandText = sb.ToString();
                    cmd.CommandType = System.Data.CommandType.Text;

                    // Only the schema of the reader is used; no row is ever read from it.
                    using (IDataReader reader = cmd.ExecuteReader())
                    using (DataTable schema = reader.GetSchemaTable())
                    {
                        ParameterType param;
                        // The schema table has one row per selected column in select order. The
                        // parameters therefore line up with the positional placeholders of the
                        // insert and with the order in which Restore reads values from a backup
                        // file.
                        foreach (DataRow schemaRow in schema.Rows)
                        {
                            // The provider-specific subclass sets type, nullability, precision,
                            // scale and size from the schema row. The same object goes into both
                            // lists, so a Value set through the list in Restore is what the insert
                            // sends.
                            param = CreateParameter(schemaRow);
                            _paramList.Add(param);
                            _insertCommand.Parameters.Add(param);
                        }
                    }
                }
            }

            /// <summary>
            /// DB書込みをおこない、バックアップファイルを削除します。
            /// </summary>
            /// <param name="fileName">バックアップファイルの名称。</param>
            /// <exception cref="ColumnMismatchException">バックアップファイルの書式が正しくありません。</exception>
            /// <exception cref="DataDiscardException">DBに書込むべきでないデータが存在していました。</exception>
            public void Restore(string fileName)
            {
                //
                // データをバイナリから復元
                //
                FileStream stream = null;
                // The read is wrapped so that any failure turns into one of the two restore
                // exceptions and, where needed, the backup file is removed.
                try
                {
                    // The file name is resolved inside the backup directory. stream is assigned
                    // before the using body runs, so it stays null only when the file could not be
                    // opened.
                    using (stream = new FileStream(Path.Combine(RestoreManager._backupDir, fileName),
                                                                                     FileMode.Open))
                    {
                        // The file is a bare sequence of serialized values, one per parameter in
                        // column order, with no header or count. The stream position advances
                        // value by value.
                        for (int i = 0; i < _paramList.Count; i++)
                        {
                            // Deserialization is not checked against the column type here; a
                            // mismatch only shows up when the value is assigned, or later at
                            // insert time.
                            object value = ORiN2.CAO.Provider.Utility.VariantDeserializer.Deserialize(stream);
                            Guid guidValue;
                            if (!_paramList[i].IsNullable)
                            {
                                // A null or DBNull value for a column whose schema forbids nulls
                                // discards the whole file instead of attempting the insert.
                                if (value == null || value == DBNull.Value)
                                {
                                    throw new DataDiscardException();
                                }
                            }
                            try
                            {
                                // For a Guid column, a string that parses as a Guid is stored as
                                // the parsed Guid. Any other value is assigned unchanged.
                                if (_paramList[i].DbType == DbType.Guid && value is string &&
                                                               Guid.TryParse((string)value, out guidValue))
                                {
                                    value = guidValue;
                                }
                                // If assigning the value throws, the error becomes
                                // DataDiscardException, so the file is treated as data that must
                                // not be written.
                                _paramList[i].Value = value;
                            }
                            catch
                            {
                                throw new DataDiscardException();
                            }
                        }

                        //
                        // 全データを読み込んだか？
                        //
                        if (stream.Position != stream.Length)
                        {
                            // Bytes left over after the last expected value mean the file holds
                            // more values than there are columns, for example four values for
                            // three columns. This is reported as a column mismatch.
                            throw new ColumnMismatchException();
                        }
                    }
                }
                catch (DataDiscardException)
                {
                    // A discarded file is deleted before the exception is passed on, so later
                    // listings no longer return it.
                    RestoreManager.DeleteBackupFile(fileName);
                    throw;
                }
                catch (Exception e)
                {
                    // A file that exists but cannot be opened (in use, no access) is kept for a
                    // later try.
                    if (stream == null && !(e is FileNotFoundException)) throw;
                    // Every other failure lands here once the file was opened, and also when the
                    // file was not found. That includes the mismatch thrown above. The backup file
                    // is deleted and a fresh ColumnMismatchException is raised.
                    RestoreManager.DeleteBackupFile(fileName);
                    throw new ColumnMismatchException();
                }


                //
                // バックアップから作成したデータをDBに書込み
                //
                using (IDbTransaction trx = _connection.BeginTransaction())
                {
                    // The insert of this single row runs in its own transaction. The file is
                    // deleted only after Commit, so a failing insert or commit propagates its
                    // exception and leaves the file for a later attempt.
                    _insertCommand.Transaction = trx;
                    _insertCommand.ExecuteNonQuery();
                    trx.Commit();
                    RestoreManager.DeleteBackupFile(fileName);
                }
            }

            /// <summary>
            /// マネージ・アンマネージリソースを解放します。
            /// </summary>
            public void Dispose()
            {
                // Releases the command and connection now and stops the finalizer from running
                // Close a second time.
                Close();
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// スキーマテーブルの型表記からDBのデータ型を特定します。
            /// </summary>
            /// <param name="type">スキーマテーブルの型表記。</param>
            /// <returns>DBのデータ型。</returns>
            protected DbType ToDBType(Type type)
            {
                // Maps the .NET type reported by the schema table to the parameter's DbType. The
                // branches are tested in order and the first exact match wins. string and char[]
                // both map to String.
                if (type == typeof(string) ||
                    type == typeof(char[]))
                {
                    return DbType.String;
                }
                else if (type == typeof(SByte))
                {
                    return DbType.SByte;
                }
                else if (type == typeof(Int16))
                {
                    return DbType.Int16;
                }
                else if (type == typeof(Int32))
                {
                    return DbType.Int32;
                }
                else if (type == typeof(Int64))
                {
                    return DbType.Int64;
                }
                else if (type == typeof(Byte))
                {
                    return DbType.Byte;
                }
                else if (type == typeof(UInt16))
                {
                    return DbType.UInt16;
                }
                else if (type == typeof(UInt32))
                {
                    return DbType.UInt32;
                }
                else if (type == typeof(UInt64))
                {
                    return DbType.UInt64;
                }
                else if (type == typeof(Decimal))
                {
                    return DbType.Decimal;
                }
                else if (type == typeof(Double))
                {
                    return DbType.Double;
                }
                else if (type == typeof(Single))
                {
                    return DbType.Single;
                }
                else if (type == typeof(DateTime))
                {
                    // DateTime maps to DbType.DateTime and TimeSpan to DbType.Time. The Guid
                    // mapping further down is what enables the string-to-Guid conversion in
                    // Restore.
                    return DbType.DateTime;
                }
                else if (type == typeof(TimeSpan))
                {
                    return DbType.Time;
                }
                else if (type == typeof(Boolean))
                {
                    return DbType.Boolean;
                }
                else if (type == typeof(Byte[]))
                {
                    return DbType.Binary;
                }
                else if (type == typeof(Guid))
                {
                    return DbType.Guid;
                }
                else
                {
                    // Any type not listed above is given DbType.Object.
                    return DbType.Object;
                }
            }
        }

        /// <summary>
        /// ODBC接続を使ったDB書込みコンポーネントを提供します。
        /// </summary>
        private class OdbcDbManager : DBManager<System.Data.Odbc.OdbcConnection,
                                                System.Data.Odbc.OdbcCommand,
                                                System.Data.Odbc.OdbcParameter>
        {
            /// <summary>
            /// OdbcConnectionのインスタンスの作成を行います。
            /// </summary>
            /// <param name="connectionString">接続文字列。</param>
            /// <returns>OdbcConnectionのインスタンス。</returns>
            protected override System.Data.Odbc.OdbcConnection CreateConnection(string connectionString)
            {
                // The connection string received here already had its Provider key removed by the
                // RestoreManager constructor.
                return new System.Data.Odbc.OdbcConnection(connectionString);
            }

            /// <summary>
            /// OdbcParameterのインスタンスの作成を行います。
            /// </summary>
            /// <param name="schemaRow">スキーマテーブルの行。</param>
            /// <returns>OdbcParameterのインスタンス。</returns>
            protected override System.Data.Odbc.OdbcParameter CreateParameter(DataRow schemaRow)
            {
                // All settings come from the standard schema table columns. IsNullable drives the
                // null check in Restore, and DbType drives the Guid conversion there.
                return new System.Data.Odbc.OdbcParameter()
                {
                    DbType = ToDBType((Type)schemaRow["DataType"]),
                    Direction = ParameterDirection.Input,
                    IsNullable = (bool)schemaRow["AllowDBNull"],
                    Precision = Convert.ToByte(schemaRow["NumericPrecision"]),
                    Scale = Convert.ToByte(schemaRow["NumericScale"]),
                    Size = Convert.ToInt32(schemaRow["ColumnSize"])
                };
            }
        }

        /// <summary>
        /// OLEDB接続を使ったDB書込みコンポーネントを提供します。
        /// </summary>
        private class OleDbManager : DBManager<System.Data.OleDb.OleDbConnection,
                                                System.Data.OleDb.OleDbCommand,
                                                System.Data.OleDb.OleDbParameter>
        {
            /// <summary>
            /// OleDbConnectionのインスタンスの作成を行います。
            /// </summary>
            /// <param name="connectionString">接続文字列。</param>
            /// <returns>OleDbConnectionのインスタンス。</returns>
            protected override System.Data.OleDb.OleDbConnection CreateConnection(string connectionString)
            {
                // The OLE DB path gets the connection string with its Provider key still in it,
                // since the constructor removes that key only for ODBC.
                return new System.Data.OleDb.OleDbConnection(connectionString);
            }

            /// <summary>
            /// OleDbParameterのインスタンスの作成を行います。
            /// </summary>
            /// <param name="schemaRow">スキーマテーブルの行。</param>
            /// <returns>OleDbParameterのインスタンス。</returns>
            protected override System.Data.OleDb.OleDbParameter CreateParameter(DataRow schemaRow)
            {
                // Same schema-to-parameter mapping as the ODBC manager; only the parameter class
                // differs.
                return new System.Data.OleDb.OleDbParameter()
                {
                    DbType = ToDBType((Type)schemaRow["DataType"]),
                    Direction = ParameterDirection.Input,
                    IsNullable = (bool)schemaRow["AllowDBNull"],
                    Precision = Convert.ToByte(schemaRow["NumericPrecision"]),
                    Scale = Convert.ToByte(schemaRow["NumericScale"]),
                    Size = Convert.ToInt32(schemaRow["ColumnSize"])
                };
            }
        }


        // バックアップファイル保存ディレクトリ
        public static string _backupDir
        {
            get
            {
                // Evaluated on every access, so a change to the environment variables takes effect
                // on the next call. IOTAPPTEMP takes priority over APPDATA.
                var dir = Environment.GetEnvironmentVariable("IOTAPPTEMP");

                if (string.IsNullOrWhiteSpace(dir))
                {
                    var appData = Environment.GetEnvironmentVariable("APPDATA");
                    if (string.IsNullOrWhiteSpace(appData))
                    {
                        // With neither variable set, the unset IOTAPPTEMP value is returned as is.
                        // When that value is null, CreateBackupDir throws
                        // InvalidOperationException.
                        return dir;
                    }

                    // For example, APPDATA set to D:\Data gives D:\Data\IoTDS\DB.
                    dir = Path.Combine(appData, "IoTDS", "DB");
                }
                else
                {
                    // For example, IOTAPPTEMP set to D:\Temp gives D:\Temp\DB.
                    dir = Path.Combine(dir, "DB");
                }

                return dir;
            }
        }
        
        /// <summary>
        /// リソースを開放します。
        /// </summary>
        private void Release()
        {
            // Disposes the manager once and clears the field, so repeated calls do nothing and
            // Initialize no longer sees a manager.
            if (_manager != null)
            {
                _manager.Dispose();
                _manager = null;
            }
        }

        /// <summary>
        /// RestoreManagerクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="connectionString">DBへの書込み用接続文字列。</param>
        /// <param name="tableName">DBへの書込み対象のテーブルの名称。</param>
        /// <param name="columnList">バックアップファイルからDBに書込むカラムのリスト。</param>
        public RestoreManager(string connectionString, string tableName, IList<string> columnList)
        {
            // The backup directory is resolved and created up front, so construction fails with
            // InvalidOperationException when no directory can be derived.
            CreateBackupDir();

            ConnStringParser parser = new ConnStringParser(connectionString);

            //
            // ".Net Framework Data Provider for OLE DB"で動作するか
            // Microsoft OLE DB Provider for ODBC Driversで動作するか
            //
            if (!parser.ContainsKey("Provider") || parser["Provider"].ToUpper().Contains("MSDASQL"))
            {
                // A string without a Provider key, or one whose provider contains MSDASQL in any
                // letter case, goes through ODBC. The Provider key is dropped, so only the
                // remaining keys form the ODBC connection string.
                this._isOdbc = true;
                parser.Remove("Provider");
            }

            // The string is rebuilt from the parser, so the ODBC path no longer carries the
            // Provider key.
            this._connectionString = parser.ToString();
            this._tableName = tableName;
            // The column list is copied into an array, so later changes to the caller's list do
            // not reach Initialize.
            this._columnList = columnList.ToArray();
        }

        private static void CreateBackupDir()
        {
            // Throws only when no backup directory can be derived and otherwise creates the
            // directory if it is missing. Every public static helper calls this first, directly or
            // through DeleteCountFile.
            if (RestoreManager._backupDir != null)
            {
                if (!Directory.Exists(RestoreManager._backupDir))
                {
                    Directory.CreateDirectory(RestoreManager._backupDir);
                }
            }
            else
            {
                throw new InvalidOperationException("Environment is empty.");
            }
        }

        /// <summary>
        /// コンポーネントのインスタンスを生成します。
        /// </summary>
        private IDBManager CreateManager()
        {
            // The provider was fixed in the constructor. A new manager of the matching kind is
            // created for each Initialize attempt.
            if (_isOdbc)
            {
                return new RestoreManager.OdbcDbManager();
            }
            else
            {
                return new RestoreManager.OleDbManager();
            }
        }

        /// <summary>
        /// リソースの初期化を行います。
        /// </summary>
        /// <exception cref="InvalidOperationException">既に初期化済みです。</exception>
        public void Initialize()
        {
            // Initialize may succeed only once for each instance; Dispose releases the manager.
            if (_manager != null)
            {
                throw new InvalidOperationException("Already initialized.");
            }

            // The manager is stored before its own Initialize runs, so a failed attempt can be
            // released through Release.
            _manager = CreateManager();
            try
            {
                _manager.Initialize(_connectionString, _tableName, _columnList);
            }
            catch
            {
                // A failed Initialize releases the manager, so Initialize can be called again.
                Release();
                throw;
            }
        }

        /// <summary>
        /// バックアップファイルからDBへの書込みを行い、
        /// バックアップファイルを削除します。
        /// </summary>
        /// <param name="fileName">バックアップファイルの名称。</param>
        /// <exception cref="ColumnMismatchException">バックアップファイルのフォーマットが正しくありません。</exception>
        /// <exception cref="DataDiscardException">DBに書込むべきでないデータが存在していました。</exception>
        public void Restore(string fileName)
        {
            try
            {
                // Requires a successful Initialize first. Before that, or after Dispose, the
                // manager field is null and this call fails.
                _manager.Restore(fileName);
            }
            catch (DataDiscardException)
            {
                // The file is deleted again before rethrowing. File.Delete does not throw for a
                // file that is already gone, so this second delete does not fail.
                DeleteBackupFile(fileName);
                throw;
            }
        }

        /// <summary>
        /// バックアップファイルの個数が記載されたファイルを削除します。
        /// </summary>
        /// <param name="actionID">バックアップファイルのヘッダに含まれているアクションID。</param>
        public static void DeleteCountFile(string actionID)
        {
            CreateBackupDir();

            // Removes every count file of the action, for example A_3.cnt and A_7.cnt for action
            // A, and leaves other actions' files alone. Nothing happens when DBInfo does not
            // exist.
            if (Directory.Exists(Path.Combine(_backupDir, DB_INFO_DIR)))
            {
                foreach (string infoFilePath in Directory.GetFiles(Path.Combine(_backupDir, DB_INFO_DIR),
                                string.Format("{0}_*.cnt", actionID)))
                {
                    File.Delete(infoFilePath);
                }
            }
        }

        /// <summary>
        /// バックアップファイルの個数が記載されたファイルの
        /// ファイル名を変更します。
        /// </summary>
        /// <param name="actionID">バックアップファイルのヘッダに含まれているアクションID。</param>
        /// <param name="count">バックアップファイルの個数。</param>
        public static void RenameCountFile(string actionID, int count)
        {
            // Old count files of the action are removed first, so after the call action A with
            // count 5 has only A_5.cnt.
            RestoreManager.DeleteCountFile(actionID);

            // The count lives only in the file name, and the file itself is created empty. The
            // DBInfo directory has to exist already, because only the backup directory is created
            // on the way here.
            string backupInfo = Path.Combine(Path.Combine(_backupDir, DB_INFO_DIR),
                                         string.Format("{0}_{1}.cnt", actionID, count));
            using (FileStream fs = File.Create(backupInfo))
            {
                fs.Close();
            }
        }

        /// <summary>
        /// バックアップファイルを削除します。
        /// </summary>
        /// <param name="fileName">バックアップファイルの名称。</param>
        public static void DeleteBackupFile(string fileName)
        {
            // The backup directory is created if missing, so the path below always has a parent.
            CreateBackupDir();

            // fileName is taken relative to the backup directory. A missing file does not make
            // File.Delete throw.
            File.Delete(Path.Combine(_backupDir, fileName));
        }

        /// <summary>
        /// GC回収時のクローズ処理。
        /// </summary>
        ~RestoreManager()
        {
            // Finalizer path for an instance that was never disposed; Dispose suppresses it.
            Release();
        }

        /// <summary>
        /// マネージ・アンマネージリソースを解放します。
        /// </summary>
        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        private class ParameterInfo
        {
            /// <summary>
            /// DBパラメータオブジェクト
            /// </summary>
            public IDbDataParameter Param { get; set; }

            /// <summary>
            /// Nullの可能性があるか？
            /// </summary>
            public bool IsNullable { get; set; }
        }

        /// <summary>
        /// ファイル名からバックアップデータの管理IDを抽出を試みます。
        /// </summary>
        /// <param name="filename">ファイル名。</param>
        /// <returns>バックアップデータの管理ID。</returns>
        /// <exception cref="ArgumentException">解析に失敗しました。</exception>
        private static string GetActionIdFromFilename(string filename)
        {
            // The action id is the text before the first underscore, upper-cased, so abc_12.cnt
            // gives ABC. A name without an underscore throws ArgumentException, which the caller
            // treats as not being a backup name.
            int pos = filename.IndexOf('_');
            if (pos < 0)
            {
                throw new ArgumentException();
            }

            return filename.Substring(0, pos).ToUpper();
        }

        /// <summary>
        /// ファイル数の情報を作成します。
        /// </summary>
        /// <returns>作成したファイル数情報。</returns>
        public static BackupInfo[] GetBackupInfoList()
        {
            CreateBackupDir();

            List<BackupInfo> resultEntries = new List<BackupInfo>();

            //
            // DBInfoフォルダが存在していたら、そこの情報を取得する
            //
            if (Directory.Exists(Path.Combine(_backupDir, DB_INFO_DIR)))
            {
                List<MyFileInfo> fileList = new List<MyFileInfo>();

                // When DBInfo exists, only count files are read and .bak files are not tallied.
                // Each count file name carries both the id and the count.
                MyGetFiles(Path.Combine(_backupDir, DB_INFO_DIR), "*.cnt", fileList);

                foreach (MyFileInfo filename in fileList)
                {
                    // Names without any underscore cannot hold an id and a count, so they are
                    // skipped.
                    if (!filename.FileName.Contains('_'))
                    {
                        continue;
                    }

                    //
                    // TestAction.hoge.2015_1234.cnt ---> TestAction.hoge.2015, 1234
                    //
                    // 1234: ファイルの数
                    //
                    string strippedName = Path.GetFileNameWithoutExtension(filename.FileName);
                    int separatorOffset = strippedName.IndexOf('_');
                    // Only the first underscore separates id from count. A name that starts with
                    // an underscore (offset 0) is skipped. A count part that is not a number makes
                    // int.Parse throw out of this method. Unlike GetActionIdFromFilename, the id
                    // keeps its original case.
                    if (separatorOffset > 0)
                    {
                        resultEntries.Add(new BackupInfo()
                        {
                            Id = strippedName.Substring(0, separatorOffset),
                            Count = int.Parse(strippedName.Substring(separatorOffset + 1)),
                        });
                    }
                }
            }
            else
            {
                List<MyFileInfo> fileList = new List<MyFileInfo>();
                Dictionary<string, int> dictionary = new Dictionary<string, int>();

                // Without DBInfo the counts are rebuilt by tallying .bak files per action id. For
                // example, A_1.bak, A_2.bak and B_1.bak give A=2 and B=1.
                MyGetFiles(_backupDir, "*.bak", fileList);

                foreach (MyFileInfo fileinfo in fileList)
                {
                    string filename = fileinfo.FileName;

                    if (!filename.Contains('_'))
                    {
                        continue;
                    }

                    string strippedName = Path.GetFileNameWithoutExtension(filename);
                    int separatorOffset = strippedName.IndexOf('_');
                    if (separatorOffset > 0)
                    {
                        string actionID = strippedName.Substring(0, separatorOffset);
                        // Ids are compared with the dictionary's default string comparer, so ids
                        // that differ only in letter case are counted separately.
                        if (!dictionary.ContainsKey(actionID))
                        {
                            dictionary[actionID] = 0;
                        }
                        dictionary[actionID]++;
                    }
                }

                foreach (string key in dictionary.Keys)
                {
                    resultEntries.Add(new BackupInfo() { Id = key, Count = dictionary[key] });
                }
            }

            // The array is empty when no matching files are found.
            return resultEntries.ToArray();
        }

        /// <summary>
        /// バックアップファイルが保存されている先頭フォルダから、
        /// ファイルのリストを作成します。
        /// </summary>
        /// <returns>バックアップファイルのリスト。</returns>
        [Obsolete("GetBackupInfoListを使ってください")]
        public static string[] GetBackupActionIdList()
        {
            CreateBackupDir();

            // Collects each distinct action id once, kept sorted as it grows.
            List<string> entries = new List<string>();

					  WIN32_FIND_DATA findfileData = new WIN32_FIND_DATA();
            FINDEX_INFO_LEVELS findxInfoLevels = FINDEX_INFO_LEVELS.FindExInfoStandard;
            int additionalFlag = 0;
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                findxInfoLevels = FINDEX_INFO_LEVELS.FindExInfoBasic;
                additionalFlag = 2;
            }
            IntPtr findresult = FindFirstFileEx(Path.Combine(_backupDir, DB_INFO_DIR, "*.cnt"),
								findxInfoLevels, out findfileData,
								FINDEX_SEARCH_OPS.FindExSearchNameMatch, IntPtr.Zero, additionalFlag);

            // -1 is the invalid handle value that FindFirstFileEx returns when nothing matches.
            // Only a real handle is enumerated and then closed.
            if (findresult.ToInt32() != -1)
            {
                do
                {
                    // Entries with attribute bit 16 set are skipped. Names that yield no action id
                    // are ignored through the empty catch.
                    if ((findfileData.dwFileAttributes & 16u)
                                                          != 16u)
                    {
                        try
                        {
                            string actionId = GetActionIdFromFilename(findfileData.cFileName);
                            // BinarySearch on the sorted list either finds the id or returns the
                            // bitwise complement of its insertion point. So ~index inserts the id
                            // in order, and an id already present is not added again. With [A, C],
                            // B returns -2, and ~(-2) = 1 places B between them.
                            int index = entries.BinarySearch(actionId);
                            if (index < 0)
                            {
                                entries.Insert(~index, actionId);
                            }
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                } while (FindNextFile(findresult, out findfileData));
                // The handle is closed once FindNextFile reports no further entry.
                FindClose(findresult);
            }

            return entries.ToArray();
        }

        /// <summary>
        /// 指定したアクションにかかるバックアップファイルのリストを作成します。
        /// </summary>
        /// <param name="id">通知メッセージに含まれるアクションの管理ID。</param>
        /// <returns>バックアップファイルのリスト。</returns>
        public static string[] GetBackupList(string id)
        {
            CreateBackupDir();

            List<MyFileInfo> rl = new List<MyFileInfo>();
            // Matches <id>_*.BAK in the backup directory only, so id A matches A_1.BAK.
            MyGetFiles(_backupDir, string.Format("{0}_*.BAK", id), rl);

            // Sort uses MyFileInfo.CompareTo, which orders by creation time ascending, so names
            // come back oldest first.
            rl.Sort();
            return rl.Select(x => x.FileName).ToArray();
        }

        /// <summary>
        /// 指定したアクションにかかるバックアップファイルの数を作成します。
        /// </summary>
        /// <param name="id">通知メッセージに含まれるアクションの管理ID。</param>
        /// <returns>バックアップファイルの数。</returns>
        [Obsolete("GetBackupInfoListを使ってください")]
        public static int GetBackupCount(string id)
        {
            CreateBackupDir();

            WIN32_FIND_DATA findfileData = new WIN32_FIND_DATA();
            FINDEX_INFO_LEVELS findxInfoLevels = FINDEX_INFO_LEVELS.FindExInfoStandard;
            int additionalFlag = 0;
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                findxInfoLevels = FINDEX_INFO_LEVELS.FindExInfoBasic;
                additionalFlag = 2;
            }
            // Only the first count file matching <id>_*.cnt in DBInfo is read.
            IntPtr findresult = FindFirstFileEx(Path.Combine(_backupDir, DB_INFO_DIR, string.Format("{0}_*.cnt", id)),
						findxInfoLevels, out findfileData,
						FINDEX_SEARCH_OPS.FindExSearchNameMatch, IntPtr.Zero, additionalFlag);

            int count = 0;
            if (findresult.ToInt32() != -1)
            {
                try
                {
                    // A_12.cnt gives 12. If no file matches or the count part does not parse, 0 is
                    // returned.
                    string strippedName = Path.GetFileNameWithoutExtension(findfileData.cFileName);
                    int separatorOffset = strippedName.IndexOf('_');
                    if (separatorOffset > 0)
                    {
                        count = int.Parse(strippedName.Substring(separatorOffset + 1));
                    }
                }
                catch
                {
                }
                FindClose(findresult);
            }
            return count;
        }

        /// <summary>
        /// バックアップファイルが存在しているかをチェックします。
        /// バックアップファイルが先頭フォルダに1件でも見つかった場合に、trueを返します。
        /// ディレクトリは除きます。
        /// </summary>
        /// <returns>true:バックアップファイルが存在する false:バックアップファイルが存在しない</returns>
        public static bool HasBackup()
        {
            CreateBackupDir();

            // With DBInfo present, backups count as existing when any .cnt file is there, and .bak
            // files are not checked. Without DBInfo, any .bak file in the backup directory counts.
            if (Directory.Exists(Path.Combine(_backupDir, DB_INFO_DIR)))
            {
                WIN32_FIND_DATA findfileData = new WIN32_FIND_DATA();
                FINDEX_INFO_LEVELS findxInfoLevels = FINDEX_INFO_LEVELS.FindExInfoStandard;
                int additionalFlag = 0;
                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    findxInfoLevels = FINDEX_INFO_LEVELS.FindExInfoBasic;
                    additionalFlag = 2;
                }
                IntPtr findresult = FindFirstFileEx(Path.Combine(_backupDir, DB_INFO_DIR, "*.cnt"),
                    findxInfoLevels, out findfileData,
                    FINDEX_SEARCH_OPS.FindExSearchNameMatch, IntPtr.Zero, additionalFlag);

                if (findresult.ToInt32() != -1)
                {
                    // The handle is only needed to learn that a match exists, so it is closed
                    // right away.
                    FindClose(findresult);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                WIN32_FIND_DATA findfileData = new WIN32_FIND_DATA();
                FINDEX_INFO_LEVELS findxInfoLevels = FINDEX_INFO_LEVELS.FindExInfoStandard;
                int additionalFlag = 0;
                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    findxInfoLevels = FINDEX_INFO_LEVELS.FindExInfoBasic;
                    additionalFlag = 2;
                }
                IntPtr findresult = FindFirstFileEx(Path.Combine(_backupDir, "*.bak"),
					findxInfoLevels, out findfileData,
					FINDEX_SEARCH_OPS.FindExSearchNameMatch, IntPtr.Zero, additionalFlag);

                if (findresult.ToInt32() != -1)
                {
                    FindClose(findresult);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Holds a found file's name and its creation time as one 64-bit value, so lists of files
        /// can be sorted by age.
        /// </summary>
        private class MyFileInfo : IComparable<MyFileInfo>
        {
            public String FileName { get; private set; }

            public long CreateTime { get; private set; }

            public MyFileInfo(string fn, System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime)
            {
                this.FileName = fn;
                // Worked example: dwHighDateTime 2 and dwLowDateTime -5 (read as 4294967291) give
                // 2 × 4294967296 + 4294967291 = 12884901883.
                long l = ftCreationTime.dwHighDateTime;
                l = l << 32;
                // The two 32-bit halves are combined into one 64-bit FILETIME tick count for
                // ordering. The struct holds the low part in a signed int, so it is read as uint.
                this.CreateTime = l + (uint)ftCreationTime.dwLowDateTime;
            }

            public int CompareTo(MyFileInfo other)
            {
                // Ascending order: the file created earlier compares lower.
                return this.CreateTime.CompareTo(other.CreateTime);
            }
        }

        private static void MyGetFiles(string dir, string pattern, List<RestoreManager.MyFileInfo> result)
        {
            WIN32_FIND_DATA findfileData = new WIN32_FIND_DATA();
            FINDEX_INFO_LEVELS findxInfoLevels = FINDEX_INFO_LEVELS.FindExInfoStandard;
            int additionalFlag = 0;
            // On Windows major version 6 or later, the basic info level and additional flag 2 are
            // passed to FindFirstFileEx; older versions use the standard level with no flag. The
            // same choice is repeated in every search here.
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                findxInfoLevels = FINDEX_INFO_LEVELS.FindExInfoBasic;
                additionalFlag = 2;
            }
            // The pattern is joined to the directory, so wildcards such as *.bak or A_*.BAK match
            // only entries directly in that directory, not in subdirectories.
            IntPtr findresult = FindFirstFileEx(Path.Combine(dir, pattern),
					findxInfoLevels, out findfileData,
					FINDEX_SEARCH_OPS.FindExSearchNameMatch, IntPtr.Zero, additionalFlag);

            // Results are appended to the caller's list. When nothing matches, the list is left
            // unchanged.
            if (findresult.ToInt32() != -1)
            {
                // A do-while loop, so the entry returned by FindFirstFileEx itself is handled
                // before FindNextFile moves on.
                do
                {
                    if ((findfileData.dwFileAttributes & 16u)
														  != 16u)
                    {
                        result.Add(new RestoreManager.MyFileInfo(findfileData.cFileName, findfileData.ftCreationTime));
                    }
                } while (FindNextFile(findresult, out findfileData));
                FindClose(findresult);
            }
        }

        /// <summary>
        /// Pairs an action id with its number of backup files, as returned by GetBackupInfoList.
        /// </summary>
        public class BackupInfo
        {
            public string Id { get; set; }
            public int Count { get; set; }
        }


        /// <summary>
        /// Values for the info level argument of FindFirstFileEx; the code uses only these two.
        /// </summary>
        internal enum FINDEX_INFO_LEVELS : int
        {
            FindExInfoStandard = 0,
            FindExInfoBasic = 1
        }

        /// <summary>
        /// Search operation values; every call here passes name matching.
        /// </summary>
        internal enum FINDEX_SEARCH_OPS : int
        {
            FindExSearchNameMatch = 0,
            FindExSearchLimitToDirectories = 1,
            FindExSearchLimitToDevices = 2
        }

        /// <summary>
        /// Managed mirror of the Win32 find data record. The fields follow the native order so the
        /// marshaller can fill it, and the two names are fixed in-line character buffers of 260 and
        /// 14.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct WIN32_FIND_DATA
        {
            public uint dwFileAttributes;
            /// <summary>
            /// The creation time is the only time field read, by MyFileInfo for sorting.
            /// </summary>
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        /// <summary>
        /// Returns a search handle for the first match and fills the find data, or -1 when nothing
        /// matches. A returned handle must be closed with FindClose.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr FindFirstFileEx(
          string lpFileName,
          FINDEX_INFO_LEVELS fInfoLevelId,
          out WIN32_FIND_DATA lpFindFileData,
          FINDEX_SEARCH_OPS fSearchOp,
          IntPtr lpSearchFilter,
          int dwAdditionalFlags);

        /// <summary>
        /// Fills in the next match and returns false when there are no more entries, which ends the
        /// enumeration loops.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        /// <summary>
        /// Releases a handle obtained from FindFirstFileEx.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern bool FindClose(IntPtr hFindFile);
    }
}
