/*
 * Base for every message sent over the local socket. Each concrete subclass carries a
 * CommandIDAttribute. The first construction or receive builds, by reflection over this assembly,
 * a map from command ID to type. SendModel writes a frame of SOH, a 4-byte command ID, a 4-byte
 * serial number, the body produced by GetObjectData and the serializer, and then EOT. ReceiveModel
 * reads that frame, creates the type named by the ID and passes the decoded body to SetObjectData.
 * Subclasses choose the serializer through CreateSerializer, and IsValidValueType checks that a
 * value uses only types the serializer can carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Reflection;
using System.IO;
using ORiN2.CAO.Provider.Utility;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// LocalSocket通信に使用するモデルの基底クラス
    /// </summary>
    public abstract class BaseModel
    {
        // CommandID
        static Dictionary<int, Type> _commandList = null;
        // 通信シリアル
        internal int CommunicationSerialNumber
        {
            // Written into the frame after the command ID and restored on receive. The model
            // itself does not interpret it.
            get;
            set;
        }
        // CommandIDを取得する
        private static int GetCommandId(Type t)
        {
            // inherit is false, so only an attribute placed on the type itself counts. A subclass
            // such as ExecuteExResponseModel needs its own attribute.
            var atts = t.GetCustomAttributes(typeof(CommandIDAttribute), false);
            if (atts == null)
            {
                throw new ArgumentException();
            }

            foreach (var att in atts)
            {
                if (att is CommandIDAttribute)
                {
                    return ((CommandIDAttribute)att).CommandID;
                }
            }
            // Reached when a type has no CommandIDAttribute. Init then throws for the whole
            // assembly.
            throw new ArgumentException();
        }
        // CommandIDを取得する
        private static int GetCommandId(BaseModel model)
        {
            return GetCommandId(model.GetType());
        }
        // 初期化
        private static void Init()
        {
            // The lock makes concurrent first calls build the map only once. Later calls return at
            // the null check.
            lock (typeof(BaseModel))
            {
                if (_commandList != null)
                {
                    return;
                }
                _commandList = new Dictionary<int, Type>();
                // リフレクションでモデル登録用辞書情報を作成する
                var types = Assembly.GetExecutingAssembly().GetTypes();
                foreach (Type t in types)
                {
                    // Every non-abstract subclass, including ones that are never sent, must have a
                    // distinct command ID.
                    if (t.IsAbstract == false && t.IsSubclassOf(typeof(BaseModel)))
                    {
                        int id = GetCommandId(t);
                        if (_commandList.ContainsKey(id))
                        {
                            // Two types with the same ID make Init throw, so duplicates show up on
                            // first use.
                            throw new ArgumentException();
                        }
                        _commandList[id] = t;
                    }
                }
            }
        }

        // 具象クラスの返却オブジェクトの取得
        internal abstract Object GetObjectData();
        // 具象クラスのオブジェクトのセット
        internal abstract void SetObjectData(Object objData);


        #region シリアライザ
        /// <summary>
        /// 既定のシリアライザです。
        /// </summary>
        protected class DefaultSerializer : ISerializer
        {
            /// <summary>
            /// シリアライズ実行
            /// </summary>
            /// <param name="st">出力ストリーム</param>
            /// <param name="obj">シリアライズ対象オブジェクト</param>
            public void Serialize(Stream st, object obj)
            {
                VariantDeserializer.Serialize(st, obj);
            }
            /// <summary>
            /// デシリアライズ実行
            /// </summary>
            /// <param name="st">入力ストリーム</param>
            /// <returns>デシリアライズされたオブジェクト</returns>
            public object Deserialize(Stream st)
            {
                return VariantDeserializer.Deserialize(st);
            }

            /// <summary>
            /// 多次元配列対応可能なシリアライザか
            /// </summary>
            /// <returns>対応可能ならtrueを返す。</returns>
            public bool IsMultiRankSuport()
            {
                return false;
            }
        }

        /// <summary>
        /// 多次元の配列対応したシリアライザです。
        /// </summary>
        protected class MultiRankArraySerializer : ISerializer
        {
            /// <summary>
            /// シリアライズ実行
            /// </summary>
            /// <param name="st">出力ストリーム</param>
            /// <param name="obj">シリアライズ対象オブジェクト</param>
            public void Serialize(Stream st, object obj)
            {
                VariantDeserializerEx.Serialize(st, obj);
            }
            /// <summary>
            /// デシリアライズ実行
            /// </summary>
            /// <param name="st">入力ストリーム</param>
            /// <returns>デシリアライズされたオブジェクト</returns>
            public object Deserialize(Stream st)
            {
                return VariantDeserializerEx.Deserialize(st);
            }
            /// <summary>
            /// 多次元配列対応可能なシリアライザか
            /// </summary>
            /// <returns>対応可能ならtrueを返す。</returns>
            public bool IsMultiRankSuport()
            {
                return true;
            }
        }

        /// <summary>
        /// シリアライザのインタフェース
        /// </summary>
        protected interface ISerializer
        {
            /// <summary>
            /// シリアライズ実行
            /// </summary>
            /// <param name="st">出力ストリーム</param>
            /// <param name="obj">シリアライズ対象オブジェクト</param>
            void Serialize(Stream st, object obj);
            /// <summary>
            /// デシリアライズ実行
            /// </summary>
            /// <param name="st">入力ストリーム</param>
            /// <returns>デシリアライズされたオブジェクト</returns>
            object Deserialize(Stream st);
            /// <summary>
            /// 多次元配列対応可能なシリアライザか
            /// </summary>
            /// <returns>対応可能ならtrueを返す。</returns>
            bool IsMultiRankSuport();
        }

        /// <summary>
        /// シリアライザを作成する
        /// </summary>
        /// <returns>シリアライザ</returns>
        protected virtual ISerializer CreateSerializer()
        {
            // Called from the BaseModel constructor before a subclass constructor body runs, so an
            // override must not depend on fields that the subclass constructor sets.
            return new DefaultSerializer();
        }
        #endregion

        #region プロトコル先頭、終端
        internal const byte SOH = 1; // TCP/IPプロトコルの先頭に付加するバイト値
        internal const byte EOT = 4; // TCP/IPプロトコルの終端に付加するバイト値
        #endregion

        /// <summary>
        /// シリアライザのインタンス
        /// </summary>
        ISerializer _serializer;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BaseModel()
        {
            Init();
            // The serializer is fixed for each instance. It decides how this model's body is
            // written and read, and whether IsValidValueType accepts multi-rank arrays.
            _serializer = CreateSerializer();
        }

        #region IO
        // シリアライズ
        private void Serialize(Stream st, Object obj)
        {
            _serializer.Serialize(st, obj);
        }

        // デシリアライズ
        private Object Deserialize(Stream st)
        {
            return _serializer.Deserialize(st);
        }
        // モデルをIOにそうしんする
        public void SendModel(Stream st)
        {
            // SOH
            st.Write(new byte[] { SOH }, 0, 1);
            // COMMAND
            st.Write(BitConverter.GetBytes(GetCommandId(this)), 0, 4);
            // 通信シリアル
            st.Write(BitConverter.GetBytes(CommunicationSerialNumber), 0, 4);
            // データ本体
            Serialize(st, GetObjectData());
            // EOT
            st.Write(new byte[] { EOT }, 0, 1);
            // Flush
            st.Flush();
        }

        // IOを指定したバイト数で読み込む 通信用
        private static byte[] Read(Stream st, int len)
        {
            byte[] data = new byte[len];
            // Stream.Read may return fewer bytes than asked for, so this loops until len bytes are
            // in. A read of 0 means the stream ended mid-frame and is reported as
            // IndexOutOfRangeException.
            for (int i = 0; i < len;)
            {
                int read = st.Read(data, i, len - i);
                if (read == 0)
                {
                    throw new IndexOutOfRangeException();
                }
                i += read;
            }
            return data;
        }

        // モデルをIOから受け取る
        public static BaseModel ReceiveModel(Stream st)
        {
            // Needed here too, because a receive can happen before any model has been constructed.
            Init();
            // SOH
            int s = st.ReadByte();
            // The first byte is read with the stream's existing timeout. A result of -1 means the
            // peer closed the stream between frames.
            switch (s)
            {
                case SOH:
                    break;
                case -1:
                    throw new ConnectionClosedException();
                default:
                    throw new ArgumentException("Protocol error.");
            }
            // タイムアウト
            var orgTimeout = 0;
            // Once a frame has started, each later read must finish within 5000 ms. The earlier
            // timeout is put back after the EOT check.
            if (st.CanTimeout)
            {
                orgTimeout = st.ReadTimeout;
                st.ReadTimeout = 5000;
            }
            // モデル作成
            int id = BitConverter.ToInt32(Read(st, 4), 0);
            // An ID missing from the map makes the dictionary indexer throw KeyNotFoundException.
            // The created instance's serializer then decodes the body, so the ID also picks the
            // serializer.
            BaseModel m = Activator.CreateInstance(_commandList[id]) as BaseModel;
            if (m == null)
            {
                throw new ArgumentException("invalid command.");
            }
            // 通信シリアル取得
            m.CommunicationSerialNumber = BitConverter.ToInt32(Read(st, 4), 0);
            // データ本体
            m.SetObjectData(m.Deserialize(st));
            // EOT
            int eot = st.ReadByte();
            // The serializer reads the body by itself, so the next byte must be EOT. Any other
            // byte is rejected as a protocol error.
            if (eot != EOT)
            {
                throw new ArgumentException("Protocol error.");
            }
            // タイムアウト
            if (st.CanTimeout)
            {
                st.ReadTimeout = orgTimeout;
            }
            return m;
        }
        #endregion

        #region 型チェック
        // 配列の要素の型を取得する
        private static Type GetArrayType(object obj)
        {
            // Example: int[] and int[,] give int, List<string> gives string through its
            // IList<string> interface, and a non-generic ArrayList gives null.
            if (obj == null)
            {
                return null;
            }
            if (obj is Array)
            {
                // CYアレイ型
                return obj.GetType().GetElementType();
            }
            // ジェネリック型
            var types = obj.GetType().GetInterfaces();
            foreach (var type in types)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    // ジェネリック型
                    return type.GetGenericArguments()[0];
                }
            }
            return null;
        }
        // VARIANT型として規定された型かどうか
        private static bool IsSuportedType(Type t)
        {
            // Matches the exact runtime type, so an enum whose underlying type is listed is still
            // rejected.
            return SUPORTED_TYPE.Contains(t);
        }
        // VARIANT型として送受信できる型かどうか
        // タイプと値
        protected bool IsValidValueType(BaseModel model, object obj)
        {
            // model is the instance whose serializer will send the value, which can differ from
            // this one. ExecuteRequestModel passes its response model here.
            if (obj == null)
            {
                // 常にNULLが返却された場合null判定が出来ないので例外回避
                return true;
            }
            // アレイ
            if (obj is Array)
            {
                Array array = (Array)obj;
                // Example: an int[,] fails with DefaultSerializer but passes with
                // MultiRankArraySerializer.
                if ((model._serializer.IsMultiRankSuport() == false) && (array.Rank != 1))
                {
                    return false;
                }
                Type t = GetArrayType(obj);
                // Only object arrays are checked element by element, and nested object arrays are
                // walked recursively. A typed array is judged by its element type alone. Example:
                // object[]{1, "a"} passes, but an object[] holding a Guid fails.
                if (t == typeof(object))
                {
                    // objectアレイの場合は再帰でチェック
                    foreach (object tmp in array)
                    {
                        var result = IsValidValueType(model, tmp);
                        if (result == false)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return IsSuportedType(t);
                }
            }
            // ジェネリック
            if (obj is IList)
            {
                // Lists are not checked for rank. A List<object> is checked element by element,
                // another List<T> is judged by T, and a non-generic list fails because
                // GetArrayType returns null.
                Type t = GetArrayType(obj);
                if (t == typeof(object))
                {
                    // objectアレイの場合は再帰でチェック
                    foreach (object tmp in (IList)obj)
                    {
                        var result = model.IsValidValueType(model, tmp);
                        if (result == false)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return IsSuportedType(t);
                }
            }
            // Scalars are matched against SUPORTED_TYPE. DBNull.Value passes, and null was already
            // accepted above.
            return IsSuportedType(obj.GetType());
        }
        // サポートするデータタイプ
        static Type[] SUPORTED_TYPE = new Type[]{
                                        typeof(DBNull),
                                        typeof(Boolean),
                                        typeof(SByte),
                                        typeof(Int16),
                                        typeof(Int32),
                                        typeof(Int64),
                                        typeof(Byte),
                                        typeof(UInt16),
                                        typeof(UInt32),
                                        typeof(UInt64),
                                        typeof(Single),
                                        typeof(Double),
                                        typeof(Decimal),
                                        typeof(DateTime),
                                        typeof(String)
                                    };
        #endregion
    }
}
