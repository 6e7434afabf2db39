using System;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// Itemのプロパティ名の定義
    /// </summary>
    public static class ItemProperties
    {
        /// <summary>
        /// インデックス
        /// </summary>
        public static readonly string Index = "Index";

        /// <summary>
        /// 名称
        /// </summary>
        public static readonly string Name = "Name";

        /// <summary>
        /// 説明
        /// </summary>
        public static readonly string Description = "Description";

        /// <summary>
        /// アイテムの属性
        /// </summary>
        public static readonly string Attribute = "Attribute";

        /// <summary>
        /// リンク先アイテム
        /// </summary>
        public static readonly string LinkItem = "LinkItem";

        /// <summary>
        /// アクティベーション
        /// </summary>
        public static readonly string Activation = "Activation";

        /// <summary>
        /// リンク先アクティベーション
        /// </summary>
        public static readonly string LinkActivation = "LinkActivation";
		
        /// <summary>
        /// 状態
        /// </summary>
        public static readonly string State = "State";
		
        /// <summary>
        /// 値
        /// </summary>
        public static readonly string Value = "Value";
		
        /// <summary>
        /// 前回の値
        /// </summary>
        public static readonly string PrevValue = "PrevValue";
		
        /// <summary>
        /// 日時
        /// </summary>
        public static readonly string DateTime = "DateTime";
		
        /// <summary>
        /// マイクロ秒
        /// </summary>
        public static readonly string Microsecond = "Microsecond";
		
        /// <summary>
        /// ユーザ保存用領域
        /// </summary>
        public static readonly string Tag = "Tag";
		
        /// <summary>
        /// IDプロパティ
        /// </summary>
        public static readonly string ID = "ID";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData0 = "SettingData0";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData1 = "SettingData1";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData2 = "SettingData2";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData3 = "SettingData3";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData4 = "SettingData4";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData5 = "SettingData5";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData6 = "SettingData6";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData7 = "SettingData7";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData8 = "SettingData8";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData9 = "SettingData9";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData10 = "SettingData10";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData11 = "SettingData11";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData12 = "SettingData12";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData13 = "SettingData13";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData14 = "SettingData14";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData15 = "SettingData15";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData16 = "SettingData16";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData17 = "SettingData17";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData18 = "SettingData18";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData19 = "SettingData19";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData20 = "SettingData20";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData21 = "SettingData21";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData22 = "SettingData22";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData23 = "SettingData23";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData24 = "SettingData24";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData25 = "SettingData25";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData26 = "SettingData26";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData27 = "SettingData27";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData28 = "SettingData28";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData29 = "SettingData29";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData30 = "SettingData30";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData31 = "SettingData31";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData32 = "SettingData32";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData33 = "SettingData33";
		
        /// <summary>
        /// Item毎に異なる値
        /// </summary>
        public static readonly string SettingData34 = "SettingData34";

    }
}
