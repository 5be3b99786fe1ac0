/*
 * Wraps each measuring device in an IDevAdapter whose Measure fills one DataCtrlMeas record.
 * CDevAdapterCreator.Create picks the adapter from the device's runtime type. Each adapter keeps
 * the device it was given. On Measure it hands that device only its own part of the record
 * (displacement, pressure, LCR or resistance data), then stamps the record's Time. A device with
 * no matching adapter gets CNonAdapter, so callers can run Measure over a mixed set of devices
 * without checking their types first.
 */
using DS.Tools;
using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// デバイスアダプター作成クラス
    /// </summary>
    internal class CDevAdapterCreator
    {
        #region -- メソッド定義 --
       
        /// <summary>
        /// デバイスアダプターの生成
        /// </summary>
        /// <param name="dev">デバイス</param>
        /// <returns>デバイスアダプター</returns>
        public static IDevAdapter Create(IDevBase dev)
        {
            // 変位計
            if ( dev.GetType() == typeof(CDisplacementMeter) || dev.GetType().BaseType == typeof(CDisplacementMeter))
            {
                // A device matches only if it is exactly CDisplacementMeter or its immediate base
                // class is CDisplacementMeter. A subclass two levels down falls through to the
                // later checks and, if none of them match, gets CNonAdapter. A null dev throws
                // NullReferenceException at the first GetType call, before any adapter is built.
                return new CDisplacementMeterAdapter(dev as CDisplacementMeter);
            }

            // 圧力計
            if (dev.GetType() == typeof(CPressureMeter) || dev.GetType().BaseType == typeof(CPressureMeter))
            {
                // Uses the same exact-or-direct-subclass test as above. A dummy pressure device
                // returned by the factory reaches this adapter only if it derives directly from
                // CPressureMeter.
                return new CPressureMeterAdapter(dev as CPressureMeter);
            }

            // 抵抗値計
            if (dev.GetType() == typeof(CResistMeter) || dev.GetType().BaseType == typeof(CResistMeter))
            {
                return new CResistMeterAdapter(dev as CResistMeter);
            }

            // インダクタンス計
            if (dev.GetType() == typeof(CInductanceMeterBase) || dev.GetType().BaseType == typeof(CInductanceMeterBase))
            {
                // The test is against CInductanceMeterBase, the same type the factory returns for
                // a real LCR meter. That instance, or a direct subclass of it, gets this adapter.
                return new CInductanceMeterAdapter(dev as CInductanceMeterBase);
            }

            // 非対応のデバイスについては何もしないデバイスアダプターを返す
            return new CNonAdapter();
        }

        #endregion
    }

    /// <summary>
    /// 非対応のデバイスアダプター
    /// </summary>
    internal class CNonAdapter : IDevAdapter
    {
        /// <summary>
        /// Returns true without touching result. An unsupported device therefore counts as a
        /// successful measurement and leaves result.Time unchanged.
        /// </summary>
        public bool Measure(DataCtrlMeas result)
        {
            // 何もせずTrueを返す
            return true;
        }
    }

    /// <summary>
    /// 変位計用アダプタ
    /// </summary>
    internal class CDisplacementMeterAdapter : IDevAdapter
    {
        #region -- 変数定義 --
        /// <summary>
        /// The device is set only in the constructor. Measure passes it nothing but
        /// result.DispData.
        /// </summary>
        private CDisplacementMeter m_dev;
        #endregion

        #region -- メソッド定義 --

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dev">アダプタ対象のデバイス</param>
        public CDisplacementMeterAdapter(CDisplacementMeter dev)
        {
            // デバイスの保存
            m_dev = dev;
        }

        /// <summary>
        /// 測定処理を行う
        /// </summary>
        /// <param name="result">測定結果を格納するオブジェクト</param>
        /// <returns>True:処理成功、False:処理失敗</returns>
        public bool Measure(DataCtrlMeas result)
        {
            // A null record throws instead of returning false. This method returns false only when
            // the device's own Measure returns false.
            if (result == null)
            {
                throw new ArgumentNullException("Argument result is NULL.");
            }

            // マッピングしてから測定を実行する
            // 変位計は、測定の時間を測定結果内で扱うので直に測定を呼び出す
            if (false == m_dev.Measure(result.DispData))
            {
                // Time is not written on failure, so the record keeps whatever Time it already
                // held.
                return false;
            }

            // 測定日時を設定する
            result.Time = DateTime.Now;

            // Time is read from the clock after the device call returns. It is separate from the
            // TimeStamp that CDisplacementMeter.Measure writes into DispData itself.
            return true;
        }

        #endregion
    }

    /// <summary>
    /// 圧力計用アダプタ
    /// </summary>
    internal class CPressureMeterAdapter : IDevAdapter
    {
        #region -- 変数定義 --
        /// <summary>
        /// The device is set only in the constructor. Measure passes it nothing but
        /// result.PressData.
        /// </summary>
        private CPressureMeter m_dev;
        #endregion

        #region -- メソッド定義 --

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dev">アダプタ対象のデバイス</param>
        public CPressureMeterAdapter(CPressureMeter dev)
        {
            // デバイスの保存
            m_dev = dev;
        }

        /// <summary>
        /// 測定処理を行う
        /// </summary>
        /// <param name="result">測定結果を格納するオブジェクト</param>
        /// <returns>True:処理成功、False:処理失敗</returns>
        public bool Measure(DataCtrlMeas result)
        {
            if (result == null)
            {
                throw new ArgumentNullException("Argument result is NULL.");
            }

            // マッピングしてから測定を実行する
            // 圧力計は、測定の時間を測定結果内で扱うので直に測定を呼び出す
            if (false == m_dev.Measure(result.PressData))
            {
                // On failure Time is not written and keeps its earlier value.
                return false;
            }

            // 測定日時を設定する
            result.Time = DateTime.Now;

            return true;
        }

        #endregion
    }

    /// <summary>
    /// インダクタンス計用アダプタ
    /// </summary>
    internal class CInductanceMeterAdapter : IDevAdapter
    {
        #region -- 変数定義 --
        /// <summary>
        /// The device is set only in the constructor. Measure passes it nothing but result.LcrData.
        /// </summary>
        private CInductanceMeterBase m_dev;
        #endregion

        #region -- メソッド定義 --

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dev">アダプタ対象のデバイス</param>
        public CInductanceMeterAdapter(CInductanceMeterBase dev)
        {
            // デバイスの保存
            m_dev = dev;
        }

        /// <summary>
        /// 測定処理を行う
        /// </summary>
        /// <param name="result">測定結果を格納するオブジェクト</param>
        /// <returns>True:処理成功、False:処理失敗</returns>
        public bool Measure(DataCtrlMeas result)
        {
            if (result == null)
            {
                throw new ArgumentNullException("Argument result is NULL.");
            }

            // マッピングしてから測定を実行する
            // インダクタンス計は、測定の時間を測定結果内で扱うので直に測定を呼び出す
            if (false == m_dev.Measure(result.LcrData))
            {
                // On failure Time is not written and keeps its earlier value.
                return false;
            }

            // 測定日時を設定する
            result.Time = DateTime.Now;

            return true;
        }

        #endregion
    }

    /// <summary>
    /// 抵抗値計用アダプタ
    /// </summary>
    internal class CResistMeterAdapter : IDevAdapter
    {
        #region -- 変数定義 --
        /// <summary>
        /// The device is set only in the constructor. Measure passes it nothing but
        /// result.ResistData.
        /// </summary>
        private CResistMeter m_dev;
        #endregion

        #region -- メソッド定義 --

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dev">アダプタ対象のデバイス</param>
        public CResistMeterAdapter(CResistMeter dev)
        {
            // デバイスの保存
            m_dev = dev;
        }

        /// <summary>
        /// 測定処理を行う
        /// </summary>
        /// <param name="result">測定結果を格納するオブジェクト</param>
        /// <returns>True:処理成功、False:処理失敗</returns>
        public bool Measure(DataCtrlMeas result)
        {
            if (result == null)
            {
                throw new ArgumentNullException("Argument result is NULL.");
            }

            // マッピングしてから測定を実行する
            // 抵抗値計は、測定の時間を測定結果内で扱うので直に測定を呼び出す
            if (false == m_dev.Measure(result.ResistData))
            {
                // On failure Time is not written and keeps its earlier value.
                return false;
            }

            // 測定日時を設定する
            result.Time = DateTime.Now;

            return true;
        }

        #endregion
    }
}
