using System;

namespace Common
{
    /// <summary>
    /// ファイル検索パラメータ
    /// </summary>
    [Serializable]
    public class FileSearchParameter
    {
        /// <summary>
        /// Nullable so that null can mean no visibility value was stored, separate from an explicit
        /// true or false.
        /// </summary>
        public Nullable<bool> IsShow { get; set; }

        /// <summary>
        /// 検索後自動クローズ設定可否
        /// </summary>
        /// <remarks>旧ファイルにはない設定項目。<see cref="IsSetSearchAutoHide"/>と組み合わせて使う</remarks>
        public bool SearchAutoHide { get; set; }

        /// <summary>
        /// 検索後自動クローズ設定要否
        /// </summary>
        /// <remarks>旧ファイルにはない設定項目。未読み込み時は動的データ設定しない</remarks>
        public bool IsSetSearchAutoHide { get; set; }
    }
}
