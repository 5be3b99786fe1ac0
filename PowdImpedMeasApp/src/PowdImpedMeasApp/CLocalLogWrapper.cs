/*
 * Routes one module's log calls to three shared loggers (application, data acquisition, analysis)
 * held in a static dictionary, and tags each entry with the module name and the caller's file,
 * line and member. RegistLogger must succeed first, because the constructor and every ID-based
 * method index that dictionary directly. Each instance keeps its own default list, chosen by
 * SetDefaultLogger, and the overloads without an ID write to that list. The overloads with an ID
 * pick a logger by testing each registered ID's bits against the argument, and an argument
 * carrying the DEFAULT bits is sent to the default list instead. EnableLogger changes a shared
 * flag on the logger objects, while m_isEnable silences only this instance's write methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace PowdImpedMeasApp
{
	/// <summary>
	/// ローカルのログ管理クラス
	/// ローカルクラスにて、DS.LogSpace.ILocalLogのWrapperクラスとして使用する
	/// </summary>
	public class CLocalLogWrapper
	{
		/// <summary>
		/// IDの定義
		/// </summary>
		private static readonly E_LOG_ID[] ID_CHECK =
																		new E_LOG_ID[]{	E_LOG_ID.APP,	// アプリケーションログ
																										E_LOG_ID.DATA_ACQ,	// データ収録ログ
																										E_LOG_ID.ANALYSIS	// 解析ログ
																									} ;

		/// <summary>
		/// 全てのログの参照を持つディクショナリ
		/// </summary>
		static Dictionary<E_LOG_ID, DS.LogSpace.ILocalLog> m_dictLogger = null;

		/// <summary>
		/// モジュール名
		/// </summary>
		private string		m_module_name			= "" ;

		/// <summary>
		/// ログインスタンス（デフォルトで出力するログのみ）
		/// </summary>
		List<DS.LogSpace.ILocalLog> m_listDefaultLog = new List<DS.LogSpace.ILocalLog>() ;

		/// <summary>
		/// インスタンスを有効／無効にするか
		/// true = 有効, false = 無効（ログ出力をしない）
		/// </summary>
		bool m_isEnable = true ;

		/// <summary>
		/// インスタンスを有効／無効にするか
		/// true = 有効, false = 無効（ログ出力をしない）
		/// </summary>
		bool IsEnable
		{
			// The property is private, so only code inside this class can switch an instance off;
			// the write methods read m_isEnable directly rather than through it.
			get { return m_isEnable ; }
			set { m_isEnable = value ; }
		}

		/// <summary>
		/// コンストラクタ
		/// 一つのモジュールで複数のインスタンスを作成することは推奨しない
		/// </summary>
		/// <param name="mod_name">モジュール名（このインスタンスを使用するモジュールが識別できる名称を指定する）</param>
		/// <param name="enLogId">デフォルトで出力するログ名</param>
		public CLocalLogWrapper( string mod_name, params E_LOG_ID[] enLogId )
		{
			// The shared dictionary is read here before any field is set, so RegistLogger must
			// have succeeded before any instance is constructed. A null module name is rejected
			// because every log line carries it.
			if( null == mod_name ||
					null == m_dictLogger[E_LOG_ID.APP] ||
					null == m_dictLogger[E_LOG_ID.DATA_ACQ] ||
					null == m_dictLogger[E_LOG_ID.ANALYSIS] )
			{
				throw new ArgumentNullException("CLocalLogWrapper: create instance failed.") ;
			}

			m_module_name	= mod_name ;

			// With null or no IDs, SetDefaultLogger falls back to all three loggers. For example,
			// new CLocalLogWrapper("Meas", E_LOG_ID.DATA_ACQ) makes the no-ID methods write only
			// to the data acquisition log.
			SetDefaultLogger( enLogId ) ;
		}


		/// <summary>
		/// インスタンスを有効／無効にするか
		/// </summary>
		/// <param name="enLogId">対象とするログ種別（必ず指定すること）</param>
		/// <param name="isEnable">trueは有効、falseは無効</param>
		/// <returns></returns>
		public static void EnableLogger( E_LOG_ID enLogId, bool isEnable )
		{
			// This method is static: the flag is set on the registered logger object itself, so it
			// affects every wrapper instance that routes to that logger, unlike the per-instance
			// m_isEnable. DEFAULT gets no special handling here.
			foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
			{
				// An ID matches only when all of its bits are set in enLogId, so a combined value
				// such as APP | ANALYSIS changes both of those loggers in one call.
				if( (chek & enLogId) == chek )
				{
					m_dictLogger[chek].IsEnable	= isEnable ;
				}
			}
		}


		/// <summary>
		/// デフォルトで出力するログを指定する
		/// ここで指定したログへの出力は、各メソッドの引数でログ種別の指定をしていない場合に
		/// 出力される。
		/// </summary>
		/// <param name="enLogId">デフォルトで出力するログ種別</param>
		public void SetDefaultLogger( params E_LOG_ID[] enLogId )
		{
			// 前回の指定を破棄する
			m_listDefaultLog.Clear() ;


			// 指定が無い場合は全てのログに出力
			if( null == enLogId || enLogId.Length == 0 )
			{
				// Falls back to every registered logger, in the dictionary's enumeration order.
				// The list holds the logger objects themselves, so a later RegistLogger call does
				// not change the list of an instance that already exists.
				foreach( KeyValuePair<E_LOG_ID, DS.LogSpace.ILocalLog> item in CLocalLogWrapper.m_dictLogger )
				{
					m_listDefaultLog.Add( item.Value ) ;
				}
			}
			// 指定あり
			else
			{
				foreach( E_LOG_ID check in enLogId )
				{
					// DEFAULTが指定された場合は、その指定を読み飛ばす
					if( E_LOG_ID.DEFAULT == (check & E_LOG_ID.DEFAULT) )
					{
						// An entry carrying the DEFAULT bits is skipped entirely, even when other
						// bits are combined with it. If every entry is like that, the list stays
						// empty and the no-ID methods write nowhere for this instance.
						continue ;
					}

					// 存在チェック
					foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
					{
						// One argument can select several logs, because its bits are tested
						// against each of the three IDs in turn.
						if( chek == (check & chek) )
						{
							DS.LogSpace.ILocalLog logger	= CLocalLogWrapper.m_dictLogger[chek] ;
							// Contains keeps each logger once, so no message is written twice. For
							// arguments without the DEFAULT bits, SetDefaultLogger(APP, APP |
							// DATA_ACQ) yields two entries: APP from the first argument, then
							// DATA_ACQ from the second, with its APP already present.
							if( false == m_listDefaultLog.Contains( logger ) )
							{
								m_listDefaultLog.Add( logger ) ;
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// ログ管理クラスのインスタンスを登録する
		/// </summary>
		/// <param name="logApp">アプリケーションログ管理クラスのインスタンス</param>
		/// <param name="logDataAcq">データ収録ログ管理クラスのインスタンス</param>
		/// <param name="logAnalysis">器　解析ログ管理クラスのインスタンス</param>
		/// <returns></returns>
		public static bool RegistLogger( DS.LogSpace.ILocalLog logApp, DS.LogSpace.ILocalLog logDataAcq, DS.LogSpace.ILocalLog logAnalysis )
		{
			// All three loggers are required. If any is null, the call returns false and leaves
			// the previous dictionary, or the null field, unchanged.
			if( null == logApp || null == logDataAcq || null == logAnalysis )
			{
				return false ;
			}

			// A new dictionary replaces the old one for all instances at once. Default lists that
			// existing instances already built keep the loggers they captured.
			m_dictLogger	= new Dictionary<E_LOG_ID, DS.LogSpace.ILocalLog>()
			{
				{	E_LOG_ID.APP,		logApp		},
				{	E_LOG_ID.DATA_ACQ,	logDataAcq	},
				{	E_LOG_ID.ANALYSIS, logAnalysis	}
			} ;

			return true ;
		}


		/// <summary>
		/// 【トレースログ】ログを出力する
		/// </summary>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogTrc(string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// One timestamp is taken before the loop, so every default logger records the same
			// time for this message.
			DateTime now = DateTime.Now;
			foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
			{
				item.Trace( now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
			}
		}

		/// <summary>
		/// 【トレースログ】ログを出力する
		/// </summary>
		/// <param name="enLogId">出力するログ名</param>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogTrc(E_LOG_ID enLogId, string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// ログ指定がデフォルトの場合はログ名を指定しないメソッドを使用するので、ここではしない。
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Caller file, line and member are passed on explicitly. Otherwise the caller-info
				// attributes on the no-ID overload would record this wrapper method instead of the
				// original call site.
				this.LogTrc( message, strFilePath, iLineNumber, strMemberName ) ;
				return ;
			}


			// Unlike the no-ID overload, DateTime.Now is read once per logger inside the loop, so
			// two logs selected together may carry slightly different times.
			foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
			{
				// Only IDs whose bits are all contained in enLogId are written, so a value that
				// matches none of the three writes nothing and raises no error.
				if( chek == (chek & enLogId) )
				{
					m_dictLogger[chek].Trace( DateTime.Now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
				}
			}
		}


		/// <summary>
		/// 【詳細なトレースログ】ログを出力する
		/// </summary>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		[Conditional( "DEBUG" )]
		public void LogTrcD(string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// Because of the Conditional attribute, calls to this method are dropped unless the
			// calling code is built with the DEBUG symbol. When it does run, it writes at trace
			// level exactly as LogTrc does.
			DateTime now = DateTime.Now;
			foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
			{
				item.Trace( now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
			}
		}

		/// <summary>
		/// 【詳細なトレースログ】ログを出力する
		/// </summary>
		/// <param name="enLogId">出力するログ名</param>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		[Conditional( "DEBUG" )]
		public void LogTrcD(E_LOG_ID enLogId, string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// ログ指定がデフォルトの場合は何もしない
			if( E_LOG_ID.DEFAULT != (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Unlike LogTrc, a DEFAULT argument is not forwarded to the default list, so this
				// overload writes only to the logs named explicitly.
				foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
				{
					if( chek == (chek & enLogId) )
					{
						m_dictLogger[chek].Trace( DateTime.Now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
					}
				}
			}
		}


		/// <summary>
		/// 【情報ログ】ログを出力する
		/// </summary>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogInf(string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// Same pattern as LogTrc, but writes through each logger's Info method.
			DateTime now = DateTime.Now;
			foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
			{
				item.Info( now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
			}
		}

		/// <summary>
		/// 【情報ログ】ログを出力する
		/// </summary>
		/// <param name="enLogId">出力するログ名</param>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogInf(E_LOG_ID enLogId, string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// ログ指定がデフォルトの場合はログ名を指定しないメソッドを使用するので、ここではしない。
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Passes the original caller info on, for the same reason as in LogTrc.
				this.LogInf( message, strFilePath, iLineNumber, strMemberName) ;
				return ;
			}


			foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
			{
				if( chek == (chek & enLogId) )
				{
					m_dictLogger[chek].Info( DateTime.Now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
				}
			}
		}


		/// <summary>
		/// 【警告ログ】ログを出力する
		/// </summary>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogWrn(string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// Same pattern as LogTrc, but writes through each logger's Warning method.
			DateTime now = DateTime.Now;
			foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
			{
				item.Warning( now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
			}
		}

		/// <summary>
		/// 【警告ログ】ログを出力する
		/// </summary>
		/// <param name="enLogId">出力するログ名</param>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogWrn(E_LOG_ID enLogId, string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// ログ指定がデフォルトの場合はログ名を指定しないメソッドを使用するので、ここではしない。
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Passes the original caller info on, so the warning records the real call site.
				this.LogWrn( message, strFilePath, iLineNumber, strMemberName) ;
				return ;
			}


			foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
			{
				if( chek == (chek & enLogId) )
				{
					m_dictLogger[chek].Warning( DateTime.Now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
				}
			}
		}


		/// <summary>
		/// 【エラーログ】ログを出力する
		/// </summary>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogErr(string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			DateTime now = DateTime.Now;
			foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
			{
				// Only the no-ID error overloads test the logger's IsEnable here before writing.
				// The other levels, and the error overloads that take an ID, call the logger
				// directly.
				if( true == item.IsEnable )
				{
					item.Err( now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
				}
			}
		}

		/// <summary>
		/// 【エラーログ】ログを出力する
		/// </summary>
		/// <param name="enLogId">出力するログ名</param>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogErr(E_LOG_ID enLogId, string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// ログ指定がデフォルトの場合はログ名を指定しないメソッドを使用するので、ここではしない。
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Forwards to the message-based no-ID overload, which skips loggers whose IsEnable
				// is false.
				this.LogErr( message, strFilePath, iLineNumber, strMemberName) ;
				return ;
			}


			foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
			{
				if( chek == (chek & enLogId) )
				{
					m_dictLogger[chek].Err( DateTime.Now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
				}
			}
		}

		/// <summary>
		/// 【エラーログ】ログを出力する
		/// </summary>
		/// <param name="ex">出力するエラー情報</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogErr(Exception ex, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// The Exception object itself goes to each logger's Err overload, not a message string
			// built here.
			DateTime now = DateTime.Now;
			foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
			{
				if( true == item.IsEnable )
				{
					item.Err( now, m_module_name, ex, strFilePath, iLineNumber, strMemberName ) ;
				}
			}
		}

		/// <summary>
		/// 【エラーログ】ログを出力する
		/// </summary>
		/// <param name="enLogId">出力するログ名</param>
		/// <param name="ex">出力するエラー情報</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogErr(E_LOG_ID enLogId, Exception ex, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// ログ指定がデフォルトの場合はログ名を指定しないメソッドを使用するので、ここではしない。
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Forwards to the Exception no-ID overload, which also tests IsEnable on each
				// default logger.
				this.LogErr( ex, strFilePath, iLineNumber, strMemberName) ;
				return ;
			}


			foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
			{
				if( chek == (chek & enLogId) )
				{
					m_dictLogger[chek].Err( DateTime.Now, m_module_name, ex, strFilePath, iLineNumber, strMemberName ) ;
				}
			}
		}


		/// <summary>
		/// 【デバッグログ】ログを出力する
		/// </summary>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogDbg(string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// Unlike LogTrcD, this debug-level method has no Conditional attribute, so it runs in
			// every build whenever the instance is enabled.
			DateTime now = DateTime.Now;
			foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
			{
				item.Debug( now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
			}
		}


		/// <summary>
		/// 【デバッグログ】ログを出力する
		/// </summary>
		/// <param name="enLogId">出力するログ名</param>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogDbg(E_LOG_ID enLogId, string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// ログ指定がデフォルトの場合はログ名を指定しないメソッドを使用するので、ここではしない。
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Passes the original caller info on, as the other level methods do.
				this.LogDbg( message, strFilePath, iLineNumber, strMemberName) ;
				return ;
			}


			foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
			{
				if( chek == (chek & enLogId) )
				{
					m_dictLogger[chek].Debug( DateTime.Now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
				}
			}
		}


		/// <summary>
		/// 【操作ログ】ログを出力する
		/// </summary>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogOpe( string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// Same pattern as LogTrc, but writes through each logger's Operate method.
			DateTime now = DateTime.Now;
			foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
			{
				item.Operate( now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
			}
		}


		/// <summary>
		/// 【操作ログ】ログを出力する
		/// </summary>
		/// <param name="enLogId">出力するログ名</param>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogOpe(E_LOG_ID enLogId, string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// ログ指定がデフォルトの場合はログ名を指定しないメソッドを使用するので、ここではしない。
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Passes the original caller info on, so the entry records the real call site.
				this.LogOpe( message, strFilePath, iLineNumber, strMemberName) ;
				return ;
			}


			foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
			{
				if( chek == (chek & enLogId) )
				{
					m_dictLogger[chek].Operate( DateTime.Now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
				}
			}
		}


		/// <summary>
		/// ログを出力する
		/// </summary>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogAct(string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// Same pattern as LogTrc, but writes through each logger's Action method.
			DateTime now = DateTime.Now;
			foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
			{
				item.Action( now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
			}
		}

		/// <summary>
		/// ログを出力する
		/// </summary>
		/// <param name="enLogId">出力するログ名</param>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogAct(E_LOG_ID enLogId, string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// ログ指定がデフォルトの場合はログ名を指定しないメソッドを使用するので、ここではしない。
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Passes the original caller info on, as the other level methods do.
				this.LogAct( message, strFilePath, iLineNumber, strMemberName) ;
				return ;
			}


			foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
			{
				if( chek == (chek & enLogId) )
				{
					m_dictLogger[chek].Action( DateTime.Now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
				}
			}
		}


		/// <summary>
		/// ログを出力する
		/// </summary>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogPfm(string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// Same pattern as LogTrc, but writes through each logger's Performance method.
			DateTime now = DateTime.Now;
			foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
			{
				item.Performance(now, m_module_name, message, strFilePath, iLineNumber, strMemberName) ;
			}
		}


		/// <summary>
		/// ログを出力する
		/// </summary>
		/// <param name="enLogId">出力するログ名</param>
		/// <param name="message">出力するメッセージ</param>
		/// <param name="strFilePath">自動設定</param>
		/// <param name="iLineNumber">自動設定</param>
		/// <param name="strMemberName">自動設定</param>
		public void LogPfm(E_LOG_ID enLogId, string message, [CallerFilePath] string strFilePath = "", [CallerLineNumber] int iLineNumber = -1, [CallerMemberName] string strMemberName = "")
		{
			// 無効なら何もしない
			if( false == m_isEnable ) return ;

			// ログ指定がデフォルトの場合はログ名を指定しないメソッドを使用するので、ここではしない。
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Passes the original caller info on, so the entry records the real call site.
				this.LogPfm( message, strFilePath, iLineNumber, strMemberName) ;
				return ;
			}


			foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
			{
				if( chek == (chek & enLogId) )
				{
					m_dictLogger[chek].Performance( DateTime.Now, m_module_name, message, strFilePath, iLineNumber, strMemberName ) ;
				}
			}
		}


		/// <summary>
		/// ログ・タイムスタンプを再設定する
		/// </summary>
		/// <param name="enLogId">出力するログ名</param>
		/// <param name="dt">タイムスタンプ</param>
		public void SetTimestamp(E_LOG_ID enLogId, DateTime dt)
		{
			// ログ指定がデフォルトの場合は登録されているデフオルトのログに対して行う
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// This method does not check m_isEnable. A disabled instance still calls
				// SetTimestamp on the shared logger objects that other instances also route to.
				foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
				{
					item.SetTimestamp( dt ) ;
				}
			}
			else
			{
				// For explicit IDs, the call reaches the registered logger even when that logger
				// is not in this instance's default list.
				foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
				{
					if( chek == (chek & enLogId) )
					{
						m_dictLogger[chek].SetTimestamp( dt ) ;
					}
				}
			}
		}


		/// <summary>
		/// ログを記録開始する
		/// </summary>
		/// <param name="enLogId">対象とするログ種別（必ず指定すること）</param>
		public void StartLog(E_LOG_ID enLogId)
		{
			// ログ指定がデフォルトの場合は登録されているデフオルトのログに対して行う
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Start and stop ignore m_isEnable and act on the shared loggers.
				// StartLog(DEFAULT) on one instance starts the loggers in its default list, which
				// are the same objects other instances write to.
				foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
				{
					item.StartLog() ;
				}
			}
			else
			{
				foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
				{
					if( chek == (chek & enLogId) )
					{
						m_dictLogger[chek].StartLog() ;
					}
				}
			}
		}

		/// <summary>
		/// ログを記録開始する
		/// </summary>
		/// <param name="enLogId">対象とするログ種別（必ず指定すること）</param>
		/// <param name="dtStart">タイムスタンプ</param>
		public void StartLog(E_LOG_ID enLogId, DateTime dtStart)
		{
			// ログ指定がデフォルトの場合は登録されているデフオルトのログに対して行う
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
				{
					// The timestamp is set before StartLog on each logger, so the logger already
					// holds it when recording begins.
					item.SetTimestamp( dtStart ) ;
					item.StartLog() ;
				}
			}
			else
			{
				foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
				{
					if( chek == (chek & enLogId) )
					{
						// The same order holds for explicit IDs: SetTimestamp, then StartLog, one
						// logger at a time.
						m_dictLogger[chek].SetTimestamp( dtStart ) ;
						m_dictLogger[chek].StartLog() ;
					}
				}
			}
		}


		/// <summary>
		/// ログの記録を停止する
		/// </summary>
		/// <param name="enLogId">対象とするログ種別（必ず指定すること）</param>
		public void StopLog(E_LOG_ID enLogId)
		{
			// ログ指定がデフォルトの場合は登録されているデフオルトのログに対して行う
			if( E_LOG_ID.DEFAULT == (enLogId & E_LOG_ID.DEFAULT) )
			{
				// Stops only the loggers in this instance's default list; explicit IDs reach any
				// registered logger.
				foreach( DS.LogSpace.ILocalLog item in m_listDefaultLog )
				{
					item.StopLog() ;
				}
			}
			else
			{
				foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
				{
					if( chek == (chek & enLogId) )
					{
						m_dictLogger[chek].StopLog() ;
					}
				}
			}
		}

		/// <summary>
		/// ログの記録は開始しているか
		/// 指定した全てのログが記録中ならtrue
		/// </summary>
		/// <param name="enLogId">対象とするログ種別（必ず指定すること）</param>
		/// <returns></returns>
		public bool IsStart(E_LOG_ID enLogId)
		{
			// ret starts false, so a value that selects none of the three IDs returns false.
			// Unlike the other ID methods, DEFAULT is not redirected to the default list here.
			bool ret = false ;

			foreach( E_LOG_ID chek in CLocalLogWrapper.ID_CHECK )
			{
				if( chek == (chek & enLogId) )
				{
					if( true == m_dictLogger[chek].IsStart )
					{
						// ret becomes true only once at least one selected logger is recording.
						ret = true ;
					}
					else
					{
						// The first selected logger that is not recording ends the check early.
						// For example, with APP | DATA_ACQ, APP started and DATA_ACQ stopped, APP
						// sets ret to true, then DATA_ACQ returns false.
						return	false ;
					}
				}
			}

			return	ret ;
		}
	}
}
