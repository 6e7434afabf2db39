/*
 * Holds the settings for a single item as plain fields behind get/set properties, and flattens
 * them into a positional object array through GetParameter. Enum-typed properties keep their
 * values in int fields and cast on every get and set, so the int form is what both field-based
 * runtime serialization and the parameter array carry. No setter validates, converts or checks one
 * setting against another. Flags and the values they enable are independent fields, and a value is
 * kept even while its flag is false.
 */
using System;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    /// <summary>
    /// アイテム実体クラス
    /// </summary>
    [Serializable]
    public class AddItemModel
    {
        #region フィールド群

        /// <summary>
        /// アイテム名
        /// </summary>
        private string _itemName;

        /// <summary>
        /// CAO変数の設定を行う
        /// </summary>
        private bool _caoVariableEnabled;

        /// <summary>
        /// CAO変数名
        /// </summary>
        private string _caoVariableName;

        /// <summary>
        /// CAO変数のオプション（VARTYPE_STRING時のみ文字列長）
        /// </summary>
        private string _caoVariableOption;

        /// <summary>
        /// CAO変数の親ノードの型
        /// </summary>
        private int _caoVariableParentType;

        /// <summary>
        /// CAO変数の親ノード名/マイポジション名/FA名
        /// </summary>
        private string _caoVariableParentName;

        /// <summary>
        /// アイテムの説明内容
        /// </summary>
        private string _description;

        /// <summary>
        /// 読み書き属性
        /// </summary>
        private int _readWriteAttribute;

        /// <summary>
        /// リンクアイテム設定
        /// </summary>
        private string _linkItemSetting;

        /// <summary>
        /// 初期値の設定を行う
        /// </summary>
        private bool _initializationExistance;

        /// <summary>
        /// 初期値
        /// </summary>
        private string _initializeValue;

        /// <summary>
        /// 初期値の変換先のデータ型
        /// </summary>
        private int _initializeType;

        /// <summary>
        /// EMPTY値の変換を行う
        /// </summary>
        private bool _useEmpty;

        /// <summary>
        /// Historyの操作を行う
        /// </summary>
        private bool _useHistory;

        /// <summary>
        /// アイテム値が変更したらタグログ出力する
        /// </summary>
        private bool _raiseOnChangeEvent;

        /// <summary>
        /// 通信確立後、強制リードする間隔
        /// </summary>
        private int _forceChange;

        /// <summary>
        /// デッドバンド
        /// </summary>
        private bool _deadband;

        /// <summary>
        /// デッドバンド判定対象の最小値
        /// </summary>
        private double _deadbandMin;

        /// <summary>
        /// デッドバンド判定対象の最大値
        /// </summary>
        private double _deadbandMax;

        /// <summary>
        /// 上下限値
        /// </summary>
        private bool _minmax;

        /// <summary>
        /// 上下限判定対象の最小値
        /// </summary>
        private double _minmaxMin;

        /// <summary>
        /// 上下限判定対象の最大値
        /// </summary>
        private double _minmaxMax;

        /// <summary>
        /// チャタリング防止
        /// </summary>
        private bool _chatteringEnabled;

        /// <summary>
        /// チャタリング防止値
        /// </summary>
        private int _chatteringValue;

        /// <summary>
        /// マスク
        /// </summary>
        private bool _maskingEnabled;

        /// <summary>
        /// マスク設定値
        /// </summary>
        private int _maskingValue;

        /// <summary>
        /// BCD->HEX許可
        /// </summary>
        private bool _bCDConversionEnabled;

        /// <summary>
        /// 演算子（メインアイテム用）
        /// </summary>
        private int _calculationOperator1;

        /// <summary>
        /// 演算値（メインアイテム用）
        /// </summary>
        private string _calculationValue1;

        /// <summary>
        /// 書き込みデータ型変換
        /// </summary>
        private bool _convertWriteDataTypeEnabled;

        /// <summary>
        /// 書き込み型変換タイプ
        /// </summary>
        private int _convertWriteDataType;

        /// <summary>
        /// 読み込みデータ型変換
        /// </summary>
        private bool _convertReadDataTypeEnabled;

        /// <summary>
        /// 読み込み型変換タイプ
        /// </summary>
        private int _convertReadDataType;

        /// <summary>
        /// 配列指定演算対象とする
        /// </summary>
        private bool _comparationInArrayEnabled;

        /// <summary>
        /// read専用にできるか
        /// </summary>
        private bool _extractLinking;

        /// <summary>
        /// アイテム無効状態にする
        /// </summary>
        private bool _deactivate;

        /// <summary>
        /// アイテムの型
        /// </summary>
        private int _itemType;

        /// <summary>
        /// リンクプロパティ番号
        /// </summary>
        private int _linkPropType;

        /// <summary>
        /// 演算子（ターゲットアイテム用）
        /// </summary>
        private int _calculationOperator2;

        /// <summary>
        /// 演算値（ターゲットアイテム用）
        /// </summary>
        private string _calculationValue2;

        #endregion

        #region プロパティ群

        /// <summary>
        /// アイテム名
        /// </summary>
        public string ItemName
        {
            // Stored as given with no trimming or check; null and empty both pass, and this value
            // is element 0 of the GetParameter array.
            get
            {
                return _itemName;
            }
            set
            {
                _itemName = value;
            }
        }

        /// <summary>
        /// CAO変数の設定を行う
        /// </summary>
        public bool CaoVariableEnabled
        {
            // Only a flag; the name, option and parent settings below are held whether it is true
            // or false, and all of them appear in the parameter array either way.
            get
            {
                return _caoVariableEnabled;
            }
            set
            {
                _caoVariableEnabled = value;
            }
        }

        /// <summary>
        /// CAO変数名
        /// </summary>
        public string CaoVariableName
        {
            // Stored verbatim at index 2; nothing here checks that it is non-empty when
            // CaoVariableEnabled is true.
            get
            {
                return _caoVariableName;
            }
            set
            {
                _caoVariableName = value;
            }
        }

        /// <summary>
        /// CAO変数のオプション（VARTYPE_STRING時のみ文字列長）
        /// </summary>
        public string CaoVariableOption
        {
            // Kept as a string rather than a number, so a length such as "20" is not parsed or
            // range-checked here; whatever text is set is passed on unchanged.
            get
            {
                return _caoVariableOption;
            }
            set
            {
                _caoVariableOption = value;
            }
        }

        /// <summary>
        /// CAO変数の親ノードの型
        /// </summary>
        public CaoVariableParentType CaoVariableParentType
        {
            // The cast back to the enum does not check that the stored number is a defined member,
            // so any int round-trips unchanged; an instance whose property was never set returns
            // the enum value whose underlying number is 0.
            get
            {
                return (CaoVariableParentType)_caoVariableParentType;
            }
            // Only the underlying int is stored, which is why GetParameter places a boxed int, not
            // an enum value, at index 4.
            set
            {
                _caoVariableParentType = (int)value;
            }
        }

        /// <summary>
        /// CAO変数の親ノード名/マイポジション名/FA名
        /// </summary>
        public string CaoVariableParentName
        {
            get
            {
                return _caoVariableParentName;
            }
            set
            {
                _caoVariableParentName = value;
            }
        }

        /// <summary>
        /// アイテムの説明内容
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// 読み書き属性
        /// </summary>
        public ReadWriteAttribute ReadWriteAttribute
        {
            // Same int-backed pattern as the parent type; the value sits at index 7 of the
            // parameter array as a number.
            get
            {
                return (ReadWriteAttribute)_readWriteAttribute;
            }
            set
            {
                _readWriteAttribute = (int)value;
            }
        }

        /// <summary>
        /// リンクアイテム設定
        /// </summary>
        public string LinkItemSetting
        {
            // Free text with no parsing when set; it appears at index 8.
            get
            {
                return _linkItemSetting;
            }
            set
            {
                _linkItemSetting = value;
            }
        }

        /// <summary>
        /// 初期値の設定を行う
        /// </summary>
        public bool InitializationExistance
        {
            // Enabling flag for the two initial-value settings that follow; turning it off does
            // not clear InitializeValue or InitializeType.
            get
            {
                return _initializationExistance;
            }
            set
            {
                _initializationExistance = value;
            }
        }

        /// <summary>
        /// 初期値
        /// </summary>
        public string InitializeValue
        {
            // The initial value stays a string here; no conversion to InitializeType happens in
            // this class, so a value that cannot be parsed is still accepted.
            get
            {
                return _initializeValue;
            }
            set
            {
                _initializeValue = value;
            }
        }

        /// <summary>
        /// 初期値の変換先のデータ型
        /// </summary>
        public VariantType InitializeType
        {
            get
            {
                return (VariantType)_initializeType;
            }
            // Setting this does not re-check or convert InitializeValue; the two are stored
            // independently, at indices 10 and 11.
            set
            {
                _initializeType = (int)value;
            }
        }

        /// <summary>
        /// EMPTY値の変換を行う
        /// </summary>
        public bool UseEmpty
        {
            // The independent flags from here to RaiseOnChangeEvent go out at indices 12, 13 and
            // 14.
            get
            {
                return _useEmpty;
            }
            set
            {
                _useEmpty = value;
            }
        }

        /// <summary>
        /// Historyの操作を行う
        /// </summary>
        public bool UseHistory
        {
            get
            {
                return _useHistory;
            }
            set
            {
                _useHistory = value;
            }
        }

        /// <summary>
        /// アイテム値が変更したらタグログ出力する
        /// </summary>
        public bool RaiseOnChangeEvent
        {
            get
            {
                return _raiseOnChangeEvent;
            }
            set
            {
                _raiseOnChangeEvent = value;
            }
        }

        /// <summary>
        /// 通信確立後、強制リードする間隔
        /// </summary>
        public ForceChangeType ForceChange
        {
            // Int-backed like the other enum properties; the stored number lands at index 15.
            get
            {
                return (ForceChangeType)_forceChange;
            }
            set
            {
                _forceChange = (int)value;
            }
        }

        /// <summary>
        /// デッドバンド
        /// </summary>
        public bool Deadband
        {
            // Flag for the deadband range; DeadbandMin and DeadbandMax are stored and sent at
            // indices 17 and 18 even when it is false.
            get
            {
                return _deadband;
            }
            set
            {
                _deadband = value;
            }
        }

        /// <summary>
        /// デッドバンド判定対象の最小値
        /// </summary>
        public double DeadbandMin
        {
            get
            {
                return _deadbandMin;
            }
            // Any double is accepted, including NaN, infinities or a minimum larger than
            // DeadbandMax; no ordering between the pair is enforced here.
            set
            {
                _deadbandMin = value;
            }
        }

        /// <summary>
        /// デッドバンド判定対象の最大値
        /// </summary>
        public double DeadbandMax
        {
            get
            {
                return _deadbandMax;
            }
            set
            {
                _deadbandMax = value;
            }
        }

        /// <summary>
        /// 上下限値
        /// </summary>
        public bool Minmax
        {
            // Flag for the upper and lower limits, laid out like the deadband trio: flag, minimum
            // and maximum at indices 19, 20 and 21.
            get
            {
                return _minmax;
            }
            set
            {
                _minmax = value;
            }
        }

        /// <summary>
        /// 上下限判定対象の最小値
        /// </summary>
        public double MinmaxMin
        {
            get
            {
                return _minmaxMin;
            }
            // As with the deadband bounds, the minimum and maximum are kept exactly as set, with
            // no check that one is below the other.
            set
            {
                _minmaxMin = value;
            }
        }

        /// <summary>
        /// 上下限判定対象の最大値
        /// </summary>
        public double MinmaxMax
        {
            get
            {
                return _minmaxMax;
            }
            set
            {
                _minmaxMax = value;
            }
        }

        /// <summary>
        /// チャタリング防止
        /// </summary>
        public bool ChatteringEnabled
        {
            // Flag followed by its int value at indices 22 and 23; the value keeps its last
            // setting when the flag is false.
            get
            {
                return _chatteringEnabled;
            }
            set
            {
                _chatteringEnabled = value;
            }
        }

        /// <summary>
        /// チャタリング防止値
        /// </summary>
        public int ChatteringValue
        {
            get
            {
                return _chatteringValue;
            }
            // Accepts any int, including zero and negative numbers, since the setter stores the
            // value without a range check.
            set
            {
                _chatteringValue = value;
            }
        }

        /// <summary>
        /// マスク
        /// </summary>
        public bool MaskingEnabled
        {
            // Same flag-then-value layout as the chattering pair, at indices 24 and 25.
            get
            {
                return _maskingEnabled;
            }
            set
            {
                _maskingEnabled = value;
            }
        }

        /// <summary>
        /// マスク設定値
        /// </summary>
        public int MaskingValue
        {
            get
            {
                return _maskingValue;
            }
            // Stored as a signed int, so a mask with bit 31 set reads back negative; for example,
            // the bit pattern 0x80000000 is -2147483648.
            set
            {
                _maskingValue = value;
            }
        }

        /// <summary>
        /// BCD->HEX許可
        /// </summary>
        public bool BCDConversionEnabled
        {
            // A lone flag with no companion value; it sits at index 26.
            get
            {
                return _bCDConversionEnabled;
            }
            set
            {
                _bCDConversionEnabled = value;
            }
        }

        /// <summary>
        /// 演算子（メインアイテム用）
        /// </summary>
        public Operator CalculationOperator1
        {
            // The main-item operator and CalculationValue1 form a pair at indices 27 and 28; the
            // operand stays a string and is not parsed here.
            get
            {
                return (Operator)_calculationOperator1;
            }
            set
            {
                _calculationOperator1 = (int)value;
            }
        }

        /// <summary>
        /// 演算値（メインアイテム用）
        /// </summary>
        public string CalculationValue1
        {
            get
            {
                return _calculationValue1;
            }
            set
            {
                _calculationValue1 = value;
            }
        }

        /// <summary>
        /// 書き込みデータ型変換
        /// </summary>
        public bool ConvertWriteDataTypeEnabled
        {
            // Declared before the read-conversion pair, but GetParameter emits the read pair
            // first, so write conversion sits at indices 31 and 32.
            get
            {
                return _convertWriteDataTypeEnabled;
            }
            set
            {
                _convertWriteDataTypeEnabled = value;
            }
        }

        /// <summary>
        /// 書き込み型変換タイプ
        /// </summary>
        public VariantType ConvertWriteDataType
        {
            get
            {
                return (VariantType)_convertWriteDataType;
            }
            set
            {
                _convertWriteDataType = (int)value;
            }
        }

        /// <summary>
        /// 読み込みデータ型変換
        /// </summary>
        public bool ConvertReadDataTypeEnabled
        {
            // Read conversion goes out at indices 29 and 30, ahead of the write pair, whatever the
            // declaration order of the fields.
            get
            {
                return _convertReadDataTypeEnabled;
            }
            set
            {
                _convertReadDataTypeEnabled = value;
            }
        }

        /// <summary>
        /// 読み込み型変換タイプ
        /// </summary>
        public VariantType ConvertReadDataType
        {
            // Int-backed; an unset instance returns the VariantType whose number is 0.
            get
            {
                return (VariantType)_convertReadDataType;
            }
            set
            {
                _convertReadDataType = (int)value;
            }
        }

        /// <summary>
        /// 配列指定演算対象とする
        /// </summary>
        public bool ComparationInArrayEnabled
        {
            // The lone flags from here are sent at index 33 (this one), 34 (ExtractLinking) and 35
            // (Deactivate).
            get
            {
                return _comparationInArrayEnabled;
            }
            set
            {
                _comparationInArrayEnabled = value;
            }
        }

        /// <summary>
        /// read専用にできるか
        /// </summary>
        public bool ExtractLinking
        {
            get
            {
                return _extractLinking;
            }
            set
            {
                _extractLinking = value;
            }
        }

        /// <summary>
        /// アイテム無効状態にする
        /// </summary>
        public bool Deactivate
        {
            // Setting this only stores the flag; nothing in this class stops other properties from
            // being changed or read while it is true.
            get
            {
                return _deactivate;
            }
            set
            {
                _deactivate = value;
            }
        }

        /// <summary>
        /// アイテムの型
        /// </summary>
        public ItemType ItemType
        {
            // Int-backed item type at index 36, followed by the link property number at 37.
            get
            {
                return (ItemType)_itemType;
            }
            set
            {
                _itemType = (int)value;
            }
        }

        /// <summary>
        /// リンクプロパティ番号
        /// </summary>
        public LinkPropType LinkPropType
        {
            get
            {
                return (LinkPropType)_linkPropType;
            }
            set
            {
                _linkPropType = (int)value;
            }
        }

        /// <summary>
        /// 演算子（ターゲットアイテム用）
        /// </summary>
        public Operator CalculationOperator2
        {
            // The target-item operator and CalculationValue2 close the array at indices 38 and 39,
            // mirroring the main-item pair at 27 and 28.
            get
            {
                return (Operator)_calculationOperator2;
            }
            set
            {
                _calculationOperator2 = (int)value;
            }
        }

        /// <summary>
        /// 演算値（ターゲットアイテム用）
        /// </summary>
        public string CalculationValue2
        {
            get
            {
                return _calculationValue2;
            }
            set
            {
                _calculationValue2 = value;
            }
        }

        #endregion

        #region パブリック関数

        /// <summary>
        /// Builds a new 40-element array on each call holding every field once, taken from the
        /// fields rather than the properties, so enum settings appear as boxed ints and unset
        /// strings as null elements. Later property changes do not alter an array already returned.
        /// </summary>
        internal object[] GetParameter()
        {

            // Position is the only thing identifying each value, since no names are carried;
            // inserting, removing or reordering an entry shifts every later index. Here the
            // read-conversion pair (29, 30) precedes the write-conversion pair (31, 32), unlike
            // the field declarations.
            return (new object[] { _itemName,
                        _caoVariableEnabled,
                        _caoVariableName,
                        _caoVariableOption,
                        _caoVariableParentType,
                        _caoVariableParentName,
                        _description,
                        _readWriteAttribute,
                        _linkItemSetting,
                        _initializationExistance,
                        _initializeValue,
                        _initializeType,
                        _useEmpty,
                        _useHistory,
                        _raiseOnChangeEvent,
                        _forceChange,
                        _deadband,
                        _deadbandMin,
                        _deadbandMax,
                        _minmax,
                        _minmaxMin,
                        _minmaxMax,
                        _chatteringEnabled,
                        _chatteringValue,
                        _maskingEnabled,
                        _maskingValue,
                        _bCDConversionEnabled,
                        _calculationOperator1,
                        _calculationValue1,
                        _convertReadDataTypeEnabled,
                        _convertReadDataType,
                        _convertWriteDataTypeEnabled,
                        _convertWriteDataType,
                        _comparationInArrayEnabled,
                        _extractLinking,
                        _deactivate,
                        _itemType,
                        _linkPropType,
                        _calculationOperator2,
                        _calculationValue2
            });

        }

        #endregion
    }
}
