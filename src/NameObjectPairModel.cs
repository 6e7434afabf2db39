namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// 名称と値のペアモデルクラス。
    /// </summary>
    class NameObjectPairModel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NameObjectPairModel()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="obj">オブジェクト</param>
        public NameObjectPairModel(string name, object obj)
        {
            this.Name = name;
            this.Obj = obj;
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Dataにあたるオブジェクト
        /// </summary>
        public object Obj { get; set; }

        /// <summary>
        /// Nameを返却する
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the name, so lists and combo boxes show it.
            return Name;
        }
    }
}
