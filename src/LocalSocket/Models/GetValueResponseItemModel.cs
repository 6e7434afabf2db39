/*
 * One result of a value read, made of the three request fields followed by a success flag, the
 * value and an HRESULT. The object array extends the base array, so the base class reads and
 * writes the first three elements and this class handles the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// 値取得のレスポンスを表す要素内の、個別パーツ情報取得結果を表すモデルです。
    /// </summary>
    public class GetValueResponseItemModel : GetValueRequestItemModel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GetValueResponseItemModel()
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="controllerName">対象コントローラ</param>
        /// <param name="itemName">対象アイテム</param>
        /// <param name="prop">プロパティ</param>
        /// <param name="isSuccess">異常終了時はfalse</param>
        /// <param name="value">取得結果</param>
        /// <param name="hresult">エラー情報</param>
        public GetValueResponseItemModel(string controllerName, string itemName, string prop, bool isSuccess, object value, int hresult)
            : base(controllerName, itemName, prop)
        {
            IsSuccess = isSuccess;
            Value = value;
            HResult = hresult;
        }
        /// <summary>
        /// 操作が正常に完了したか。
        /// 操作が異常に終了した場合はHResultプロパティにエラー情報が格納される。
        /// </summary>
        public Boolean IsSuccess
        {
            get;
            set;
        }
        /// <summary>
        /// 取得した値
        /// </summary>
        public Object Value
        {
            get;
            set;
        }
        /// <summary>
        /// 取得処理の結果を示すエラーコード。HRESULT 値。成功した場合は、0 が格納される。
        /// </summary>
        public Int32 HResult
        {
            get;
            set;
        }
        internal override int GetArgCount()
        {
            // 3 + 3 = 6 elements in total.
            return base.GetArgCount() + 3;
        }
        internal override object[] GetObjectData()
        {
            // Base fields come first so the element layout matches the indexes that SetObjectData
            // reads.
            var tmpList = new List<Object>(base.GetObjectData());
            tmpList.AddRange(new Object[]{
                IsSuccess,
                Value,
                HResult,
            });
            return tmpList.ToArray();
        }
        internal override void SetObjectData(object objData)
        {
            base.SetObjectData(objData);
            var items = objData as Object[];
            // Starts at 3, the base count: items[3] is IsSuccess, items[4] is Value and items[5]
            // is HResult. A null becomes false for IsSuccess and 0 for HResult through Convert.
            var index = base.GetArgCount();
            IsSuccess = Convert.ToBoolean(items[index]);
            index++;
            // The value is kept as received, with no conversion.
            Value = items[index];
            index++;
            HResult = Convert.ToInt32(items[index]);
        }
    }
}
