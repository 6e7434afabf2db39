/*
 * Base class for actions run after a trigger fires. Derived actions override virtual hooks whose
 * defaults do nothing, return false or return null. Every helper goes through the static
 * data-access interface held by Utility and returns null, false or nothing when that interface is
 * unset. ReadTemoraryData and WriteTemporaryData move one file named by TemporaryDataId into and
 * out of the text, binary or XML slot chosen by TemporaryDataType. The XML path and the Bag both
 * require Running. Bags live in one static dictionary keyed by TriggerId, and all logging
 * overloads format through CreateLogMessage and swallow their own exceptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

using CommonHelpers;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>トリガー発火後に実行するアクションの基底クラス。</summary>
    public class TriggerActionBase
    {
        /// <summary>追加データのストレージタイプ。</summary>
        public enum TemporaryDataTypeEnum
        {
            /// <summary>追加データを使用しません。</summary>
            NONE,
            /// <summary>
            /// 追加データにテキストを格納します。
            /// </summary>
            TEXT,
            /// <summary>追加データにバイナリデータを格納します。</summary>
            BINARY,
            /// <summary>追加データに<see cref="TreeCollection{T}"/>を格納します。</summary>
            /// <remarks>XmlSerializerによりXMLとして保存されます。</remarks>
            XML
        }

        /// <summary>アクションが使用する追加データのストレージタイプ。</summary>
        /// <remarks>直接継承で実装を変更し、タイプを宣言して[アクションキュー]で実行するとアクション実行時の追加データの読み込み及びアクション操作後の追加データの上書きが行われます。</remarks>
        protected internal virtual TemporaryDataTypeEnum TemporaryDataType
        {
            get
            {
                // With NONE, TemporaryData reads as null and ignores writes, WriteTemporaryData
                // returns a failed result, and ReadTemoraryData does nothing. An override
                // returning TEXT, BINARY or XML chooses which private slot and file format are
                // used.
                return TemporaryDataTypeEnum.NONE;
            }
        }

        /// <summary>トリガー発火時動作を準備します。</summary>
        /// <remarks>トリガー発火を検出したときに呼ばれます。直接継承で実装を変更すると、トリガー発火時にメソッド内の処理を実行して情報を取得することが出来ます。</remarks>
        protected internal virtual void PreAction()
        { }


        /// <summary>アクションの操作を開始します。</summary>
        /// <remarks>アクション実行時に呼ばれます。直接継承で実装を変更すると、[アクションキュー]設定で実行する際にメソッド内の処理を実行することが出来ます。</remarks>
        protected internal virtual void Start()
        { }


        /// <summary>アクションの操作を終了します。</summary>

        /// <remarks>アクション終了時に呼ばれます。直接継承で実装を変更すると、[アクションキュー]設定で実行する際にメソッド内の処理を実行することが出来ます。</remarks>
        protected internal virtual void Stop()
        { }

        /// <summary>
        /// 再試行アクションを操作します。。
        /// </summary>
        /// <param name="fileInfoList">
        /// 実行する対象となるトリガー発火時の情報が格納されたファイル情報。
        /// </param>
        /// <returns>
        /// <c>true</c>を返した場合はアクション失敗とみなし、その後にアクションの再試行を実施。
        /// <c>false</c>を返した場合(または操作中に例外が発生した場合)はアクション完了とみなします。
        /// </returns>
        /// <remarks>標準では何もしません。再試行機能(搬送キューで実行)で実行するアクションは必ず実装してください。</remarks>
        protected internal virtual bool Retry(FileInfo[] fileInfoList)
        {
            // Returning false means the base action never asks for a retry; the file list is not
            // examined.
            return false;
        }

        /// <summary>このアクションの使用を終了します。</summary>
        /// <remarks><see cref="TriggerActionBase.AutoRelease"/>は、規定で<c>true</c>になっており、アクション終了直後にこのメソッドが呼び出されます。</remarks>
        protected internal void Release()
        {
            // Removal is delegated to TriggerActionEntrance.DeleteTrigger with this instance. The
            // method is not virtual, so derived classes cannot change it, and nothing here checks
            // whether the action is still running.
            TriggerActionEntrance.DeleteTrigger(this);
        }

        /// <summary>複数スレッドで非同期に実行された場合のスレッド番号。</summary>
        internal int? ThreadNumber { get; set; }

        /// <summary>アクションの終了と同時にアクションを解放するかどうかを指定します。</summary>
        /// <remarks>クラス初期化直後に使用します。falseを設定した場合は<see cref="Release"/>で明示的に解放する必要があります。</remarks>
        protected internal virtual bool AutoRelease
        {
            // Backed by m_autoRelease, which starts as true. The property is virtual, so an
            // override may ignore the field entirely.
            get { return m_autoRelease; }
            set { m_autoRelease = value; }
        }

        /// <summary>トリガー設定。</summary>
        public TreeCollection<string> TriggerConfig { get; set; }

        /// <summary>プロジェクトデータ。</summary>
        public TreeCollection<string> ProjectData { get; set; }

        /// <summary>トリガーにて使用するアクセスインターフェース。</summary>
        internal IDataAccess DataAccess { get { return Utility.DataAccessInterface; } }

        /// <summary>トリガー発火で実行されるアクションの詳細を表す文字列。</summary>
        /// <remarks>サブコントローラの実パスで使用されます。<see cref="ControllerName"/>に改行を含まないユニークな名前を設定してください。</remarks>
        public string ActionDescription { get; internal set; }

        /// <summary>トリガーにて使用するデータアクセスインターフェースで使用するコントローラ名。</summary>
        public string ControllerName { get; internal set; }

        /// <summary>指定した値(ORiN<c>ControllerName/ItemName/PropertyName</c>)の値を取得</summary>
        /// <param name="model"><c>ORiN ControllerName/ItemName/PropertyName</c>に該当する値。</param>
        /// <returns>
        ///    取得に成功すれば、<see cref="GetValueResult" />.
        ///    失敗すれば<c>null</c>を返します。詳しくは<see cref="GetValueResult.Success" />と<see cref="GetValueResult.Result" />を参照してください。
        /// </returns>
        protected GetValueResult GetORiNData(GetValueRequest model)
        {
            // Checked here as well as in the list overload, so a missing interface returns null
            // before the one-item list is built.
            if (DataAccess != null)
            {
                // The single request is wrapped in a one-item list and passed to the public list
                // overload, which makes the actual interface call.
                List<GetValueResult> results = GetORiNData(new List<GetValueRequest>() { model });
                // Only the first result is returned, and an empty or null result list becomes
                // null. Null can therefore mean either no interface or no answer.
                if (results != null && results.Count > 0)
                    return results[0];
                return null;
            }
            else return null;
        }

        /// <summary>指定した値(ORiN<c>ControllerName/ItemName/PropertyName</c>)の値を取得</summary>
        /// <param name="models"><c>ORiN ControllerName/ItemName/PropertyName</c>に該当する値。</param>
        /// <returns>
        ///    取得に成功すれば、<see cref="GetValueResult" />.
        ///    失敗すれば<c>null</c>を返します。詳しくは<see cref="GetValueResult.Success" />と<see cref="GetValueResult.Result" />を参照してください。
        /// </returns>
        protected List<GetValueResult> GetORiNData(params GetValueRequest[] models)
        {
            // The params array is copied into a List; a call with no arguments sends an empty list
            // on to the list overload.
            return GetORiNData(models.ToList());
        }

        /// <summary>指定した値(ORiN<c>ControllerName/ItemName/PropertyName</c>)の値を取得</summary>
        /// <param name="models"><c>ORiN ControllerName/ItemName/PropertyName</c>に該当する値。</param>
        /// <returns>
        ///    取得に成功すれば、<see cref="GetValueResult" />.
        ///    失敗すれば<c>null</c>を返します。詳しくは<see cref="GetValueResult.Success" />と<see cref="GetValueResult.Result" />を参照してください。
        /// </returns>
        public List<GetValueResult> GetORiNData(IList<GetValueRequest> models)
        {
            if (DataAccess != null)
            {
                // GetValue's result is materialised with ToList, so the caller gets a new list in
                // the order GetValue yielded.
                return DataAccess.GetValue(models).ToList();
            }
            else return null;
        }

        /// <summary>指定した値(ORiN<c>ControllerName/ItemName/PropertyName</c>)の値を設定。</summary>
        /// <param name="model">設定する<c>ORiN ControllerName/ItemName/PropertyName</c>。</param>
        /// <returns>設定に成功すれば、<see cref="PutValueResult" />.
        ///    失敗すれば<c>null</c>を返します。詳しくは<see cref="PutValueResult.Success" />と<see cref="PutValueResult.Result" />を参照してください。
        /// </returns>
        public PutValueResult PutORiNData(PutValueRequest model)
        {

            if (DataAccess != null)
            {
                // Same shape as the single-item read: wrap in a list, call the list overload, and
                // return its first element or null.
                List<PutValueResult> results = PutORiNData(new List<PutValueRequest>() { model });
                if (results != null && results.Count > 0)
                    return results[0];
                return null;
            }
            else return null;
        }

        /// <summary>指定した値(ORiN<c>ControllerName/ItemName/PropertyName</c>)の値を設定。</summary>
        /// <param name="models">設定する<c>ORiN ControllerName/ItemName/PropertyName</c>。</param>
        /// <returns>
        ///    設定に成功すれば、<see cref="PutValueResult" />.
        ///    失敗すれば<c>null</c>を返します。詳しくは<see cref="PutValueResult.Success" />と<see cref="PutValueResult.Result" />を参照してください。
        /// </returns>
        protected List<PutValueResult> PutORiNData(params PutValueRequest[] models)
        {
            // Copies the params array into a list; with no arguments the empty list is still
            // passed on to DataAccess.PutValue.
            return PutORiNData(models.ToList());
        }

        /// <summary>指定した値(ORiN<c>ControllerName/ItemName/PropertyName</c>)の値を設定。</summary>
        /// <param name="models">設定する<c>ORiN ControllerName/ItemName/PropertyName</c>。</param>
        /// <returns>
        ///    設定に成功すれば、<see cref="PutValueResult" />.
        ///    失敗すれば<c>null</c>を返します。詳しくは<see cref="PutValueResult.Success" />と<see cref="PutValueResult.Result" />を参照してください。
        /// </returns>
        protected List<PutValueResult> PutORiNData(IList<PutValueRequest> models)
        {
            if (DataAccess != null)
            {
                // A new list of new request objects is built, so the caller's requests are left
                // unchanged.
                List<PutValueRequest> convertedModels = new List<PutValueRequest>();
                foreach (PutValueRequest model in models)
                {
                    // Every field is copied as is except Value, which goes through
                    // CaoUtility.ConvertDecimalToCy before sending. ControllerName, ItemName,
                    // PropertyName, IsDelay and DelayTime keep their original values.
                    convertedModels.Add(new PutValueRequest(model.ControllerName, model.ItemName, model.PropertyName, ORiN2.ManagedCAO.CaoUtility.ConvertDecimalToCy(model.Value),model.IsDelay,model.DelayTime));
                }
                // Results come back as a fresh list in the order PutValue yields them.
                return DataAccess.PutValue(convertedModels).ToList();
            }
            else return null;
        }

        /// <summary>引数の文字列からマクロを取得する(マクロ簡易CSV出力用)。</summary>
        /// <param name="src">解析元。</param>
        /// <returns>解析した結果の文字列。</returns>
        public string ParseMacro(string src)
        {
            // The one-argument form always asks for the decrypted string by passing true.
            return ParseMacro(src, true);
        }

        /// <summary>引数の文字列からマクロを取得する(マクロ簡易CSV出力用)。</summary>
        /// <param name="src">解析元。</param>
        /// <param name="requestDecryptedString">復号化が必要であればtrue。</param>
        /// <returns>解析した結果の文字列。</returns>
        public string ParseMacro(string src, bool requestDecryptedString)
        {
            // Returns null rather than the input when no interface is set, so callers cannot rely
            // on getting the source text back unchanged.
            if (DataAccess != null)
            {
                return DataAccess.ParseMacro(src, requestDecryptedString);
            }
            else return null;
        }

        /// <summary>このアクションのインスタンスが設定された名称。</summary>
        /// <remarks>
        /// 文字列を変更する場合は直接継承で実装を変更してください。
        /// </remarks>
        public virtual string Name
        {
            // GetType() gives the runtime type, so a derived class reports its own
            // namespace-qualified name, for example MyLib.SendAction, unless it overrides Name.
            // ActionTempDir and every log prefix use this value.
            get { return GetType().ToString(); }
        }

        /// <summary>骨組みファイルの名称。</summary>
        public string FileName { get; internal set; }

        /// <summary>骨組みファイルを含むフルパス。</summary>
        public string FullName { get; internal set; }

        /// <summary>
        /// アクションが使用するプロジェクトデータのキー(アクションを表す最上位のキー)を指定します。
        /// プロジェクトデータ用の設定操作を実行する予定のアクションは必ず設定。指定されていなければ<see cref="AltNames"/>からみつけます。この２つを指定しなければプロジェクトデータは空になります。
        /// <see cref="System.String.Format(string,object[])"/>形式の書式が指定できます。引数{0}は<see cref="CaoConstants.IsIoTDataServerEdition"/>がtrueであれば「ORiN」、falseであれば「CAO」が設定され、{1}は<see cref="FileName"/>が設定されます。
        /// 詳しい設定の仕方についてはアクション基本ライブラリを参照してください。
        /// </summary>
        protected internal virtual string ProjectDataKey
        {
            // Null by default. ActWithBackup forwards this value to RetryBackupFileUtils as is
            // when retry is enabled, without applying the {0}/{1} substitution described above.
            get
            { return null; }
        }

        /// <summary>
        /// <see cref="ProjectDataKey"/>がnullの場合に値を検索するキーの代替名の配列。
        /// プロジェクトデータ用の設定操作を実行する予定のアクションは必ず設定。<see cref="ProjectDataKey"/>で設定されていなければ最初にこの配列から見つかった設定が読み込まれます。すべてを指定しなければプロジェクトデータは空になります。
        /// <see cref="System.String.Format(string,object[])"/>形式の書式が指定できます。引数{0}は<see cref="CaoConstants.IsIoTDataServerEdition"/>がtrueであれば「ORiN」、falseであれば「CAO」が設定され、{1}は<see cref="FileName"/>が設定されます。
        /// XML形式で設定されているキーの場合は、[XmlTopキー]が設定されていればそこが検索のエントリーになり、キーの数が1のときにキー名が省略された時は1個取り出します。キー数が2以上の場合、同名のキーがあれば最初に見つかったキーを、なければ[XmlTopキー]と同階層の最初に見つかったキーを使用します。
        /// 詳しい設定の仕方についてはアクション基本ライブラリを参照してください。
        /// </summary>
        protected internal virtual string[] AltNames
        {
            // Null by default, so no alternative keys are offered unless a derived class overrides
            // this.
            get
            { return null; }
        }

        /// <summary>実行した操作を連続稼働ビューワで閲覧するためのファンクション。</summary>
        /// <param name="query">実行した操作。</param>
        public void ExecuteHistory(string query)
        {
            // Silently skipped when no interface is set; no result or error is reported back to
            // the caller.
            if (Utility.DataAccessInterface != null)
            {
                Utility.DataAccessInterface.HistoryExecute(query);
            }
        }

        /// <summary>
        /// バックアップデータを伴うアクションを実行します。
        /// </summary>
        /// <param name="act">設定するアクション。</param>
        /// <param name="backupFileName">
        /// <paramref name="backupData"/>を解析して作成するファイルの名称。
        /// </param>
        /// <param name="backupData">
        /// <paramref name="backupFileName"/>に解析させる値。
        /// アクションが失敗した場合は、このオブジェクトをファイルに保存します。
        /// </param>
        protected internal virtual void ActWithBackup(Action act, string backupFileName, object backupData)
        {
            // Retry is on only when the project value equals TriggerConstants.NUM_STR_TRUE
            // exactly; any other text turns it off.
            bool isRetry = ProjectData[TriggerConstants.CONFIG_RETRY] == TriggerConstants.NUM_STR_TRUE;
            int maxFiles;
            // A non-numeric max-files entry falls back to 0. For example, "abc" gives 0 while "5"
            // gives 5.
            if (!int.TryParse(ProjectData[TriggerConstants.CONFIG_RETRY_MAX_FILES], out maxFiles))
            {
                maxFiles = 0;
            }
            if (isRetry)
            {
                // Both branches pass the same file names, file limit, backup name/object pair and
                // action. The only difference is the key: ProjectDataKey when retry is on, null
                // when it is off.
                RetryBackupFileUtils.ActWithBackup(FileName, FullName, ProjectDataKey, maxFiles, new NameObjectPairModel(backupFileName, backupData), act);
            }
            else
            {
                RetryBackupFileUtils.ActWithBackup(FileName, FullName, null, maxFiles, new NameObjectPairModel(backupFileName, backupData), act);
            }
        }

        /// <summary>サブコントローラ内のアクション終了時最後に実行されるアクションを実行させます。</summary>
        /// <remarks>直接継承で実装を変更できます。</remarks>
        protected internal virtual void LastAction()
        {}

        /// <summary>画面上のリセットボタンが押された際に実行されるアクションを実行させます。</summary>
        /// <param name="triggerId">添付する追加情報のID。</param>
        protected internal virtual void ResetAction(string triggerId)
        {}


        /// <summary>追加データのキー。</summary>
        internal string TemporaryDataId { get; set; }

        /// <summary>
        /// 追加データ。
        /// </summary>
        /// <remarks>
        /// <c>Start()</c>の直前直前に <see cref="TemporaryDataType"/>に指定されたストレージから取得し、<c>Stop()</c>の直後に上書きする。
        /// </remarks>
        private string TemporaryTextData { get; set; }

        /// <summary>
        /// 追加データ。
        /// </summary>
        /// <remarks>
        /// <c>Start()</c>の直前直前に <see cref="TemporaryDataType"/>に指定されたストレージから取得し、<c>Stop()</c>の直後に上書きする。
        /// </remarks>
        private TreeCollection<string> TemporaryXmlData { get; set; }

        /// <summary>
        /// 追加データ。
        /// </summary>
        /// <remarks>
        /// <c>Start()</c>の直前直前に <see cref="TemporaryDataType"/>に指定されたストレージから取得し、<c>Stop()</c>の直後に上書きする。
        /// </remarks>
        private byte[] TemporaryBinData { get; set; }

        /// <summary>
        /// 追加データ
        /// </summary>
        /// <remarks>派生クラスで利用するコードを直接記載しないように.</remarks>
        protected object TemporaryData
        {
            get
            {
                // Only the slot matching TemporaryDataType is returned, so values left in the
                // other slots are invisible. NONE, or any unlisted value, yields null.
                switch (TemporaryDataType)
                {
                    case TemporaryDataTypeEnum.TEXT:
                        return TemporaryTextData;
                    case TemporaryDataTypeEnum.BINARY:
                        return TemporaryBinData;
                    case TemporaryDataTypeEnum.XML:
                        return TemporaryXmlData;
                    default:
                        return null;
                }
            }
            set
            {
                // The setter casts to the slot's type, so assigning a string while the type is
                // BINARY throws InvalidCastException. With NONE the assigned value is discarded.
                switch (TemporaryDataType)
                {
                    case TemporaryDataTypeEnum.TEXT:
                        TemporaryTextData = (string)value;
                        break;
                    case TemporaryDataTypeEnum.BINARY:
                        TemporaryBinData = (byte[])value;
                        break;
                    case TemporaryDataTypeEnum.XML:
                        TemporaryXmlData = (TreeCollection<string>)value;
                        break;
                }
            }
        }

        /// <summary>トリガーIDです。</summary>
        public string TriggerId { get; internal set; }

        /// <summary>アクションが実行中かどうかをあらわします。<see cref="Stop"/>終了後も同じトリガーの別のスレッドですぐに再実行される場合があります。</summary>
        internal bool Running { get; set; }

        /// <summary>
        /// アクションが非同期タスクで実行中かどうかをあらわします。
        /// </summary>
        public bool AsyncRunning { get; internal set; }

        /// <summary>再試行しているかどうかを表します。</summary>
        /// <value>アクション再実行時<c>true</c>、そうでなければ<c>false</c>をとる。</value>
        public bool Retrying { get; internal set; }

        /// <summary>骨組みファイルのうち一時ファイルを格納するフォルダパス。</summary>
        public string TempDir { get; internal set; }

        /// <summary>骨組みファイルのうちアクションで実行用の一時ファイルを格納するフォルダパス。</summary>
        public string ActionTempDir
        {
            get
            {
                // Built with Path.Combine(TempDir, Name): with TempDir "work" and Name
                // "MyLib.SendAction" the result is "work\MyLib.SendAction". The folder is not
                // created here.
                return System.IO.Path.Combine(TempDir, Name);
            }
        }

        /// <summary>標準を呼び出すためのCAOエンジン</summary>
        /// <remarks>各ホスティングプロセスが独自に設定した場合のみこのプロパティには値が入ります。</remarks>
        internal static ORiN2.ManagedCAO.CCaoEngine CaoEngine { get; set; }

        /// <summary>標準で新規のCAOワークスペースを取得する</summary>
        /// <returns>CAOワークスペース(<see cref="CaoEngine"/>未設定時は<c>null</c>)</returns>
        public ORiN2.ManagedCAO.CCaoWorkspace CreateCaoWorkSpace()
        {
            if (CaoEngine != null)
            {
                // Returns null only when CaoEngine is unset; otherwise the new workspace comes
                // from CaoEngine.AddWorkspace called with both arguments null.
                return CaoEngine.AddWorkspace(null, null);
            }
            else
            {
                return null;
            }
        }

        /// <summary>標準でCAOワークスペースを削除する</summary>
        /// <param name="workspace">削除するCAOワークスペース</param>
        /// <returns>CAOワークスペース削除結果</returns>
        public bool DeleteCaoWorkSpace(ORiN2.ManagedCAO.CCaoWorkspace workspace)
        {
            if (CaoEngine != null)
            {
                // Removal is by workspace.Name from the engine's Workspaces collection, and
                // Remove's boolean is returned; with no engine the result is false.
                return CaoEngine.Workspaces.Remove(workspace.Name);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// アクションの中間データを格納しているオブジェクト。
        /// <para /><list>
        /// <item>アクションが実行中でない場合は、<c>null</c>。</item>
        /// <item>アクションが実行中の場合は、対象トリガーの中間データ群へアクセスするためのオブジェクト。</item>
        /// </list>
        /// </summary>
        public BagModel Bag
        {
            get
            {
                // Outside a run the getter neither creates nor returns a bag. A bag made during a
                // run stays in the static dictionary until RemoveBag is called for its TriggerId,
                // since nothing else here removes entries.
                if (Running)
                {
                    // The bag is keyed by TriggerId in a static dictionary, so every instance with
                    // the same TriggerId shares one bag. GetOrAdd keeps the first bag stored when
                    // two runs ask at once.
                    return m_dict.GetOrAdd(TriggerId, id => new BagModel());
                }
                else
                    return null;
            }
        }

        /// <summary>中間データベースから指定したキーのレコードを削除する。</summary>
        /// <param name="triggerId">キーのIDを設定する。</param>
        internal static void RemoveBag(string triggerId)
        {
            BagModel temp;
            // TryRemove ignores a key that is not present, so a repeated call or an unknown
            // trigger id does nothing; the removed bag is discarded.
            m_dict.TryRemove(triggerId, out temp);
        }

        /// <summary>ログメッセージの書式を作成する。</summary>
        /// <param name="obj">メッセージ。</param>
        /// <returns>整形後のログメッセージ。</returns>
        private string CreateLogMessage(object obj)
        {
            string message;
            // A null message becomes an empty string, so the prefix is still written.
            if (obj != null)
                message = obj.ToString();
            else
                message = "";
            StringBuilder builder = new StringBuilder();
            // Produces "[Name][ActionDescription](Thread:n) : message". While Retrying, the
            // description part is replaced by "(RETRY)", and the thread part appears only when
            // ThreadNumber has a value.
            builder.Append("[").Append(Name).Append("]");
            if (Retrying)
                builder.Append("(RETRY)");
            else
                builder.Append("[").Append(ActionDescription).Append("]");
            if (ThreadNumber != null)
                builder.Append("(Thread:").Append(ThreadNumber.Value).Append(")");
            // Example: Name MyLib.SendAction, ActionDescription Line1, ThreadNumber 2 and message
            // "done" give "[MyLib.SendAction][Line1](Thread:2) : done". With Retrying true and no
            // thread number the result is "[MyLib.SendAction](RETRY) : done".
            builder.Append(" : ").Append(message);
            return builder.ToString();
        }

        /// <summary>デバッグ内容をログへ出力する。ログIDは<c>0</c>となる。</summary>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        public virtual void DebugLog(object message)
        {
            // Every log method here follows the same pattern: do nothing when the interface is
            // unset, and swallow any exception, including one raised while formatting, so logging
            // never passes an error back to the action.
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log = CreateLogMessage(message);
                    Utility.DataAccessInterface.WriteLog(LogLevel.Debug, log, 0);
                }
            }
            catch { }
        }

        /// <summary>デバッグ内容をログへ出力する。出力レベルはログ<see cref="LogLevel.Debug"/>、ログIDは<c>0</c>となる。</summary>
        /// <param name="format"><paramref name="args"/>の書式。</param>
        /// <param name="args">ログ出力する連続事項。</param>
        public virtual void DebugLog(string format, params object[] args)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log;
                    // With null or empty args the format text is logged literally, so braces in it
                    // are not interpreted. With args present, string.Format is used; a bad format
                    // string throws FormatException, the catch swallows it, and nothing is logged.
                    if (args != null && args.Length > 0)
                        log = CreateLogMessage(string.Format(format, args));
                    else
                        log = CreateLogMessage(format);
                    Utility.DataAccessInterface.WriteLog(LogLevel.Debug, log, 0);
                }
            }
            catch { }
        }

        /// <summary>情報をログへ出力する。</summary>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        /// <remarks><paramref name="message"/>が例外であった場合は<see cref="ErrorLog(object)"/>に切り替わり出力。</remarks>
        public virtual void InfoLog(object message)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    // An Exception passed here is re-routed to ErrorLog(object), because the
                    // static type of message is object. It is therefore written at error level
                    // with the fixed error code and rendered by its ToString, not by
                    // CreateStringBuilderFromException.
                    if (message is Exception)
                    {
                        this.ErrorLog(message);
                    }
                    else 
                    {
                        string log = CreateLogMessage(message);
                        // Non-exception messages go out at Info level with code 0, prefixed by
                        // CreateLogMessage.
                        Utility.DataAccessInterface.WriteLog(LogLevel.Info, log, 0);
                    }
                }
            }
            catch { }
        }

        /// <summary>情報をログへ出力する。出力レベルはログ<see cref="LogLevel.Info"/>、ログIDは<c>0</c>となる。</summary>
        /// <param name="format"><paramref name="args"/>の書式。</param>
        /// <param name="args">ログ出力する連続事項。</param>
        public virtual void InfoLog(string format, params object[] args)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log;
                    if (args != null && args.Length > 0)
                        log = CreateLogMessage(string.Format(format, args));
                    else
                        log = CreateLogMessage(format);
                    Utility.DataAccessInterface.WriteLog(LogLevel.Info, log,0);
                }
            }
            catch { }
        }

        /// <summary>警告をログへ出力する。ログIDは<c>0</c>となる。</summary>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        /// <remarks><paramref name="message"/>が例外であった場合は<see cref="ErrorLog(object)"/>に切り替わり出力。</remarks>
        public virtual void WarnLog(object message)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    // Same re-routing as InfoLog(object): an exception argument is logged at error
                    // level through ErrorLog(object).
                    if (message is Exception)
                    {
                        this.ErrorLog(message);
                    }
                    else
                    {
                        string log = CreateLogMessage(message);
                        // Non-exception warnings use code 0 here; the I-suffixed overloads below
                        // pass the caller's code instead.
                        Utility.DataAccessInterface.WriteLog(LogLevel.Warning, log,0);
                    }
                }
            }
            catch { }
        }

        /// <summary>警告情報をログへ出力する。ログIDは<c>0</c>となる。</summary>
        /// <param name="format"><paramref name="args"/>の書式。</param>
        /// <param name="args">ログ出力する連続事項。</param>
        public virtual void WarnLog(string format, params object[] args)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log;
                    if (args != null && args.Length > 0)
                        log = CreateLogMessage(string.Format(format, args));
                    else
                        log = CreateLogMessage(format);
                    Utility.DataAccessInterface.WriteLog(LogLevel.Warning, log,0);
                }
            }
            catch { }
        }

        /// <summary>警告情報をログへ出力する。</summary>
        /// <param name="code"><paramref name="message"/>のエラーID。</param>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        public virtual void WarnLog(uint code, object message)
        {
            // The uint code is cast to int without a checked context, so values above int.MaxValue
            // wrap to negative numbers; for example, 0x80000001 becomes -2147483647.
            WarnLogI((int)code, message);
        }

        /// <summary>警告情報をログへ出力する。</summary>
        /// <param name="code"><paramref name="format"/>のエラーID。</param>
        /// <param name="format"><paramref name="args"/>の書式。</param>
        /// <param name="args">ログ出力する連続事項。</param>
        public virtual void WarnLog(uint code, string format, params object[] args)
        {
            // Same unchecked uint-to-int cast as the overload above.
            WarnLogI((int)code, format, args);
        }

        /// <summary>警告情報をログへ出力する。</summary>
        /// <param name="code"><paramref name="message"/>のエラーID。</param>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        /// <remarks><paramref name="message"/>が例外であった場合は<see cref="ErrorLogI(int, object)"/>に切り替わり出力。</remarks>
        public virtual void WarnLogI(int code, object message)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    if (message is Exception)
                    {
                        // Unlike WarnLog(object), the caller's code is kept when an exception is
                        // re-routed, here through ErrorLogI(int, object).
                        ErrorLogI(code, message);
                    }
                    else
                    {
                        string log = CreateLogMessage(message);
                        Utility.DataAccessInterface.WriteLog(LogLevel.Warning, log, code);
                    }
                }
            }
            catch { }
        }

        /// <summary>警告情報をログへ出力する。</summary>
        /// <param name="code"><paramref name="format"/>のエラーID。</param>
        /// <param name="format"><paramref name="args"/>の書式。</param>
        /// <param name="args">ログ出力する連続事項。</param>
        public virtual void WarnLogI(int code, string format, params object[] args)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log;
                    if (args != null && args.Length > 0)
                        log = CreateLogMessage(string.Format(format, args));
                    else
                        log = CreateLogMessage(format);
                    // Same literal-or-formatted rule as the other format overloads, written at
                    // Warning level with the caller's code.
                    Utility.DataAccessInterface.WriteLog(LogLevel.Warning, log, code);
                }
            }
            catch { }
        }

        /// <summary>エラー発生をログへ出力する。ログIDは<c>-2138504767</c>となる。</summary>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        public virtual void ErrorLog(object message)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log = CreateLogMessage(message);
                    // Fixed code shared by every ErrorLog overload that takes no code parameter.
                    Utility.DataAccessInterface.WriteLog(LogLevel.Error, log, -2138504767);
                }
            }
            catch { }
        }

        /// <summary>エラー発生をログへ出力する。ログIDは<c>-2138504767</c>となる。</summary>
        /// <param name="message">出力するエラー</param>
        public virtual void ErrorLog(Exception message)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    // The StringBuilder is passed as object, so CreateLogMessage calls its
                    // ToString; a null exception gives an empty message after the prefix.
                    string log = CreateLogMessage(CreateStringBuilderFromException(message));
                    Utility.DataAccessInterface.WriteLog(LogLevel.Error, log, -2138504767);
                }
            }
            catch { }
        }

        /// <summary>エラー発生をログへ出力する。ログIDは<c>-2138504767</c>となる。</summary>
        /// <param name="format"><paramref name="error"/>の書式。</param>
        /// <param name="error">ログ出力するエラー。</param>
        public virtual void ErrorLog(string format, Exception error)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    // The exception text is the only format argument, {0}. A format referring to
                    // {1} or higher throws FormatException, which is swallowed, and nothing is
                    // logged.
                    string log = CreateLogMessage(string.Format(format, CreateStringBuilderFromException(error)));
                    Utility.DataAccessInterface.WriteLog(LogLevel.Error, log, -2138504767);
                }
            }
            catch { }
        }

        /// <summary>エラー発生をログへ出力する。ログIDは<c>-2138504767</c>となる。</summary>
        /// <param name="format"><paramref name="args"/>の書式。</param>
        /// <param name="args">ログ出力する連続事項。</param>
        public virtual void ErrorLog(string format, params object[] args)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log;
                    if (args != null && args.Length > 0)
                        log = CreateLogMessage(string.Format(format, args));
                    else
                        log = CreateLogMessage(format);
                    Utility.DataAccessInterface.WriteLog(LogLevel.Error, log, -2138504767);
                }
            }
            catch { }
        }

        /// <summary>エラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="message"/>のエラーID。</param>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        public virtual void ErrorLog(uint code, Exception message)
        {
            // The uint code is cast to int before delegating, with the same wrap-around above
            // int.MaxValue as the warning overloads.
            ErrorLogI((int)code, message);
        }

        /// <summary>エラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="message"/>のエラーID。</param>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        public virtual void ErrorLog(uint code, object message)
        {
            ErrorLogI((int)code, message);
        }

        /// <summary>エラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="error"/>のエラーID。</param>
        /// <param name="format"><paramref name="error"/>の書式。</param>
        /// <param name="error">ログ出力するエラー。</param>
        public virtual void ErrorLog(uint code, string format, Exception error)
        {
            ErrorLogI((int)code, format, error);
        }

        /// <summary>エラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="format"/>のエラーID。</param>
        /// <param name="format"><paramref name="args"/>の書式。</param>
        /// <param name="args">ログ出力する連続事項。</param>
        public virtual void ErrorLog(uint code, string format, params object[] args)
        {
            ErrorLogI((int)code, format, args);
        }

        /// <summary>エラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="message"/>のエラーID。</param>
        /// <param name="message">出力するエラー</param>
        public virtual void ErrorLogI(int code, Exception message)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log = CreateLogMessage(CreateStringBuilderFromException(message));
                    // The ErrorLogI overloads mirror ErrorLog but pass the caller's code through
                    // unchanged.
                    Utility.DataAccessInterface.WriteLog(LogLevel.Error, log, code);
                }
            }
            catch { }
        }

        /// <summary>エラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="message"/>のエラーID。</param>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        public virtual void ErrorLogI(int code, object message)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log = CreateLogMessage(message);
                    // The message goes to CreateLogMessage directly, so an Exception passed as
                    // object is logged through its ToString only, without the extra leading
                    // Message line that the Exception overload adds.
                    Utility.DataAccessInterface.WriteLog(LogLevel.Error, log, code);
                }
            }
            catch { }
        }

        /// <summary>エラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="error"/>のエラーID。</param>
        /// <param name="format"><paramref name="error"/>の書式。</param>
        /// <param name="error">ログ出力するエラー。</param>
        public virtual void ErrorLogI(int code, string format, Exception error)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log = CreateLogMessage(string.Format(format, CreateStringBuilderFromException(error)));
                    Utility.DataAccessInterface.WriteLog(LogLevel.Error, log, code);
                }
            }
            catch { }
        }

        /// <summary>エラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="format"/>のエラーID。</param>
        /// <param name="format"><paramref name="args"/>の書式。</param>
        /// <param name="args">ログ出力する連続事項。</param>
        public virtual void ErrorLogI(int code, string format, params object[] args)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log;
                    if (args != null && args.Length > 0)
                        log = CreateLogMessage(string.Format(format, args));
                    else
                        log = CreateLogMessage(format);
                    Utility.DataAccessInterface.WriteLog(LogLevel.Error, log, code);
                }
            }
            catch { }
        }

        /// <summary>重大なエラー発生をログへ出力する。ログIDは<c>-2138504766</c>となる。</summary>
        /// <param name="message">出力するエラー。</param>
        public virtual void FatalLog(Exception message)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log = CreateLogMessage(CreateStringBuilderFromException(message));
                    // Fatal entries use their own fixed code, different from the error-level code
                    // above.
                    Utility.DataAccessInterface.WriteLog(LogLevel.Fatal, log, -2138504766);
                }
            }
            catch { }
        }

        /// <summary>重大なエラー発生をログへ出力する。ログIDは<c>-2138504766</c>となる。</summary>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        public virtual void FatalLog(object message)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log = CreateLogMessage(message);
                    // As with ErrorLogI(int, object), an Exception passed as object is written
                    // through its ToString only.
                    Utility.DataAccessInterface.WriteLog(LogLevel.Fatal, log, -2138504766);
                }
            }
            catch { }
        }

        /// <summary>重大なエラー発生をログへ出力する。ログIDは<c>-2138504766</c>となる。</summary>
        /// <param name="format"><paramref name="error"/>の書式。</param>
        /// <param name="error">ログ出力するエラー。</param>
        public virtual void FatalLog(string format, Exception error)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log = CreateLogMessage(string.Format(format, CreateStringBuilderFromException(error)));
                    Utility.DataAccessInterface.WriteLog(LogLevel.Fatal, log, -2138504766);
                }
            }
            catch { }
        }

        /// <summary>重大なエラー発生をログへ出力する。ログIDは<c>-2138504766</c>となる。</summary>
        /// <param name="format"><paramref name="args"/>の書式。</param>
        /// <param name="args">ログ出力する連続事項。</param>
        public virtual void FatalLog(string format, params object[] args)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log;
                    if (args != null && args.Length > 0)
                        log = CreateLogMessage(string.Format(format, args));
                    else
                        log = CreateLogMessage(format);
                    Utility.DataAccessInterface.WriteLog(LogLevel.Fatal, log, -2138504766);
                }
            }
            catch { }
        }

        /// <summary>重大なエラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="message"/>のエラーID。</param>
        /// <param name="message">出力するエラー。</param>
        public virtual void FatalLog(uint code, Exception message)
        {
            // Same unchecked uint-to-int cast as the ErrorLog(uint, ...) overloads.
            FatalLogI((int)code, message);
        }

        /// <summary>重大なエラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="message"/>のエラーID。</param>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        public virtual void FatalLog(uint code, object message)
        {
            FatalLogI((int)code, message);
        }

        /// <summary>重大なエラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="error"/>のエラーID。</param>
        /// <param name="format"><paramref name="error"/>の書式。</param>
        /// <param name="error">ログ出力するエラー。</param>
        public virtual void FatalLog(uint code, string format, Exception error)
        {
            FatalLogI((int)code, format, error);
        }

        /// <summary>重大なエラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="format"/>のエラーID。</param>
        /// <param name="format"><paramref name="args"/>の書式。</param>
        /// <param name="args">ログ出力する連続事項。</param>
        public virtual void FatalLog(uint code, string format, params object[] args)
        {
            FatalLogI((int)code, format, args);
        }

        /// <summary>重大なエラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="message"/>のエラーID。</param>
        /// <param name="message">出力するエラー。</param>
        public virtual void FatalLogI(int code, Exception message)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log = CreateLogMessage(CreateStringBuilderFromException(message));
                    // Like ErrorLogI, the FatalLogI overloads keep the caller's code unchanged.
                    Utility.DataAccessInterface.WriteLog(LogLevel.Fatal, log, code);
                }
            }
            catch { }
        }

        /// <summary>重大なエラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="message"/>のエラーID。</param>
        /// <param name="message"><see cref="CreateLogMessage(object)"/>に読み込ませる文字列</param>
        public virtual void FatalLogI(int code, object message)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log = CreateLogMessage(message);
                    Utility.DataAccessInterface.WriteLog(LogLevel.Fatal, log, code);
                }
            }
            catch { }
        }

        /// <summary>重大なエラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="error"/>のエラーID。</param>
        /// <param name="format"><paramref name="error"/>の書式。</param>
        /// <param name="error">ログ出力するエラー。</param>
        public virtual void FatalLogI(int code, string format, Exception error)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log = CreateLogMessage(string.Format(format, CreateStringBuilderFromException(error)));
                    Utility.DataAccessInterface.WriteLog(LogLevel.Fatal, log, code);
                }
            }
            catch { }
        }

        /// <summary>重大なエラー発生をログへ出力する。</summary>
        /// <param name="code"><paramref name="format"/>のエラーID。</param>
        /// <param name="format"><paramref name="args"/>の書式。</param>
        /// <param name="args">ログ出力する連続事項。</param>
        public virtual void FatalLogI(int code, string format, params object[] args)
        {
            try
            {
                if (Utility.DataAccessInterface != null)
                {
                    string log;
                    if (args != null && args.Length > 0)
                        log = CreateLogMessage(string.Format(format, args));
                    else
                        log = CreateLogMessage(format);
                    // Same literal-or-formatted rule, written at Fatal level with the caller's
                    // code.
                    Utility.DataAccessInterface.WriteLog(LogLevel.Fatal, log, code);
                }
            }
            catch { }
        }

        /// <summary>引数のオブジェクトをファイルに保存する。</summary>
        /// <param name="fileName">保存するファイルのパス。</param>
        /// <param name="item">XMLファイルに保存するオブジェクト。</param>
        /// <returns>保存結果。アクション実行中でなければ失敗。</returns>
        public virtual ResultModel SaveXmlEx(string fileName, object item)
        {
            // Outside a run no file is touched and ResultModel(false) is returned, which carries
            // no exception.
            if (Running)
            {
                ResultModel result;
                try
                {
                    // The serializer is built from item's runtime type, so an object of a derived
                    // type is written as that type. A null item throws here and comes back as a
                    // failed result through the catch.
                    var serializer = new XmlSerializer(item.GetType());
                    // FileMode.Create replaces any existing file at this path.
                    using (var ins = File.Open(fileName, FileMode.Create))
                    {
                        // Text is written as UTF-8 without a byte-order mark, through the shared
                        // m_defaultEncoding.
                        using (var writer = new StreamWriter(ins, m_defaultEncoding))
                        {
                            serializer.Serialize(writer, item);
                            // Flush pushes the serialized text into the file stream before the
                            // writer and the stream are disposed.
                            writer.Flush();
                        }
                    }
                    // Success is recorded only after both using blocks have closed the writer and
                    // the file.
                    result = new ResultModel(true);
                }
                catch (Exception ex)
                {
                    // Any failure, whether from the serializer, the file system or the writer, is
                    // returned inside the result instead of being thrown.
                    result = new ResultModel(ex);
                }
                return result;
            }
            else
                return new ResultModel(false);
        }

        /// <summary>引数にあるファイルから読み込んだ指定型のオブジェクトを返す。</summary>
        /// <param name="fileName">読み込むファイルの名称。</param>
        /// <returns>ファイルから読み込んだオブジェクト</returns>
        public virtual ResultModel<T> LoadXmlEx<T>(string fileName)
        {
            // Reading also requires Running; outside a run the file is skipped and the method
            // falls through to ResultModel<T>(false) at the end.
            if (Running)
                try
                {
                    // The requested type T, not the file's content, decides the serializer. The
                    // file's root must match T, or Deserialize throws and a failed result is
                    // returned.
                    var serializer = new XmlSerializer(typeof(T));
                    using (var ins = File.Open(fileName, FileMode.Open, FileAccess.Read))
                    {
                        // XmlTextReader wraps the stream directly, so the file's declared
                        // encoding, or UTF-8 by default, decides how it is decoded.
                        using (var reader = new XmlTextReader(ins))
                        {
                            // DTD processing is prohibited, so a file containing a DTD raises an
                            // XmlException while reading, which becomes a failed result.
                            reader.DtdProcessing = DtdProcessing.Prohibit;
                            var t = (T)serializer.Deserialize(reader);
                            // Returning from inside the using blocks still disposes the reader and
                            // the stream.
                            return new ResultModel<T>(t);
                        }
                    }
                }
                catch (Exception ex)
                {
                    return new ResultModel<T>(ex);
                }
            // Reached only when not Running, since both paths inside the try block return.
            return new ResultModel<T>(false);
        }

        /// <summary>追加データを一時データファイルへ書き込みます。</summary>
        /// <returns>成功すれば<c>true</c>、失敗すれば<c>false</c></returns>
        public virtual ResultModel WriteTemporaryData()
        {

            //一時データ保存が必要な場合のみ処理
            if ((TemporaryDataType != TemporaryDataTypeEnum.NONE) && TemporaryDataId != null)
            {

                // The plugin temp folder is created on demand, so the first write succeeds even if
                // the folder does not exist yet.
                string path = GlobalData.PluginTempDir;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // The file is named by TemporaryDataId alone, so two actions with the same id read
                // and write the same file.
                string fileName = System.IO.Path.Combine(path, TemporaryDataId);
                switch (TemporaryDataType)
                {
                    // The XML case goes through SaveXmlEx and so only writes while Running; the
                    // TEXT and BINARY cases below write regardless of Running.
                    case TemporaryDataTypeEnum.XML: return SaveXmlEx(fileName, TemporaryXmlData);
                    case TemporaryDataTypeEnum.TEXT:
                        string s = TemporaryTextData;
                        try
                        {
                            // A null text is stored as an empty file, so a later read gives an
                            // empty string rather than null.
                            if (s == null)
                            {
                                s = "";
                            }
                            // WriteAllText replaces the whole file each time and, by default,
                            // writes UTF-8 without a byte-order mark.
                            System.IO.File.WriteAllText(fileName, s);
                            return new ResultModel(true);
                        }
                        catch (Exception e)
                        {
                            return new ResultModel(e);
                        }
                    case TemporaryDataTypeEnum.BINARY:
                        byte[] b = TemporaryBinData;
                        try
                        {
                            // A null byte array makes WriteAllBytes throw ArgumentNullException,
                            // which is returned as a failed result.
                            System.IO.File.WriteAllBytes(fileName, b);
                            return new ResultModel(true);
                        }
                        catch (Exception e)
                        {
                            return new ResultModel(e);
                        }
                    default:
                        return new ResultModel(false);
                }
            }
            else
            {
                // Returned when no storage type is declared or no id has been assigned.
                return new ResultModel(false);
            }
        }

        /// <summary>接頭辞<c>Controller/</c>と接尾辞<c>/ItemName/PropertyName</c>を含めた引数の値を分けて返すメソッド。</summary>
        /// <param name="input">分割元の値。</param>
        /// <param name="canBeController">false：区切り文字がなければ第1戻り値にトリガー設定のコントローラ名、第2戻り値に<paramref name="input"/>が入ります。
        /// true：区切り文字がなければ第1戻り値に<paramref name="input"/>、第2戻り値にnullが入ります。
        /// いずれも区切り文字の前が空であればトリガー設定のコントローラ名が使用されます。
        /// </param>
        /// <returns>コントローラ名と残りの部分。<paramref name="input"/>が<c>null</c>の場合は<c>null</c>。</returns>
        public virtual Tuple<string, string> SplitControllerItem(string input, bool canBeController = false)
        {
            if (input == null) return null;
            if (canBeController)
            {
                // In this mode a string without the delimiter is treated as a controller name, so
                // "Robot1" gives ("Robot1", null).
                if (input.Contains(TriggerConstants.CHAR_DELIMITER))
                {
                    string[] items=input.SafeSplit(TriggerConstants.CHAR_DELIMITER);
                    string controller;
                    // An empty or blank piece before the delimiter falls back to the controller
                    // set in TriggerConfig.
                    if(items[0].IsNullOrWhiteSpace())
                    {
                        controller = TriggerConfig[TriggerConstants._CONFIG_CONTROLLER];
                    }
                    else
                    {
                        controller=items[0];
                    }
                    // Only the first two elements of the split are read, so any text the split
                    // places beyond the second element is not returned.
                    string item=items[1];
                    return new Tuple<string, string>(controller, item);
                }
                else
                {
                    return new Tuple<string, string>(input, null);
                }
            }
            else
            {
                // In the default mode a string without the delimiter is an item on the trigger's
                // controller: "Item1" gives (configured controller, "Item1").
                string[] items = input.SafeSplit(TriggerConstants.CHAR_DELIMITER);
                if (items.Length == 1)
                {
                    return new Tuple<string,string>(TriggerConfig[TriggerConstants._CONFIG_CONTROLLER], items[0]);
                }
                else
                {
                    string controller;
                    if (items[0].IsNullOrWhiteSpace())
                    {
                        controller = TriggerConfig[TriggerConstants._CONFIG_CONTROLLER];
                    }
                    else
                    {
                        // With a delimiter, the leading piece is the controller and the second is
                        // the item; a blank leading piece again means the configured controller.
                        controller = items[0];
                    }
                    string item = items[1];
                    return new Tuple<string, string>(controller, item);
                }
            }
        }



        /// <summary>一時データファイルから追加データを読み込みます。</summary>
        public virtual void ReadTemoraryData()
        {
            //一時データ取得が必要な場合のみ処理
            if (TemporaryDataType != TemporaryDataTypeEnum.NONE && TemporaryDataId != null)
            {
                // When PluginTempDir is null the file step is skipped, and the switch below only
                // fills in empty defaults.
                if (GlobalData.PluginTempDir != null)
                {
                    ResultModel<TreeCollection<string>> result;
                    string filename = System.IO.Path.Combine(GlobalData.PluginTempDir, TemporaryDataId);
                    TemporaryDataTypeEnum dataType = TemporaryDataType;
                    
                    switch (dataType)
                    {
                        case TemporaryDataTypeEnum.XML:
                            // LoadXmlEx returns a failed result when not Running or when the file
                            // is missing or unreadable. Whatever Data that result holds is
                            // assigned, so the XML slot is overwritten even on failure.
                            result = LoadXmlEx<TreeCollection<string>>(filename);
                            TemporaryXmlData = result.Data;
                            return;

                        case TemporaryDataTypeEnum.TEXT:
                            // A missing file leaves TemporaryTextData as it was; a file that
                            // exists but cannot be read resets it to null.
                            if (filename != null && System.IO.File.Exists(filename))
                            {
                                try
                                {
                                    // ReadAllText detects a byte-order mark and otherwise reads
                                    // UTF-8, which matches how WriteTemporaryData writes text.
                                    TemporaryTextData = System.IO.File.ReadAllText(filename);
                                }
                                catch
                                {
                                    TemporaryTextData = null;
                                }
                            }
                            return;
                        case TemporaryDataTypeEnum.BINARY:
                            // Same rule for binary data: a missing file keeps the current bytes,
                            // and a read error clears them to null.
                            if (filename != null && System.IO.File.Exists(filename))
                            {
                                try
                                {
                                    TemporaryBinData = System.IO.File.ReadAllBytes(filename);
                                }
                                catch 
                                {
                                    TemporaryBinData = null;
                                }
                            }
                            return;
                        default:
                            return;
                    }
                }

                // This switch runs only when PluginTempDir is null, because every case of the
                // switch above returns.
                switch (TemporaryDataType)
                {
                    // Binary data is left as is, which may be null.
                    case TemporaryDataTypeEnum.BINARY:
                        return;
                    case TemporaryDataTypeEnum.XML:
                        // The XML and text slots get empty defaults only if they are still null,
                        // so values already set survive.
                        if (TemporaryXmlData == null)
                        { 
                            TemporaryXmlData = new TreeCollection<string>(); 
                        }
                        return;
                    case TemporaryDataTypeEnum.TEXT:
                        if (TemporaryTextData == null)
                        {
                            TemporaryTextData = string.Empty;
                        }
                        return;
                        
                }

            }
        }

        /// <summary>例外のメッセージとスタックトレースを文字列にする。</summary>
        /// <param name="ex">値を取り出す対象の例外。</param>
        /// <returns>取り出した文字列。　<paramref name="ex"/>が<c>null</c>のときは<c>string.Empty</c>。</returns>
        public string CreateStringFromException(Exception ex)
        {
            // Wraps the builder version; a null exception gives an empty string.
            StringBuilder builder = CreateStringBuilderFromException(ex);
            return builder.ToString();
        }

        /// <summary>例外のメッセージとスタックトレースを<see cref="StringBuilder"/>にする。</summary>
        /// <param name="ex">値を取り出す対象の例外。</param>
        /// <returns>メッセージとスタックトレースを格納したStringBuilder。</returns>
        public StringBuilder CreateStringBuilderFromException(Exception ex)
        {
            StringBuilder builder = new StringBuilder();
            if (ex != null)
            {
                // The message is written on its own line, followed by ex.ToString(), which itself
                // includes the type, message and stack trace, so the message text appears twice.
                builder.AppendLine(ex.Message).Append(ex.ToString());
            }
            return builder;
        }

        /// <summary>CommonConnectionSettingで使用している<see cref="CommonConnectionStringInfo"/>型を<see cref="GlobalData.CommonConnectionSetting"/>から取得します。</summary>
        /// <param name="key">取得キー。</param>
        /// <returns>見つかったCommonConnectionStringInfo型。</returns>
        public CommonConnectionStringInfo GetCommonConnectionStringInfo(string key)
        {
            // A null key returns null before the dictionary is touched.
            if (key == null) { return null; }
            CommonConnectionStringInfo output;
            // The key is upper-cased with ToUpper (current culture) before the lookup, so "db1"
            // and "DB1" reach the same entry. A null CommonConnectionSetting also yields null.
            if (GlobalData.CommonConnectionSetting != null && GlobalData.CommonConnectionSetting.TryGetValue(key.ToUpper(), out output))
            {
                return output;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// データ配列の各要素を、書式が指定されていれば書式に従って、指定されていなければそのまま文字列にして返す。
        /// </summary>
        /// <param name="data">編集元データ。</param>
        /// <param name="format">print構文タイプの整形式。(<![CDATA["整数:書式"]]>)</param>
        /// <returns>整形された文字列のリスト。</returns>
        protected List<string> FormatForAll(object data, string format)
        {
            // A list is always returned, never null; a null or empty input gives an empty list.
            List<string> colFormatted = new List<string>();
            List<object> dataList = Utility.ObjectToObjectList(data);
            if (!CommonUtils.IsListNullOrEmpty(dataList))
            {
                foreach (object col in dataList)
                {
                    // Formatting applies only to non-null elements when a non-blank format is
                    // given. Null elements are kept as null entries, so the output has one entry
                    // per input element.
                    if (col != null && !string.IsNullOrWhiteSpace(format))
                    {
                        // The format string is rebuilt for each element. With format "8:F2" and
                        // value 3.14159, the entry becomes "    3.14", right-aligned in 8
                        // characters, in a culture that uses a period.
                        string fString = CreateFormatString(format);
                        colFormatted.Add(string.Format(fString, col));
                    }
                    else
                    {
                        // Without a format, the element's own ToString is used under the current
                        // culture.
                        colFormatted.Add(col != null ? col.ToString() : null);
                    }
                }
            }
            // Entries keep the order in which ObjectToObjectList returned the elements.
            return colFormatted;
        }

        /// <summary>最初の<c>:</c>で幅と書式に分け、<see cref="string.Format(string, object)"/>用の書式文字列を作る。</summary>
        /// <param name="src">C++/C#/Javaと同じ書式。(<![CDATA["整数:書式"]]>)</param>
        private string CreateFormatString(string src)
        {
            // Splitting into at most two parts means only the first colon separates width from
            // format: "5:HH:mm" gives width "5" and format "HH:mm".
            string[] format = src.Split(new char[] { ':' }, 2);
            int ix;
            // The width branch is taken only when there is a colon and the text before it parses
            // as an int, as in "-6:D3".
            if (format.Length > 1 && int.TryParse(format[0], out ix))
            {
                if (format[0].IsNullOrWhiteSpace() && format[1].IsNullOrWhiteSpace())
                {
                    return "{0}";
                }
                if (format[0].IsNullOrWhiteSpace())
                {
                    return "{0:" + format[1] + "}";
                }
                if (format[1].IsNullOrWhiteSpace())
                {
                    // An empty format after the colon, as in "-6:", yields "{0,-6}", a
                    // left-aligned field of 6 characters.
                    return "{0," + format[0] + "}";
                }
                else
                {
                    // With both parts present, "5:HH:mm" yields "{0,5:HH:mm}".
                    return "{0," + format[0] + ":" + format[1] + "}";
                }
            }
            // No colon, or a non-integer before the colon, means the whole text is used as the
            // format: "F2" gives "{0:F2}".
            return "{0:" + src + "}";

        }

        /// <summary>
        /// 渡された接続名にマッチする接続情報の値を取得する。
        /// </summary>
        /// <param name="type">可能な接続先型名の文字列。</param>
        /// <param name="name">可能な接続先型で登録した接続名の一つ。</param>
        /// <param name="key">さがす値。</param>
        /// <returns>見つかった文字列</returns>
        protected string GetCommonSetting(string type, string name, string key)
        {
            // Requires the data-access interface to be set, since the call is made on DataAccess
            // directly.
            return DataAccess.GetCommonSetting(type, name, key);
        }

        /// <summary>
        /// エディションがIoT取集サーバを使用する調整版であればtrueを返す。
        /// CaoConstants.IsIoTDataServerEditionと同値
        /// </summary>
        public static bool IsIoTDataServerEdition
        {
            // Reads GlobalData on every access; nothing is cached here.
            get { return GlobalData.IsIoTDataServerEdition; }
        }
        /// <summary>
        /// Backing field for AutoRelease, true for each new instance.
        /// </summary>
        private bool m_autoRelease = true;
        /// <summary>
        /// UTF-8 without a byte-order mark, shared by all instances for SaveXmlEx.
        /// </summary>
        private static Encoding m_defaultEncoding = new UTF8Encoding(false);
        /// <summary>
        /// One static map from TriggerId to bag, shared by all instances, read by Bag and cleared
        /// per key by RemoveBag. ConcurrentDictionary lets runs on several threads use it at once.
        /// </summary>
        private static ConcurrentDictionary<string, BagModel> m_dict = new ConcurrentDictionary<string, BagModel>();
    }
}
