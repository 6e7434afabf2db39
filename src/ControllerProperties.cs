using System;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// Controllerのプロパティ名の定義
    /// </summary>
    public static class ControllerProperties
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
        /// 状態
        /// </summary>
        public static readonly string State = "State";

        /// <summary>
        /// 要素数
        /// </summary>
        public static readonly string Count = "Count";

        /// <summary>
        /// スキャン時間
        /// </summary>
        public static readonly string ScanTimes0 = "ScanTimes0";

        /// <summary>
        /// スキャン時間（理論値）
        /// </summary>
        public static readonly string ScanTimes1 = "ScanTimes1";

        /// <summary>
        /// スキャン時間（最大値）
        /// </summary>
        public static readonly string ScanTimes2 = "ScanTimes2";

        /// <summary>
        /// ユーザ保存用領域
        /// </summary>
        public static readonly string Tag = "Tag";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData0 = "SettingData0";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData1 = "SettingData1";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData2 = "SettingData2";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData3 = "SettingData3";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData4 = "SettingData4";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData5 = "SettingData5";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData6 = "SettingData6";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData7 = "SettingData7";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData8 = "SettingData8";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData9 = "SettingData9";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData10 = "SettingData10";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData11 = "SettingData11";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData12 = "SettingData12";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData13 = "SettingData13";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData14 = "SettingData14";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData15 = "SettingData15";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData16 = "SettingData16";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData17 = "SettingData17";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData18 = "SettingData18";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData19 = "SettingData19";

        /// <summary>
        /// Controller毎に異なる値
        /// </summary>
        public static readonly string SettingData20 = "SettingData20";
    }
}
