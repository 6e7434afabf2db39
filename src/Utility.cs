using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CaoSQLExternalTriggerDispatcher
{
    //Utilityクラス
    public static class Utility
    {
        #region パス操作関数

        /// <summary>
        /// パスからファイル名を取得する
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>ファイル名</returns>
        internal static string GetFileName(string path)
        {
            // Returns the name part of SplitDirAndFile; on failure or null input, that is the
            // input string itself.
            return SplitDirAndFile(path).Item2;
        }

        /// <summary>
        /// パスからディレクトリ名を取得する
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>ディレクトリ名</returns>
        internal static string GetDirName(string path)
        {
            // Returns null whenever the split failed or the path was null.
            return SplitDirAndFile(path).Item1;
        }

        /// <summary>
        /// パスをディレクトリ名とファイル名に分解する
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>Item1: ディレクトリ名, Item2: ファイル名</returns>
        internal static Tuple<string, string> SplitDirAndFile(string path)
        {
            // FileInfo resolves the path against the current directory, so "data\a.xml" gives the
            // full directory path and "a.xml". A path FileInfo rejects, such as an empty string,
            // is caught and returned whole as the file name with a null directory.
            try
            {
                if (path != null)
                {
                    System.IO.FileInfo file = new System.IO.FileInfo(path);
                    return new Tuple<string, string>(file.DirectoryName, file.Name);
                }
                else
                {
                    // Null input skips FileInfo, whose constructor would throw, and returns (null,
                    // null).
                    return new Tuple<string, string>(null, path);
                }
            }
            catch
            {
                // Any exception from FileInfo, such as invalid characters or an over-long path,
                // lands here.
                return new Tuple<string, string>(null, path);
            }
        }

        #endregion

        /// <summary>
        /// _Nz相当の関数
        /// </summary>
        internal static string Coalesce(params string[] strList)
        {
            // Returns the first argument that is neither null nor empty; for example,
            // Coalesce(null, "", "x", "y") gives "x". A string of spaces counts as non-empty, and
            // a null array or all-empty arguments give null.
            if (strList != null)
            {
                foreach (string str in strList)
                {
                    if (!String.IsNullOrEmpty(str))
                    {
                        return str;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// XML読み込み
        /// </summary>
        /// <typeparam name="T">ルートエレメントモデル</typeparam>
        /// <param name="fileName">ファイル名</param>
        /// <returns>ルートモデルエレメント</returns>
        internal static T LoadXML<T>(string fileName)
        {
            // FileMode.Open makes a missing file throw FileNotFoundException; that and any
            // deserialization error reach the caller, while the using blocks close the stream
            // either way.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read))
            using (XmlTextReader xr = new XmlTextReader(fs))
            {
                T data = (T)serializer.Deserialize(xr);
                return data;
            }
        }
        /// <summary>
        /// XML保存
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="data">ルートモデルエレメント</param>
        internal static void SaveXML(string fileName, object data)
        {
            // The serializer is built from the runtime type of data, so a derived instance is
            // written with its own members; a null data throws NullReferenceException here, before
            // any file is touched.
            XmlSerializer serializer = new XmlSerializer(data.GetType());
            // FileMode.Create replaces an existing file's contents from the start, so the old
            // contents are gone once the file opens.
            using (FileStream fs = File.Open(fileName, FileMode.Create))
            using (StreamWriter tw = new StreamWriter(fs, new UTF8Encoding(false))) //BOM無しUTF-8
            {
                // UTF8Encoding(false) omits the byte-order mark; XmlSerializer still writes an XML
                // declaration naming the writer's encoding.
                serializer.Serialize(tw, data);
            }
        }
        #region 変数型変換

        /// <summary>
        /// IEnumerableかどうか
        /// </summary>
        /// <param name="obj">チェック対象のオブジェクト</param>
        /// <returns>IEnumerableならtrue</returns>
        internal static bool IsIEnumerable(object obj)
        {
            // Strings implement IEnumerable and return true here, which is why ObjectToObjectList
            // tests for string first.
            if (obj is System.Collections.IEnumerable)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// オブジェクトをオブジェクトのListに変換
        /// </summary>
        /// <param name="input">入力要素</param>
        /// <returns>出力リスト</returns>
        internal static List<object> ObjectToObjectList(object input)
        {
            // Null input gives null rather than an empty list.
            if (input == null)
            {
                return null;
            }
            List<object> objectList = new List<object>();
            // Examples: new int[] {1, 2} gives [1, 2]; "ab" gives ["ab"] rather than its
            // characters; 5 gives [5]. Only one level is unpacked, so an array of arrays yields a
            // list of arrays.
            if ((!(input is string)) && IsIEnumerable(input))
            {
                System.Collections.IEnumerable list = (System.Collections.IEnumerable)input;
                foreach (object obj in list)
                {
                    objectList.Add(obj);
                }
            }
            else
            {
                objectList.Add(input);
            }
            return objectList;
        }

        #endregion

        /// <summary>
        /// スレッドのカルチャ情報初期化
        /// </summary>
        internal static void InitCurrentThreadCulture()
        {
            // Takes both locale IDs from GlobalData and applies them to the calling thread only;
            // other threads keep their own cultures.
            InitCurrentThreadCulture(GlobalData.Lcid, GlobalData.FormatLcid);
        }

        /// <summary>
        /// スレッドのカルチャ情報初期化
        /// </summary>
        /// <param name="lcid">ロケールID</param>
        /// <param name="formatLcid">文字書式ロケールID</param>
        private static void InitCurrentThreadCulture(int lcid, int formatLcid)
        {
            int nlcid = lcid;
            // An lcid of 0 leaves the UI culture as it is; any other value is tried, and one that
            // CultureInfo rejects is ignored, also leaving it unchanged.
            if (nlcid != 0)
            {
                //無効なlcid指定対策
                try
                {
                    // CultureInfo accepts only IDs it knows; an unknown number throws and is
                    // swallowed below.
                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(nlcid);
                    Thread.CurrentThread.CurrentUICulture = ci;
                }
                catch
                {
                }
            }

            int nformatlcid = formatLcid;
            // A negative format lcid makes the formatting culture copy the UI culture, whether
            // that came from lcid or was already on the thread.
            if (nformatlcid < 0)
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
                return;
            }
            // Zero or more is tried as a culture of its own; if construction throws, the
            // formatting culture stays as it was.
            try
            {
                //無効なlcid指定対策
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(nformatlcid);
                Thread.CurrentThread.CurrentCulture = ci;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Must be assigned before logging or GetCurrentTime do anything; while it is null, logs
        /// are dropped without error.
        /// </summary>
        internal static IDataAccess DataAccessInterface { get; set; }

        internal static UInt32 GetCurrentTime()
        {
            // Each call asks DataAccessInterface afresh with nothing cached; the result is an
            // unsigned 32-bit value whose unit is set by that interface.
            if (DataAccessInterface != null)
            {
                return DataAccessInterface.CurrentTime();
            }
            // Returns 0 when no data-access object is set, so callers cannot tell this apart from
            // a real reading of 0.
            return 0;
        }

        #region デバッグログ・ロギング

        /// <summary>
        /// デバッグログ出力
        /// </summary>
        /// <param name="message">メッセージ</param>
        public static void DebugLog(object message)
        {
            // Everything, including a failure inside WriteLog itself, is caught and dropped, so a
            // broken log target never disrupts the caller.
            try
            {
                if (DataAccessInterface != null)
                {
                    // The message object is turned into text with ToString, or an empty string for
                    // null, before writing.
                    string logString = CreateLogMessage(message);
                    DataAccessInterface.WriteLog(LogLevel.Debug, logString);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// デバッグログ出力
        /// </summary>
        /// <param name="format">フォーマットテキスト</param>
        /// <param name="args">引数</param>
        public static void DebugLog(string format, params object[] args)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    string logString;
                    // Format is applied only when arguments are present, so a message with literal
                    // braces and no arguments is logged as written. With arguments, a bad format
                    // string throws FormatException, which the catch swallows, and nothing is
                    // logged. Example: DebugLog("{0} rows", 3) logs "3 rows".
                    if (args != null && args.Length > 0)
                    {
                        logString = CreateLogMessage(String.Format(format, args));
                    }
                    else
                    {
                        logString = CreateLogMessage(format);
                    }
                    DataAccessInterface.WriteLog(LogLevel.Debug, logString);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// インフォログ出力
        /// </summary>
        /// <param name="message">メッセージ</param>
        public static void InfoLog(object message)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    //データがExceptionなら、エラーログを出す
                    if (message is Exception)
                    {
                        // Exceptions are diverted to ErrorLog, so they are written at Error level
                        // rather than Info.
                        ErrorLog(message);
                    }
                    else
                    {
                        string logString = CreateLogMessage(message);
                        DataAccessInterface.WriteLog(LogLevel.Info, logString);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// インフォログ出力
        /// </summary>
        /// <param name="format">フォーマットテキスト</param>
        /// <param name="args">引数</param>
        public static void InfoLog(string format, params object[] args)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    string logString;
                    if (args != null && args.Length > 0)
                    {
                        logString = CreateLogMessage(String.Format(format, args));
                    }
                    else
                    {
                        logString = CreateLogMessage(format);
                    }
                    DataAccessInterface.WriteLog(LogLevel.Info, logString);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// ワーニングログ出力
        /// </summary>
        /// <param name="message">メッセージの格納されたオブジェクト</param>
        public static void WarnLog(object message)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    //データがExceptionなら、エラーログを出す
                    if (message is Exception)
                    {
                        // Same diversion as InfoLog: an exception passed as a warning is logged at
                        // Error level.
                        ErrorLog(message);
                    }
                    else
                    {
                        string logString = CreateLogMessage(message);
                        DataAccessInterface.WriteLog(LogLevel.Warning, logString);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// ワーニングログ出力
        /// </summary>
        /// <param name="format">フォーマットテキスト</param>
        /// <param name="args">引数</param>
        public static void WarnLog(string format, params object[] args)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    string logString;
                    if (args != null && args.Length > 0)
                    {
                        logString = CreateLogMessage(String.Format(format, args));
                    }
                    else
                    {
                        logString = CreateLogMessage(format);
                    }
                    DataAccessInterface.WriteLog(LogLevel.Warning, logString);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// ワーニングログ出力
        /// </summary>
        /// <param name="code">ヒストリーのエラーコード</param>
        /// <param name="message">メッセージ</param>
        public static void WarnLog(UInt32 code, object message)
        {
            // The cast to int is unchecked by default, so a code above int.MaxValue wraps
            // negative; 0x80000001 becomes -2147483647.
            WarnLogI((int)code, message);
        }

        /// <summary>
        /// ワーニングログ出力
        /// </summary>
        /// <param name="code">ヒストリーのエラーコード</param>
        /// <param name="format">フォーマットテキスト</param>
        /// <param name="args">引数</param>
        public static void WarnLog(UInt32 code, string format, params object[] args)
        {
            WarnLogI((int)code, format, args);
        }

        /// <summary>
        /// ワーニングログ出力
        /// </summary>
        /// <param name="code">ヒストリーのエラーコード</param>
        /// <param name="message">メッセージ</param>
        public static void WarnLogI(int code, object message)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    //データがExceptionなら、エラーログを出す
                    if (message is Exception)
                    {
                        // An exception is sent to ErrorLog without the code, so the code is not
                        // written in that case.
                        ErrorLog(message);
                    }
                    else
                    {
                        string logString = CreateLogMessage(message);
                        DataAccessInterface.WriteLog(LogLevel.Warning, logString, code);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// ワーニングログ出力
        /// </summary>
        /// <param name="code">ヒストリーのエラーコード</param>
        /// <param name="format">フォーマットテキスト</param>
        /// <param name="args">引数</param>
        public static void WarnLogI(int code, string format, params object[] args)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    string logString;
                    if (args != null && args.Length > 0)
                    {
                        logString = CreateLogMessage(String.Format(format, args));
                    }
                    else
                    {
                        logString = CreateLogMessage(format);
                    }
                    // Unlike the codeless overloads, this passes the code as a third argument to
                    // WriteLog.
                    DataAccessInterface.WriteLog(LogLevel.Warning, logString, code);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// エラーログ出力
        /// </summary>
        /// <param name="message">メッセージ</param>
        public static void ErrorLog(object message)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    // Writes at Error level with no code; an exception object is written through
                    // its ToString.
                    string logString = CreateLogMessage(message);
                    DataAccessInterface.WriteLog(LogLevel.Error, logString);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// エラーログ出力
        /// </summary>
        /// <param name="format">フォーマットテキスト</param>
        /// <param name="args">引数</param>
        public static void ErrorLog(string format, params object[] args)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    string logString;
                    if (args != null && args.Length > 0)
                    {
                        logString = CreateLogMessage(String.Format(format, args));
                    }
                    else
                    {
                        logString = CreateLogMessage(format);
                    }
                    DataAccessInterface.WriteLog(LogLevel.Error, logString);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// エラーログ出力
        /// </summary>
        /// <param name="message">メッセージ</param>
        public static void ErrorLog(UInt32 code, object message)
        {
            // Forwards with the same unchecked uint-to-int cast as the warning overloads.
            ErrorLogI((int)code, message);
        }

        /// <summary>
        /// エラーログ出力
        /// </summary>
        /// <param name="format">フォーマットテキスト</param>
        /// <param name="args">引数</param>
        public static void ErrorLog(UInt32 code, string format, params object[] args)
        {
            ErrorLogI((int)code, format, args);
        }

        /// <summary>
        /// エラーログ出力
        /// </summary>
        /// <param name="message">メッセージ</param>
        public static void ErrorLogI(int code, object message)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    string logString = CreateLogMessage(message);
                    // No exception diversion here: any message, exception or not, is written at
                    // Error level with its code.
                    DataAccessInterface.WriteLog(LogLevel.Error, logString, code);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// エラーログ出力
        /// </summary>
        /// <param name="format">フォーマットテキスト</param>
        /// <param name="args">引数</param>
        public static void ErrorLogI(int code, string format, params object[] args)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    string logString;
                    if (args != null && args.Length > 0)
                    {
                        logString = CreateLogMessage(String.Format(format, args));
                    }
                    else
                    {
                        logString = CreateLogMessage(format);
                    }
                    DataAccessInterface.WriteLog(LogLevel.Error, logString, code);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// フェイタルログ出力
        /// </summary>
        /// <param name="message">メッセージ</param>
        public static void FatalLog(object message)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    string logString = CreateLogMessage(message);
                    // Fatal messages follow the same path as errors, differing only in the level
                    // passed to WriteLog.
                    DataAccessInterface.WriteLog(LogLevel.Fatal, logString);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// フェイタルログ出力
        /// </summary>
        /// <param name="format">フォーマットテキスト</param>
        /// <param name="args">引数</param>
        public static void FatalLog(string format, params object[] args)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    string logString;
                    if (args != null && args.Length > 0)
                    {
                        logString = CreateLogMessage(String.Format(format, args));
                    }
                    else
                    {
                        logString = CreateLogMessage(format);
                    }
                    DataAccessInterface.WriteLog(LogLevel.Fatal, logString);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// フェイタルログ出力
        /// </summary>
        /// <param name="code">ヒストリーのエラーコード</param>
        /// <param name="message">メッセージ</param>
        public static void FatalLog(UInt32 code, object message)
        {
            // Same forwarding and cast as the error and warning code overloads.
            FatalLogI((int)code, message);
        }

        /// <summary>
        /// フェイタルログ出力
        /// </summary>
        /// <param name="code">ヒストリーのエラーコード</param>
        /// <param name="format">フォーマットテキスト</param>
        /// <param name="args">引数</param>
        public static void FatalLog(UInt32 code, string format, params object[] args)
        {
            FatalLogI((int)code, format, args);
        }

        /// <summary>
        /// フェイタルログ出力
        /// </summary>
        /// <param name="code">ヒストリーのエラーコード</param>
        /// <param name="message">メッセージ</param>
        public static void FatalLogI(int code, object message)
        {
            try
            {
                // Any message, exception or not, is written at Fatal level with its code; there is
                // no diversion to ErrorLog.
                if (DataAccessInterface != null)
                {
                    string logString = CreateLogMessage(message);
                    DataAccessInterface.WriteLog(LogLevel.Fatal, logString, code);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// フェイタルログ出力
        /// </summary>
        /// <param name="code">ヒストリーのエラーコード</param>
        /// <param name="format">フォーマットテキスト</param>
        /// <param name="args">引数</param>
        public static void FatalLogI(int code, string format, params object[] args)
        {
            try
            {
                if (DataAccessInterface != null)
                {
                    string logString;
                    if (args != null && args.Length > 0)
                    {
                        // Same format rule as the other string overloads: String.Format runs only
                        // when args is non-empty.
                        logString = CreateLogMessage(String.Format(format, args));
                    }
                    else
                    {
                        logString = CreateLogMessage(format);
                    }
                    DataAccessInterface.WriteLog(LogLevel.Fatal, logString, code);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// ログメッセージ制作
        /// </summary>
        /// <param name="obj">データ</param>
        /// <returns>ログメッセージ</returns>
        private static string CreateLogMessage(object obj)
        {
            String info;
            // Null becomes an empty string, so a null message still produces a log entry; an
            // exception object yields its ToString text, which includes type, message and stack
            // trace.
            if (obj != null)
            {
                info = obj.ToString();
            }
            else
            {
                info = "";
            }

            // The StringBuilder holds only this one piece of text, so the result equals info.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(info);

            return stringBuilder.ToString();
        }

        #endregion

    }

}
