namespace PowdImpedMeasApp
{
    /// <summary>
    /// デバイス測定コマンド
    /// </summary>
    class DataMeasFinish : IDataDevOutput
    {
        /// <summary>
        /// 発行したコマンドで測定が完了しているかどうか
        /// 
        /// すべての測定が完了しているかはIsAllFinishで確認できます
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 強制終了されたかどうか
        /// フェールセーフタイマーが発行されたケース
        /// </summary>
        public bool IsForceTerminate { get; set; }

        /// <summary>
        /// すべての測定が完了したかどうか
        /// </summary>
        public bool IsAllFinish { get => RepeatCountMax <= CurrentRepeatCount; }

        /// <summary>
        /// エラー種類
        /// </summary>
        public E_ERR_TYPE ErrType { get; set; }
        /// <summary>
        /// エラー種類
        /// </summary>
        public enum E_ERR_TYPE
        {
            /// <summary>
            /// エラーなし
            /// </summary>
            NONE = 0,
            /// <summary>
            /// 失敗の測定
            /// </summary>
            FAILED_MEAS,
            /// <summary>
            /// 操作者停止
            /// </summary>
            USER_STOP
        }

        /// <summary>
        /// エラーコード
        /// 空気入り評価器のみ
        /// </summary>
        public E_MEAS_ERR ErrCode { get; set; }

        /// <summary>
        /// 出力データ
        /// </summary>
        public CDevCmdBase.DataOutput OutputData { get; set; }

        /// <summary>
        /// 測定回数
        /// プラグインの入力パラメータを参照します。
        /// </summary>
        public int RepeatCountMax { get; set; }

        /// <summary>
        /// 現在測定している回数
        /// </summary>
        public int CurrentRepeatCount { get; set; }
    }
}
