/*
 * Provides a base form for plugin modules, plus the process-wide helpers those modules share: SQL
 * fills with retry and reconnect, a web API query path, a loading dialog, printing and export,
 * text conversion and input checks. Data calls run on the static connection in DBRes, which the
 * Conn setter and successful reconnects replace. A connection-level SqlException (negative Number)
 * leads to _ReConnectOnConnError and a retry, while any other error fails at once. Web queries
 * gather parameters with webapi_add_sql_param, serialize them in _webapi_dbres_fill_full, obtain
 * or refresh a bearer token through _webapi_run_query, and rebuild the JSON reply into DataTables.
 * While ShowLoading's dialog is open, SetOrShowErrMsg stores errors on that dialog instead of
 * showing them. Several getters give the text "null", or a null client, unless DBRes.conn is open
 * and the decoded activation end date is still in the future.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using Newtonsoft.Json;

namespace PluginInterface
{
	/// <summary>
	/// Base form for module windows. Its static members are shared by every derived form in the
	/// process. Its instance members hold the permission flags filled by SetPermissionVars, the
	/// arguments passed in through ShowDialog(sender, ...) and the resultList that the derived form
	/// hands back.
	/// </summary>
	public class FormPlugin : XtraForm
	{
		/// <summary>
		/// Static holder for the shared connection, the queue of pending parameters and the ambient
		/// transaction used by the short Fill overloads. Because the state is static, any
		/// parameters queued with AddParam are attached to the next DBRes fill made from anywhere
		/// in the process, whichever query that is, and are then cleared.
		/// </summary>
		public class DBRes
		{
			/// <summary>
			/// Starts as an unopened connection with no connection string. FormPlugin.Conn and
			/// successful reconnects in _ReConnectOnConnError replace it.
			/// </summary>
			private static SqlConnection _conn = new SqlConnection();

			private static SqlCommand _cmd = new SqlCommand();

			/// <summary>
			/// Parameter queue consumed by _Fill. After their items have been copied onto the
			/// adapter's command, the fill clears it on both the success and the failure paths.
			/// </summary>
			private static List<SqlParameter> _Params = new List<SqlParameter>();

			/// <summary>
			/// The transaction the two short Fill overloads attach to their command. Null means the
			/// fill runs outside any transaction.
			/// </summary>
			private static SqlTransaction _Transaction;

			public static SqlConnection conn
			{
				get
				{
					return _conn;
				}
				set
				{
					_conn = value;
				}
			}

			public static SqlCommand cmd
			{
				get
				{
					return _cmd;
				}
				set
				{
					_cmd = value;
				}
			}

			public static List<SqlParameter> Params
			{
				get
				{
					return _Params;
				}
				set
				{
					_Params = value;
				}
			}

			public static SqlTransaction Transaction
			{
				get
				{
					return _Transaction;
				}
				set
				{
					_Transaction = value;
				}
			}

			/// <summary>
			/// Fills ds.strTableName from strSelect and returns true on success. Any error is
			/// reported through SetOrShowErrMsg and false is returned. The method moves the queued
			/// Params onto the adapter, attaches tran if one is given, and makes up to three
			/// attempts. A non-SQL exception, or a SqlException with Number &gt;= 0, fails at once.
			/// A negative Number is treated as a connection problem: outside a transaction the
			/// method reconnects and tries again, and inside one it fails. Every exit clears the
			/// parameter list and disposes the adapter.
			/// </summary>
			private static bool _Fill(DataSet ds, string strSelect, string strTableName, CommandType commandType, bool NotRemoveTable, SqlConnection Conn, SqlTransaction tran)
			{
				SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(strSelect, Conn);
				if (Params != null && Params.Count > 0)
				{
					foreach (SqlParameter param in Params)
					{
						try
						{
							// Adding throws if the same SqlParameter object already belongs to
							// another command's parameter collection. The message then shows the
							// parameter name, its value and at most the first 50 characters of the
							// query, and the queue is left as it was.
							sqlDataAdapter.SelectCommand.Parameters.Add(param);
						}
						catch (Exception ex)
						{
							SetOrShowErrMsg(param.ParameterName + ":" + param.Value.ToString() + "[" + ex.Message + "]" + ((strSelect.Length <= 50) ? strSelect : strSelect.Substring(0, 50)));
							return false;
						}
					}
					// The queued parameters now belong only to this adapter's command, so the next
					// DBRes fill starts with an empty queue.
					Params.Clear();
				}
				sqlDataAdapter.SelectCommand.CommandType = commandType;
				sqlDataAdapter.SelectCommand.CommandTimeout = 60000;
				bool in_transaction = false;
				if (tran != null)
				{
					in_transaction = true;
					sqlDataAdapter.SelectCommand.Transaction = tran;
				}
				// When NotRemoveTable is true, the old table stays in ds and this fill adds its
				// rows to it. Otherwise the table is dropped first, so the result holds only this
				// query's rows and columns.
				if (!NotRemoveTable && ds.Tables.IndexOf(strTableName) >= 0)
				{
					ds.Tables.Remove(strTableName);
				}
				// At most three attempts. The break at the end of the body runs only after Fill
				// succeeds, and only the connection-error branches below continue the loop.
				for (int i = 0; i < 3; i++)
				{
					try
					{
						sqlDataAdapter.Fill(ds, strTableName);
					}
					catch (Exception ex)
					{
						string query_start = ((strSelect.Length <= 50) ? strSelect : strSelect.Substring(0, 50));
						// Every failed attempt first rolls back the caller's transaction, if it
						// still has a connection, and only then classifies the error. The empty
						// catch covers a transaction that the server has already ended.
						if (tran != null && tran.Connection != null)
						{
							try
							{
								tran.Rollback();
							}
							catch
							{
							}
						}
						// Errors that are not SqlException, such as an InvalidOperationException
						// from a closed connection or a missing transaction, are reported once
						// without a retry.
						if (!(ex is SqlException))
						{
							if (Params != null)
							{
								Params.Clear();
							}
							if (sqlDataAdapter.SelectCommand != null)
							{
								sqlDataAdapter.SelectCommand.Parameters.Clear();
								sqlDataAdapter.Dispose();
							}
							SetOrShowErrMsg(StringDecoder.cc(1490113412) + query_start + StringDecoder.cc(1490113487) + ex.Message);
							return false;
						}
						SqlException sql_ex = (SqlException)ex;
						// A non-negative Number is taken as an error in the statement itself,
						// which a retry would only repeat. Only negative numbers reach the
						// reconnect logic below.
						if (sql_ex.Number >= 0)
						{
							if (Params != null)
							{
								Params.Clear();
							}
							if (sqlDataAdapter.SelectCommand != null)
							{
								sqlDataAdapter.SelectCommand.Parameters.Clear();
								sqlDataAdapter.Dispose();
							}
							SetOrShowErrMsg(StringDecoder.cc(1490113412) + query_start + StringDecoder.cc(1490113487) + sql_ex.Message);
							return false;
						}
						// A reconnect ends the caller's transaction and the work done in it, so inside one the
						// fill fails instead of going on in a new transaction the caller never sees.
						if (ReConnectOnConnError(Conn, sql_ex.Message, AskReconnectOnConnError: true, IsShowErrorMsg: true) && !in_transaction)
						{
							continue;
						}
						// Even when the reconnect fails, a fill outside a transaction still gets
						// its three attempts. With i = 0 and i = 1 the loop continues, and the
						// attempt with i = 2 falls through to the final error below.
						if (!in_transaction && i < 2)
						{
							continue;
						}
						if (Params != null)
						{
							Params.Clear();
						}
						if (sqlDataAdapter.SelectCommand != null)
						{
							sqlDataAdapter.SelectCommand.Parameters.Clear();
							sqlDataAdapter.Dispose();
						}
						if (tran != null && tran.Connection != null)
						{
							try
							{
								tran.Rollback();
							}
							catch
							{
							}
						}
						SetOrShowErrMsg("Өгөгдлийн сангийн дахин оролдсоны дараах алдаа:" + query_start + StringDecoder.cc(1490113487) + sql_ex.Message);
						return false;
					}
					// Reached only when adapter.Fill returned without throwing.
					break;
				}
				if (Params != null)
				{
					Params.Clear();
				}
				if (sqlDataAdapter.SelectCommand != null)
				{
					sqlDataAdapter.SelectCommand.Parameters.Clear();
					sqlDataAdapter.Dispose();
				}
				return true;
			}

			/// <summary>
			/// Full overload with an explicit connection and transaction. It still draws on the
			/// shared DBRes.Params queue.
			/// </summary>
			public static bool Fill(DataSet ds, string strSelect, string strTableName, CommandType commandType, bool NotRemoveTable, SqlConnection Conn, SqlTransaction tran)
			{
				return _Fill(ds, strSelect, strTableName, commandType, NotRemoveTable, Conn, tran);
			}

			/// <summary>
			/// Uses DBRes.conn and DBRes.Transaction, and always replaces an existing table of the
			/// same name.
			/// </summary>
			public static bool Fill(DataSet ds, string strSelect, string strTableName, CommandType commandType)
			{
				return _Fill(ds, strSelect, strTableName, commandType, NotRemoveTable: false, conn, Transaction);
			}

			public static bool Fill(DataSet ds, string strSelect, string strTableName)
			{
				return _Fill(ds, strSelect, strTableName, CommandType.Text, NotRemoveTable: false, conn, Transaction);
			}

			/// <summary>
			/// Queues a parameter for the next DBRes fill. It returns the same object, so a caller
			/// can write AddParam(new SqlParameter(...)).Value = x in one statement.
			/// </summary>
			public static SqlParameter AddParam(SqlParameter param)
			{
				Params.Add(param);
				return param;
			}
		}

		/// <summary>
		/// General result bag returned by the helpers in this class. msg starts as an empty string,
		/// so callers can concatenate or compare it without a null check. object_result carries the
		/// opened SqlConnection from _ConnectToInnerDB. status_code holds an HTTP status or a SQL
		/// error number, depending on the method. GetMerchantTIN_by_regno also fills an instance by
		/// deserializing JSON, so the field names double as JSON keys.
		/// </summary>
		public class Common_Output
		{
			public bool is_succeeded;

			public int status_code;

			public string msg = string.Empty;

			public bool bool_result;

			public object object_result;

			public int status;

			public object data;

			public DataTable TableResult;
		}

		/// <summary>
		/// Process-wide settings stored in static fields. CreateOrSaveParamsFile writes a subset of
		/// them to Params.txt, and the credential-style properties below gate their getters on the
		/// connection and activation state.
		/// </summary>
		public static class DefaultSettings
		{
			public enum EMDJOR_VERSION
			{
				EMDJOR_2,
				EMDJOR_3
			}

			public enum POSAPI_VERSION
			{
				POSAPI_2,
				POSAPI_3
			}

			public static bool is_OF_DB = false;

			public static string UpdateURL = "http://203.0.113.99/todset/";

			public static bool is_enable_VAT = false;

			public static bool is_VAT_tulugch = true;

			public static EMDJOR_VERSION emdjor_Version = EMDJOR_VERSION.EMDJOR_2;

			public static POSAPI_VERSION posapi_Version = POSAPI_VERSION.POSAPI_2;

			public static string posapi3_URL_base = "http://localhost:7088/rest";

			public static string active_warehouse_merchantTin = string.Empty;

			public static string district_code = "0001";

			public static int auto_sync_VAT_time = 840;

			public static string FileArchive_Folder = string.Empty;

			public static string FileArchive_FolderLocal = "c:/attachments/";

			/// <summary>
			/// Backing fields for the upload and download properties. The getters of the username
			/// and password properties return the text "null" in place of these values while
			/// DBRes.conn is not open or activation has lapsed.
			/// </summary>
			private static string _FileArchive_UploadURL = "http://203.0.113.99/upload.php";

			private static string _FileArchive_Upload_UserName = "";

			private static string _FileArchive_Upload_Password = string.Empty;

			private static string _FileArchive_DownloadURL = "http://203.0.113.99/download_attachment.php?file_name={0}";

			private static string _Http_Upload_Username = string.Empty;

			private static string _Http_Upload_Password = string.Empty;

			private static string _Http_Upload_BaseURL;

			private static string _Http_Upload_DirOnRemote;

			public static bool import_before_export = true;

			public static bool IsExportCounting = false;

			public static bool is_import_user = false;

			public static bool is_only_import_price_from_0 = false;

			public static string ExportImport_Folder = string.Empty;

			private static string _ExportImport_UploadURL = "http://203.0.113.99/up.php";

			private static string _ExportImport_Upload_UserName = "";

			private static string _ExportImport_Upload_Password = string.Empty;

			private static string _ExportImport_DownloadURL = "http://203.0.113.99/download_attachment.php?file_name={0}";

			public static DateTime export_start_date = new DateTime(2000, 1, 1);

			public static int active_warehouse_id = -1;

			public static int PrinterPaperWidth = 5;

			public static bool IsShortBarimt = false;

			public static int BarimtMarginLeft = 37;

			public static int BarimtMarginRight = 37;

			public static string printer_name = string.Empty;

			public static bool IsCalcCost = false;

			public static bool IsRequirePartnerOnZeeleer = false;

			public static bool IsSamePriceChecked = false;

			public static bool IsRestrictBaraaByAccmove = false;

			public static bool IsPrintBarimt = false;

			public static bool IsStopQty = false;

			public static int backup_interval = 180;

			public static bool IsCalcMinus = true;

			public static string pos_display_name = string.Empty;

			public static bool IsAutoLoadUldegdel = true;

			public static string CartReader_PortName = string.Empty;

			public static int barimt_print_count = 1;

			public static bool is_show_reclampanel = true;

			public static string nd_username = string.Empty;

			public static string nd_password = string.Empty;

			public static bool IsJorBarigchCanEditTsahim = false;

			public static int nd_send_interval = 120;

			public static bool IsConnectedDM = false;

			public static string DM_DBName = "DataMining";

			public static bool IsEPosConnected = false;

			public static string epos_bank = string.Empty;

			public static string epos_kanb_prg_name = string.Empty;

			public static string epos_reader_id = string.Empty;

			public static bool HasJor = false;

			public static int update_interval = 60;

			public static int suulgats_id = -1;

			/// <summary>
			/// The posapi values are typed as object, so they can also hold DBNull.
			/// _GetDravonixSuulgatsToken reads posapi_id through ISNULL with an empty-string
			/// fallback.
			/// </summary>
			public static object posapi_branchNo = null;

			public static object posapi_id = null;

			public static object posapi_regno = null;

			public static bool is_log_user_action = false;

			public static bool is_use_sale_price_unit = false;

			public static bool is_do_export_import = true;

			public static bool is_no_hasah_strict = false;

			public static bool is_refresh_home_auto = false;

			public static string FileArchive_UploadURL
			{
				get
				{
					return _FileArchive_UploadURL;
				}
				set
				{
					_FileArchive_UploadURL = value;
				}
			}

			/// <summary>
			/// The gated value is the four-letter string "null", not a null reference, so a null or
			/// emptiness test cannot tell the gated case from a real value.
			/// _IsProgramOpenedByValidAction decrypts the end date on every call to this getter.
			/// </summary>
			public static string FileArchive_Upload_UserName
			{
				get
				{
					if (DBRes.conn == null || (DBRes.conn != null && DBRes.conn.State != ConnectionState.Open) || !IsProgramOpenedByValidAction())
					{
						return "null";
					}
					return _FileArchive_Upload_UserName;
				}
				set
				{
					_FileArchive_Upload_UserName = value;
				}
			}

			public static string FileArchive_Upload_Password
			{
				get
				{
					if (DBRes.conn == null || (DBRes.conn != null && DBRes.conn.State != ConnectionState.Open) || !IsProgramOpenedByValidAction())
					{
						return "null";
					}
					return _FileArchive_Upload_Password;
				}
				set
				{
					_FileArchive_Upload_Password = value;
				}
			}

			public static string FileArchive_DownloadURL
			{
				get
				{
					return _FileArchive_DownloadURL;
				}
				set
				{
					_FileArchive_DownloadURL = value;
				}
			}

			public static string Http_Upload_Username
			{
				get
				{
					if (DBRes.conn == null || (DBRes.conn != null && DBRes.conn.State != ConnectionState.Open) || !IsProgramOpenedByValidAction())
					{
						return "null";
					}
					return _Http_Upload_Username;
				}
				set
				{
					_Http_Upload_Username = value;
				}
			}

			public static string Http_Upload_Password
			{
				get
				{
					if (DBRes.conn == null || (DBRes.conn != null && DBRes.conn.State != ConnectionState.Open) || !IsProgramOpenedByValidAction())
					{
						return "null";
					}
					return _Http_Upload_Password;
				}
				set
				{
					_Http_Upload_Password = value;
				}
			}

			public static string Http_Upload_BaseURL
			{
				get
				{
					return _Http_Upload_BaseURL;
				}
				set
				{
					_Http_Upload_BaseURL = value;
				}
			}

			public static string Http_Upload_DirOnRemote
			{
				get
				{
					return _Http_Upload_DirOnRemote;
				}
				set
				{
					_Http_Upload_DirOnRemote = value;
				}
			}

			public static string ExportImport_UploadURL
			{
				get
				{
					return _ExportImport_UploadURL;
				}
				set
				{
					_ExportImport_UploadURL = value;
				}
			}

			public static string ExportImport_Upload_UserName
			{
				get
				{
					if (DBRes.conn == null || (DBRes.conn != null && DBRes.conn.State != ConnectionState.Open) || !IsProgramOpenedByValidAction())
					{
						return "null";
					}
					return _ExportImport_Upload_UserName;
				}
				set
				{
					_ExportImport_Upload_UserName = value;
				}
			}

			public static string ExportImport_Upload_Password
			{
				get
				{
					if (DBRes.conn == null || (DBRes.conn != null && DBRes.conn.State != ConnectionState.Open) || !IsProgramOpenedByValidAction())
					{
						return "null";
					}
					return _ExportImport_Upload_Password;
				}
				set
				{
					_ExportImport_Upload_Password = value;
				}
			}

			public static string ExportImport_DownloadURL
			{
				get
				{
					return _ExportImport_DownloadURL;
				}
				set
				{
					_ExportImport_DownloadURL = value;
				}
			}

			public static decimal vat_percent { get; set; }

			/// <summary>
			/// Overwrites Params.txt next to the executable with one "name=value|" line per listed
			/// setting, in UTF-8. Booleans are written through ToString as True or False,
			/// export_start_date as yyyy-MM-dd, and each version enum as one of two coded strings.
			/// Credentials, URLs and several flags are not among the lines written.
			/// </summary>
			public static bool CreateOrSaveParamsFile()
			{
				string path = System.Windows.Forms.Application.StartupPath + "\\Params.txt";
				string[] contents = new string[]
				{
					"HasJor=" + HasJor + "|",
					"IsPrintBarimt=" + IsPrintBarimt + "|",
					"IsStopQty=" + IsStopQty + "|",
					"IsShortBarimt=" + IsShortBarimt + "|",
					"BarimtMarginLeft=" + BarimtMarginLeft + "|",
					"BarimtMarginRight=" + BarimtMarginRight + "|",
					"backup_interval=" + backup_interval + "|",
					"import_before_export=" + import_before_export + "|",
					"printer_name=" + printer_name + "|",
					"IsCalcMinus=" + IsCalcMinus + "|",
					"is_enable_VAT=" + is_enable_VAT + "|",
					"district_code=" + district_code + "|",
					"IsExportCounting=" + IsExportCounting + "|",
					"auto_sync_VAT_time=" + auto_sync_VAT_time + "|",
					"pos_display_name=" + pos_display_name + "|",
					"is_import_user=" + is_import_user + "|",
					"active_warehouse_id=" + active_warehouse_id + "|",
					"PrinterPaperWidth=" + PrinterPaperWidth + "|",
					"IsAutoLoadUldegdel=" + IsAutoLoadUldegdel + "|",
					"CartReader_PortName=" + CartReader_PortName + "|",
					"barimt_print_count=" + barimt_print_count + "|",
					"IsJorBarigchCanEditTsahim=" + IsJorBarigchCanEditTsahim + "|",
					"nd_send_interval=" + nd_send_interval + "|",
					"is_show_reclampanel=" + is_show_reclampanel + "|",
					"update_interval=" + update_interval + "|",
					"export_start_date=" + $"{export_start_date:yyyy-MM-dd}" + "|",
					"is_VAT_tulugch=" + is_VAT_tulugch + "|",
					"is_do_export_import=" + is_do_export_import + "|",
					"posapi_Version=" + ((posapi_Version == POSAPI_VERSION.POSAPI_2) ? StringDecoder.cc(1490114153) : StringDecoder.cc(1490114147)) + "|",
					"posapi3_URL_base=" + posapi3_URL_base + "|",
					"active_warehouse_merchantTin=" + active_warehouse_merchantTin + "|",
					"emdjor_Version=" + ((emdjor_Version == EMDJOR_VERSION.EMDJOR_2) ? StringDecoder.cc(1490114153) : StringDecoder.cc(1490114147)) + "|",
					"IsEPosConnected=" + IsEPosConnected + "|",
					"epos_bank=" + epos_bank + "|",
					"epos_kanb_prg_name=" + epos_kanb_prg_name + "|",
					"epos_reader_id=" + epos_reader_id + "|"
				};
				// Only IOException is caught and turned into a message with a false result. Other
				// failures, such as UnauthorizedAccessException on a read-only folder, propagate
				// to the caller.
				try
				{
					File.WriteAllLines(path, contents, Encoding.UTF8);
				}
				catch (IOException ex)
				{
					SetOrShowErrMsg("Параметр хадгалах үед алдаа гарлаа: " + ex.Message);
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Small stand-alone checks and lookups that touch no shared state.
		/// </summary>
		public class MiniFunc
		{
			/// <summary>
			/// True only when every character is an ASCII digit 0 to 9. "0123" passes, while "-1",
			/// "1.5" and " 7" fail. An empty string gives false, and a null string throws.
			/// </summary>
			public static bool IsNumeric(string Str)
			{
				if (Str.Length == 0)
				{
					return false;
				}
				for (int i = 0; i < Str.Length; i++)
				{
					if (Str[i] < '0' || Str[i] > '9')
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Linear scan that returns the index of the first row whose KeyFieldName equals KeyID,
			/// or -1. The (int) cast needs the column to hold boxed int values, so a DBNull or long
			/// cell throws InvalidCastException before any later row is checked.
			/// </summary>
			public static int GetTableRowIndex(DataTable dt, int KeyID, string KeyFieldName)
			{
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					if ((int)dt.Rows[i][KeyFieldName] == KeyID)
					{
						return i;
					}
				}
				return -1;
			}

			/// <summary>
			/// Builds a quoted SQL date literal without zero padding. Month 3 and day 5 give a
			/// literal ending in -3-5', which SQL Server still reads as year-month-day.
			/// </summary>
			public static string DateToStr(DateTime Date)
			{
				return "'" + Date.Year + "-" + Date.Month + "-" + Date.Day + "'";
			}

			public static bool isFloat(string str)
			{
				try
				{
					Convert.ToDouble(str);
				}
				catch
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Shape of the JSON returned by the company-name lookup that GetCompanyNameFromServer2
		/// deserializes. Newtonsoft matches property names to JSON keys without regard to case.
		/// </summary>
		public class TaxNameServiceRes
		{
			private string _vatpayerRegisteredDate;

			private bool _receiptFound;

			private bool _citypayer;

			private bool _found;

			private string _lastReceiptDate;

			private bool _vatpayer;

			private string _name;

			public string vatpayerRegisteredDate
			{
				get
				{
					return _vatpayerRegisteredDate;
				}
				set
				{
					_vatpayerRegisteredDate = value;
				}
			}

			public bool receiptFound
			{
				get
				{
					return _receiptFound;
				}
				set
				{
					_receiptFound = value;
				}
			}

			public bool citypayer
			{
				get
				{
					return _citypayer;
				}
				set
				{
					_citypayer = value;
				}
			}

			public bool found
			{
				get
				{
					return _found;
				}
				set
				{
					_found = value;
				}
			}

			public string lastReceiptDate
			{
				get
				{
					return _lastReceiptDate;
				}
				set
				{
					_lastReceiptDate = value;
				}
			}

			public bool vatpayer
			{
				get
				{
					return _vatpayer;
				}
				set
				{
					_vatpayer = value;
				}
			}

			public string name
			{
				get
				{
					return _name;
				}
				set
				{
					_name = value;
				}
			}
		}

		/// <summary>
		/// Deserialized reply of the api/exec_query_full endpoint. results holds one entry for each
		/// result set the query produced.
		/// </summary>
		public class exec_query_full_output
		{
			private bool _is_succeeded;

			private string _msg;

			private List<exec_query_full_output_datatable> _results;

			public bool is_succeeded
			{
				get
				{
					return _is_succeeded;
				}
				set
				{
					_is_succeeded = value;
				}
			}

			public string msg
			{
				get
				{
					return _msg;
				}
				set
				{
					_msg = value;
				}
			}

			public List<exec_query_full_output_datatable> results
			{
				get
				{
					return _results;
				}
				set
				{
					_results = value;
				}
			}
		}

		/// <summary>
		/// One result set of the query reply, in positional form that _webapi_dbres_fill_full turns
		/// into a DataTable.
		/// </summary>
		public class exec_query_full_output_datatable
		{
			/// <summary>
			/// Each inner list describes one column: index 0 holds its name and index 1 a type word
			/// such as "int" or "decimal".
			/// </summary>
			private List<List<string>> _columns;

			/// <summary>
			/// Each inner list is one row, with values in the same order as columns. Rows are read
			/// by column position, not by name.
			/// </summary>
			private List<List<object>> _rows;

			public List<List<string>> columns
			{
				get
				{
					return _columns;
				}
				set
				{
					_columns = value;
				}
			}

			public List<List<object>> rows
			{
				get
				{
					return _rows;
				}
				set
				{
					_rows = value;
				}
			}
		}

		/// <summary>
		/// Request body for api/exec_query_full. It is serialized by Newtonsoft with these field
		/// names as JSON keys, so renaming a field changes what the server receives.
		/// </summary>
		public class exec_sql_input_full
		{
			public string db_server_name = string.Empty;

			public string db_name = string.Empty;

			public string query = string.Empty;

			public bool is_stored_procedure;

			public List<sql_param> sql_params;

			public string access_code = string.Empty;

			public bool is_check_permission;

			/// <summary>
			/// Creates the list on first use, so a request built without parameters serializes
			/// sql_params as null.
			/// </summary>
			public void add_param(string _name, string _type, int _length, object _value)
			{
				if (sql_params == null)
				{
					sql_params = new List<sql_param>();
				}
				sql_params.Add(new sql_param(_name, _type, _length, _value));
			}
		}

		/// <summary>
		/// One query parameter sent to the web API. type is a free-form type word and length its
		/// size, both passed through unchanged.
		/// </summary>
		public class sql_param
		{
			public string name = string.Empty;

			public string type = string.Empty;

			public int length;

			/// <summary>
			/// The default DBNull.Value is kept when webapi_add_sql_param is called without a value
			/// and the returned object's value is never set.
			/// </summary>
			public object value = DBNull.Value;

			public sql_param(string _name, string _type, int _length, object _value)
			{
				name = _name;
				type = _type;
				length = _length;
				value = _value;
			}
		}

		public enum ProgramCode
		{
			ORIONPHARM = 0,
			DRAVONIXFinance = 1
		}

		/// <summary>
		/// Body posted to api/suulgats_connect to obtain a bearer token. enddate is the decoded
		/// form of enddate_encoded, so both describe the same activation end.
		/// </summary>
		public class tSuulgats_Info
		{
			public string claimer_type = string.Empty;

			public string regno = string.Empty;

			public string hdd_id_encoded = string.Empty;

			public string enddate_encoded = string.Empty;

			public DateTime enddate;

			public string posapi_id = string.Empty;

			public string db_name = string.Empty;

			public string db_server = string.Empty;

			public string program_code = string.Empty;

			public int active_warehouse_id;

			public object usrn;

			public object pwd;
		}

		/// <summary>
		/// Category passed to the onWriteLog event. Only ErrorMessage is used in this class.
		/// </summary>
		public enum HomeMessageType
		{
			ErrorMessage,
			LogMessage,
			HasahCount,
			ZahialahCount,
			TatahCount,
			ReceivedOrderCount,
			SentOrderNotifCount,
			ServerBroadcast,
			ActiveReclam
		}

		/// <summary>
		/// Claims read from the middle segment of a JWT. _is_token_valid uses only exp, read as a
		/// decimal string of Unix seconds.
		/// </summary>
		public class JWT_Token_Payload
		{
			public string sub = string.Empty;

			public string jti = string.Empty;

			public string iat = string.Empty;

			public string user_id = string.Empty;

			public string loginname = string.Empty;

			public string display_name = string.Empty;

			public string exp = string.Empty;

			public string iss = string.Empty;

			public string aud = string.Empty;
		}

		public static ProgramCode program_code = ProgramCode.ORIONPHARM;

		private static string _dravonix_token = string.Empty;

		private static string _dravonix_webapi_url = "http://203.0.113.99:9018/";

		/// <summary>
		/// One HttpClient shared by the token request and all web API queries. It is created on
		/// first use, and its default Authorization header carries the current bearer token for
		/// every later request.
		/// </summary>
		private static HttpClient _http_Client = null;

		public bool IsDBChanged = false;

		/// <summary>
		/// Holds DBNull.Value and null once the first FormPlugin has been constructed. ISNULL,
		/// NULLIF and many checks use NULL.Contains(x) to mean "null or DBNull". Before any form
		/// exists the list is empty and Contains returns false for everything.
		/// </summary>
		public static List<object> NULL = new List<object>();

		private bool _is_only_can_insert;

		private System.Runtime.InteropServices.GuidAttribute _ModuleGUID;

		/// <summary>
		/// Set by ShowDialog(sender, ...) just before the dialog opens, so it is already filled
		/// when the derived form's load handlers run.
		/// </summary>
		public object[] paramList;

		/// <summary>
		/// Filled by the derived form before it closes. ShowDialog(sender, ...) returns it inside
		/// the ModuleResult.
		/// </summary>
		public object[] resultList;

		/// <summary>
		/// Non-null only while ShowLoading's dialog is open. SetOrShowErrMsg and the connection
		/// helpers check it to store errors instead of showing message boxes.
		/// </summary>
		public static FLoadingForm fLoadingForm = null;

		public static string last_successfull_update_no = string.Empty;

		public bool isLoading = true;

		public static int UserID;

		/// <summary>
		/// This form's own connection. The Conn setter also copies the value into DBRes.conn, so
		/// assigning Conn on any form changes the connection that every static helper uses.
		/// </summary>
		private SqlConnection _Conn = new SqlConnection();

		private readonly string _activationkey = StringDecoder.cc(1490114988);

		private readonly string _arg1 = StringDecoder.cc(1490114573);

		private bool _isBatlah;

		private bool _isEditable;

		private bool _isDeletable;

		private bool _isPrintable;

		/// <summary>
		/// These two flags start as true while the other permission flags start as false.
		/// SetPermissionVars changes a flag only when its column is non-null, so a NULL column
		/// leaves this default in place.
		/// </summary>
		private bool _is_can_repair_others = true;

		private bool _is_can_see_cost = true;

		/// <summary>
		/// Static activation state shared by all forms. activation_end_date_encoded is decrypted by
		/// _decode and compared with the current time in _IsProgramOpenedByValidAction.
		/// </summary>
		private static int _activation_id = -1;

		private static string _hdd_id_encoded = string.Empty;

		private static string _activation_end_date_encoded = string.Empty;

		public XtraForm _parent_form;

		public List<sql_param> webapi_sql_params;

		public static string UserRole = string.Empty;

		public static string UserLoginName = string.Empty;

		public static string local_macAddress = string.Empty;

		public static bool is_internet_has_problem = false;

		/// <summary>
		/// These company values are typed as object and start as DBNull, so readers go through
		/// ISNULL or ToString. DBNull.ToString() gives an empty string.
		/// </summary>
		private static object _com_regno = DBNull.Value;

		private static bool _is_db_online = false;

		private static object _com_hdd_id = DBNull.Value;

		private static object _com_server = DBNull.Value;

		private static bool _com_is_supplier = false;

		/// <summary>
		/// Connection string remembered from the last non-empty string passed to ConnectToInnerDB.
		/// Later calls with an empty string reuse it, but only while activation is valid.
		/// </summary>
		private static string _inner_db_connStr = string.Empty;

		public static Print PrintForm = null;

		/// <summary>
		/// Gated like the credential properties: the getter returns the text "null" unless
		/// DBRes.conn is open and activation is valid, while the setter always stores. "null"
		/// contains no dot, so _is_token_valid rejects it.
		/// </summary>
		public static string dravonix_token
		{
			get
			{
				if (DBRes.conn == null || (DBRes.conn != null && DBRes.conn.State != ConnectionState.Open) || !IsProgramOpenedByValidAction())
				{
					return "null";
				}
				return _dravonix_token;
			}
			set
			{
				_dravonix_token = value;
			}
		}

		public static string dravonix_webapi_url
		{
			get
			{
				if (DBRes.conn == null || (DBRes.conn != null && DBRes.conn.State != ConnectionState.Open) || !IsProgramOpenedByValidAction())
				{
					return "null";
				}
				return _dravonix_webapi_url;
			}
			set
			{
				_dravonix_webapi_url = value;
			}
		}

		/// <summary>
		/// Returns a null reference, not the stored client, while DBRes.conn is closed or
		/// activation has lapsed. The setter always stores.
		/// </summary>
		public static HttpClient http_Client
		{
			get
			{
				if (DBRes.conn == null || (DBRes.conn != null && DBRes.conn.State != ConnectionState.Open) || !IsProgramOpenedByValidAction())
				{
					return null;
				}
				return _http_Client;
			}
			set
			{
				_http_Client = value;
			}
		}

		/// <summary>
		/// Host hook that opens another module by name. ShowModule, and through it
		/// UpdateProductCost and OpenExtForm, depend on a subscriber being attached.
		/// </summary>
		public static event TOnSenderCallModule onSenderCallModule;

		/// <summary>
		/// Log sink used when errors must not pop up. Its nine arguments are the text, a
		/// HomeMessageType, a colour, three flags and three further values.
		/// </summary>
		public static event TOnWriteLog onWriteLog;

		/// <summary>
		/// Per-form event raised by _ActionBridge with whatever arguments the caller passes.
		/// </summary>
		public event TOnActionBridge onActionBridge;

		/// <summary>
		/// Raised by _ConnectToInnerDB when a retry opens a connection built from the remembered
		/// connection string.
		/// </summary>
		public static event TonReConnectToDB onReConnectToDB;

		/// <summary>
		/// The setter writes both this form's connection and the shared DBRes.conn, which also
		/// changes the connection the short DBRes.Fill and fillQuery12 overloads use.
		/// </summary>
		public SqlConnection Conn
		{
			get
			{
				return _Conn;
			}
			set
			{
				_Conn = value;
				DBRes.conn = value;
			}
		}

		public static int activation_id
		{
			get
			{
				return _activation_id;
			}
			set
			{
				_activation_id = value;
			}
		}

		public static string hdd_id_encoded
		{
			get
			{
				return _hdd_id_encoded;
			}
			set
			{
				_hdd_id_encoded = value;
			}
		}

		public static string activation_end_date_encoded
		{
			get
			{
				return _activation_end_date_encoded;
			}
			set
			{
				_activation_end_date_encoded = value;
			}
		}

		public string activationkey => _activationkey;

		public string arg1 => _arg1;

		public System.Runtime.InteropServices.GuidAttribute ModuleGUID
		{
			get
			{
				return _ModuleGUID;
			}
			set
			{
				_ModuleGUID = value;
			}
		}

		public bool isPrintable
		{
			get
			{
				return _isPrintable;
			}
			set
			{
				_isPrintable = value;
			}
		}

		public bool isDeletable
		{
			get
			{
				return _isDeletable;
			}
			set
			{
				_isDeletable = value;
			}
		}

		public bool isEditable
		{
			get
			{
				return _isEditable;
			}
			set
			{
				_isEditable = value;
			}
		}

		public bool isBatlah
		{
			get
			{
				return _isBatlah;
			}
			set
			{
				_isBatlah = value;
			}
		}

		public bool is_can_see_cost
		{
			get
			{
				return _is_can_see_cost;
			}
			set
			{
				_is_can_see_cost = value;
			}
		}

		public bool is_only_can_insert
		{
			get
			{
				return _is_only_can_insert;
			}
			set
			{
				_is_only_can_insert = value;
			}
		}

		public bool is_can_repair_others
		{
			get
			{
				return _is_can_repair_others;
			}
			set
			{
				_is_can_repair_others = value;
			}
		}

		public static object com_regno
		{
			get
			{
				return _com_regno;
			}
			set
			{
				_com_regno = value;
			}
		}

		public static bool is_db_online
		{
			get
			{
				return _is_db_online;
			}
			set
			{
				_is_db_online = value;
			}
		}

		public static object com_hdd_id
		{
			get
			{
				return _com_hdd_id;
			}
			set
			{
				_com_hdd_id = value;
			}
		}

		public static object com_server
		{
			get
			{
				return _com_server;
			}
			set
			{
				_com_server = value;
			}
		}

		public static bool com_is_supplier
		{
			get
			{
				return _com_is_supplier;
			}
			set
			{
				_com_is_supplier = value;
			}
		}

		/// <summary>
		/// Module forms stay out of the taskbar, open centred and cannot be minimized. The first
		/// construction fills the static NULL list.
		/// </summary>
		public FormPlugin()
		{
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterScreen;
			base.MinimizeBox = false;
			// NULL is static and shared by all instances. The Count check adds its two entries
			// only once, however many forms are constructed.
			if (FormPlugin.NULL.Count == 0)
			{
				FormPlugin.NULL.Add(DBNull.Value);
				FormPlugin.NULL.Add(null);
			}
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			ClientSize = new Size(292, 266);
			Name = StringDecoder.cc(1490114787);
			Activated += base_Activated;
			ResumeLayout(false);
		}

		private void base_Activated(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The true argument makes any call to this overload a compile-time error, which steers
		/// callers to ShowDialog(sender, ...) or another overload.
		/// </summary>
		[Obsolete("Энэ функцийг argument-тайгаар ашигла.", true)]
		public void Show(XtraForm parent)
		{
			base.MdiParent = parent;
			Show();
		}

		/// <summary>
		/// Returns null_value when vall is null or DBNull, and vall otherwise. For example
		/// ISNULL(DBNull.Value, "") gives "" and ISNULL(5, 0) gives 5.
		/// </summary>
		public static object ISNULL(object vall, object null_value)
		{
			if (NULL.Contains(vall))
			{
				return null_value;
			}
			return vall;
		}

		/// <summary>
		/// Turns a match with value_to_null into DBNull and passes null or DBNull input through
		/// unchanged. NULLIF(5, 5) and NULLIF("", "") both give DBNull.Value. A null value_to_null
		/// throws on GetType.
		/// </summary>
		public static object NULLIF(object vall, object value_to_null)
		{
			if (NULL.Contains(vall))
			{
				return vall;
			}
			// Strings are compared through ToString, so NULLIF(5, "5") gives DBNull. Other types
			// use Equals, which needs the same boxed type: a boxed int 0 against a boxed long 0
			// does not match.
			if ((value_to_null.GetType() == typeof(string) && vall.ToString() == value_to_null.ToString()) || (value_to_null.GetType() != typeof(string) && vall.Equals(value_to_null)))
			{
				return DBNull.Value;
			}
			return vall;
		}

		/// <summary>
		/// Stores the arguments, shows the form modally and turns the DialogResult into the
		/// same-named ModuleResultType, with resultList attached. Abort maps to
		/// ModuleResultType.About.
		/// </summary>
		public ModuleResult ShowDialog(object sender, params object[] _param)
		{
			paramList = _param;
			DialogResult dialogResult = ShowDialog();
			if (dialogResult == DialogResult.Abort)
			{
				return new ModuleResult(ModuleResultType.About, resultList);
			}
			if (dialogResult == DialogResult.Cancel)
			{
				return new ModuleResult(ModuleResultType.Cancel, resultList);
			}
			if (dialogResult == DialogResult.Ignore)
			{
				return new ModuleResult(ModuleResultType.Ignore, resultList);
			}
			if (dialogResult == DialogResult.No)
			{
				return new ModuleResult(ModuleResultType.No, resultList);
			}
			if (dialogResult == DialogResult.None)
			{
				return new ModuleResult(ModuleResultType.None, resultList);
			}
			if (dialogResult == DialogResult.OK)
			{
				return new ModuleResult(ModuleResultType.OK, resultList);
			}
			if (dialogResult == DialogResult.Retry)
			{
				return new ModuleResult(ModuleResultType.Retry, resultList);
			}
			if (dialogResult == DialogResult.Yes)
			{
				return new ModuleResult(ModuleResultType.Yes, resultList);
			}
			// Reached only for a DialogResult not listed above. That result carries no result
			// list.
			return new ModuleResult(ModuleResultType.NotHavePermission);
		}

		/// <summary>
		/// Passes the call to the host's onSenderCallModule handler. With no subscriber the result
		/// is NotHavePermission built without a result list.
		/// </summary>
		public static ModuleResult ShowModule(string moduleName, params object[] _param)
		{
			if (FormPlugin.onSenderCallModule != null)
			{
				return FormPlugin.onSenderCallModule(moduleName, _param);
			}
			return new ModuleResult(ModuleResultType.NotHavePermission);
		}

		/// <summary>
		/// Raises this form's onActionBridge with the same arguments, and does nothing when no
		/// handler is attached.
		/// </summary>
		public void _ActionBridge(params object[] _param)
		{
			if (this.onActionBridge != null)
			{
				this.onActionBridge(_param);
			}
		}

		/// <summary>
		/// The shorter overloads fill in null callbacks and a default loading message, then call
		/// the full overload.
		/// </summary>
		public static void ShowLoading(FLoadingForm.TheProcess _theProcess)
		{
			ShowLoading(_theProcess, null, null, "Өгөгдөл ачаалж байна");
		}

		public static void ShowLoading(FLoadingForm.TheProcess _theProcess, string message)
		{
			ShowLoading(_theProcess, null, null, message);
		}

		public static void ShowLoading(FLoadingForm.TheProcess _theProcess, FLoadingForm.TheActionIfSucceed _theActionIfSucceed)
		{
			ShowLoading(_theProcess, _theActionIfSucceed, null, "Өгөгдөл ачаалж байна");
		}

		public static void ShowLoading(FLoadingForm.TheProcess _theProcess, FLoadingForm.TheActionIfSucceed _theActionIfSucceed, string message)
		{
			ShowLoading(_theProcess, _theActionIfSucceed, null, message);
		}

		public static void ShowLoading(FLoadingForm.TheProcess _theProcess, FLoadingForm.TheActionIfSucceed _theActionIfSucceed, FLoadingForm.TheActionIfErrorOccured _theActionIfErrorOccured)
		{
			ShowLoading(_theProcess, _theActionIfSucceed, _theActionIfErrorOccured, "Өгөгдөл ачаалж байна");
		}

		/// <summary>
		/// Runs a process inside a modal FLoadingForm, then reports on it. Only one loading dialog
		/// can be open at a time. After it closes, any error message is shown and the error
		/// callback runs; otherwise the success callback runs and then any success message is
		/// shown.
		/// </summary>
		public static void ShowLoading(FLoadingForm.TheProcess _theProcess, FLoadingForm.TheActionIfSucceed _theActionIfSucceed, FLoadingForm.TheActionIfErrorOccured _theActionIfErrorOccured, string message)
		{
			// A second request while a loading dialog is open only shows a notice. The requested
			// process does not run and neither callback is called.
			if (fLoadingForm != null && !fLoadingForm.IsDisposed)
			{
				MessageBox.Show("Нөгөө ачаалж буй үйлдлийн дараа дахин ачаална уу.");
				return;
			}
			fLoadingForm = new FLoadingForm(_theProcess, _theActionIfSucceed, _theActionIfErrorOccured, message);
			fLoadingForm.ShowDialog();
			// Both messages are read before the form is disposed, and fLoadingForm is reset to
			// null, so later SetOrShowErrMsg calls show message boxes again.
			string success_msg = fLoadingForm.success_msg;
			string err_msg = fLoadingForm.err_msg;
			if (fLoadingForm != null)
			{
				if (!fLoadingForm.IsDisposed)
				{
					fLoadingForm.Dispose();
				}
				fLoadingForm = null;
			}
			if (err_msg != string.Empty)
			{
				// Drops the first two characters of err_msg before display. An error ends the
				// method, so the success callback and success message are skipped.
				MessageBox.Show(err_msg.Substring(2));
				if (_theActionIfErrorOccured != null)
				{
					_theActionIfErrorOccured();
				}
				return;
			}
			if (_theActionIfSucceed != null)
			{
				_theActionIfSucceed();
			}
			if (success_msg != string.Empty)
			{
				MessageBox.Show(success_msg);
			}
		}

		public static void SetOrShowErrMsg(string err_msg)
		{
			SetOrShowErrMsg(err_msg, IsSilent: false);
		}

		/// <summary>
		/// While a loading dialog is open the message is stored on it, replacing any earlier one,
		/// so the last error wins. IsSilent has no effect in that case. Otherwise the message box
		/// is owned by the active form if there is one, and IsSilent suppresses it.
		/// </summary>
		public static void SetOrShowErrMsg(string err_msg, bool IsSilent)
		{
			if (fLoadingForm == null)
			{
				if (!IsSilent)
				{
					if (Form.ActiveForm != null)
					{
						MessageBox.Show(Form.ActiveForm, err_msg);
					}
					else
					{
						MessageBox.Show(err_msg);
					}
				}
			}
			else
			{
				fLoadingForm.err_msg = err_msg;
			}
		}

		/// <summary>
		/// Does nothing when no loading dialog is open, so a process can report its progress
		/// whether or not it runs under ShowLoading.
		/// </summary>
		public static void SetProcessMsg(string process_msg)
		{
			if (fLoadingForm != null)
			{
				fLoadingForm.SetProcessMessage(process_msg);
			}
		}

		public static Common_Output GetDravonixSuulgatsToken()
		{
			return _GetDravonixSuulgatsToken();
		}

		/// <summary>
		/// Posts installation details to api/suulgats_connect. On a 2xx reply the body becomes the
		/// bearer token and is set as the shared client's default Authorization header. Failures
		/// come back in msg: a lapsed activation, a decode or field error while building the body,
		/// a non-2xx status with up to 150 characters of the body, a request exception, or an empty
		/// token. When the request fails and the connectivity probe also fails,
		/// is_internet_has_problem is set and a connectivity message replaces the text.
		/// </summary>
		private static Common_Output _GetDravonixSuulgatsToken()
		{
			Common_Output common_Output = new Common_Output();
			common_Output.is_succeeded = true;
			if (!IsProgramOpenedByValidAction())
			{
				common_Output.is_succeeded = false;
				common_Output.msg = "Функц ажиллуулах эрх байхгүй.";
				return common_Output;
			}
			tSuulgats_Info suulgats_Info;
			try
			{
				// Any exception while building the body ends the call with a failure result. This
				// covers an end date that does not decode, stored credentials that do not decrypt,
				// and DBRes.conn being null.
				suulgats_Info = new tSuulgats_Info
				{
					claimer_type = "pharmOfflineV2",
					regno = ISNULL(com_regno, string.Empty).ToString(),
					hdd_id_encoded = hdd_id_encoded,
					enddate_encoded = activation_end_date_encoded,
					enddate = Convert.ToDateTime(_decode(activation_end_date_encoded)),
					posapi_id = ISNULL(DefaultSettings.posapi_id, string.Empty).ToString(),
					db_name = DBRes.conn.Database,
					db_server = ISNULL(com_server, string.Empty).ToString(),
					program_code = "ORIONPHARM",
					active_warehouse_id = DefaultSettings.active_warehouse_id,
					usrn = _decode(StringDecoder.cc(1490115096)),
					pwd = _decode(StringDecoder.cc(1490115189))
				};
			}
			catch (Exception ex)
			{
				common_Output.is_succeeded = false;
				common_Output.msg = StringDecoder.cc(1490115286) + ex.Message;
				return common_Output;
			}
			// Creates the shared client on first use, with gzip and deflate decompression and a
			// no-cache request header.
			if (http_Client == null)
			{
				http_Client = new HttpClient(new HttpClientHandler
				{
					AutomaticDecompression = (DecompressionMethods.GZip | DecompressionMethods.Deflate)
				})
				{
					Timeout = TimeSpan.FromSeconds(6000.0)
				};
				http_Client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
				{
					NoCache = true
				};
			}
			common_Output.is_succeeded = true;
			try
			{
				// ServicePointManager.SecurityProtocol is process-wide, so this also limits every
				// other web request in the process to TLS 1.2.
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				using (StringContent content = new StringContent(JsonConvert.SerializeObject(suulgats_Info), Encoding.UTF8, "application/json"))
				{
					using (HttpResponseMessage httpResponseMessage = http_Client.PostAsync(dravonix_webapi_url + "api/suulgats_connect", content).Result)
					{
						if (httpResponseMessage.IsSuccessStatusCode)
						{
							// The token is stored even when the body is blank. The check further
							// down turns a blank token into a failure.
							dravonix_token = httpResponseMessage.Content.ReadAsStringAsync().Result;
							http_Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", dravonix_token);
						}
						else
						{
							common_Output.is_succeeded = false;
							string text = httpResponseMessage.Content.ReadAsStringAsync().Result;
							// Keeps at most the first 150 characters of the error body. For
							// example, a 401 reply with a 400-character body gives "401:" followed
							// by its first 150 characters.
							text = text.Substring(0, (text.Length <= 150) ? text.Length : 150);
							common_Output.msg = ((int)httpResponseMessage.StatusCode).ToString() + ":" + text;
						}
					}
				}
			}
			catch (Exception ex)
			{
				common_Output.is_succeeded = false;
				// HttpClient reports its own timeout as TaskCanceledException, which is why that
				// type marks the message as a timeout.
				bool is_timeout = ex is TaskCanceledException;
				string message = ex.InnerException?.Message;
				common_Output.msg = "Орион суулгацны сервер рүү холбогдоход алдаа гарууд. " + (is_timeout ? "(Хугацаа дууссан)" : string.Empty) + ex.Message + ((!string.IsNullOrEmpty(message)) ? ("---" + message) : string.Empty);
			}
			// A 2xx reply whose body is empty or only whitespace still counts as a failure.
			if (common_Output.is_succeeded && dravonix_token.Trim() == string.Empty)
			{
				common_Output.is_succeeded = false;
				common_Output.msg = "Серверээс буцаж ирсэн токен хоосон байна. Холболтод алдаа гарсан болов уу?";
				return common_Output;
			}
			// Reset on every call. It is set to true only when the request failed and the
			// connectivity probe failed as well.
			is_internet_has_problem = false;
			if (!common_Output.is_succeeded && !CheckForInternetConnection())
			{
				is_internet_has_problem = true;
				common_Output.msg = "Орион суулгацны сервер рүү холбогдоход алдаа гарууд. Интернэт холболтоо шалгаад дахин оролдоно уу.";
				return common_Output;
			}
			return common_Output;
		}

		public static bool IsTokenValid(string _token)
		{
			return _is_token_valid(_token);
		}

		/// <summary>
		/// Returns false for an empty token, a token with fewer than two dot-separated parts, or a
		/// token expiring within 10 seconds. To read exp it turns the base64url payload into
		/// standard base64 and deserializes the JSON. For example, a token expiring 5 seconds from
		/// now gives false, and one expiring in an hour passes the check.
		/// </summary>
		private static bool _is_token_valid(string _token)
		{
			try
			{
				if (_token == string.Empty)
				{
					return false;
				}
				// A JWT has the form header.payload.signature, and only the payload segment at
				// index 1 is decoded.
				string[] array = _token.Split('.');
				if (array.Length < 2)
				{
					return false;
				}
				// Base64url uses - and _ where standard base64 uses + and /, so both are swapped
				// back before decoding.
				string text = array[1].Replace('-', '+').Replace('_', '/');
				// Base64url drops the trailing = padding. A payload of length 22 gives 22 % 4 = 2
				// and gets "==", making 24. A remainder of 3 gets "=". A remainder of 1 cannot be
				// valid, and FromBase64String throws.
				switch (text.Length % 4)
				{
				case 2:
					text += "==";
					break;
				case 3:
					text += "=";
					break;
				}
				byte[] bytes = Convert.FromBase64String(text);
				JWT_Token_Payload jWT_Token_Payload = JsonConvert.DeserializeObject<JWT_Token_Payload>(Encoding.UTF8.GetString(bytes));
				// exp counts seconds since 1970-01-01 UTC. It is converted to local time and
				// compared with local now, and under 10 seconds left counts as expired.
				if ((new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((double)long.Parse(jWT_Token_Payload.exp)).ToLocalTime() - DateTime.Now).TotalSeconds < 10.0)
				{
					return false;
				}
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Queues a parameter on this form for its next webapi_dbres_fill_full. The value starts as
		/// DBNull and can be set on the returned object any time before that call, because
		/// serialization happens inside it.
		/// </summary>
		public sql_param webapi_add_sql_param(string name, string type, int length)
		{
			if (webapi_sql_params == null)
			{
				webapi_sql_params = new List<sql_param>();
			}
			sql_param param = new sql_param(name, type, length, DBNull.Value);
			webapi_sql_params.Add(param);
			return param;
		}

		public sql_param webapi_add_sql_param(string name, string type, int length, object value)
		{
			if (webapi_sql_params == null)
			{
				webapi_sql_params = new List<sql_param>();
			}
			sql_param param = new sql_param(name, type, length, value);
			webapi_sql_params.Add(param);
			return param;
		}

		/// <summary>
		/// These overloads fill in the defaults: a new DataSet, the table name "tTable", this
		/// form's queued parameters and an empty server name. The overload that takes a DataSet but
		/// no note labels errors with the database name followed by ". queryFillFull".
		/// </summary>
		public Common_Output webapi_dbres_fill_full(string _query, string _db_name, string _query_note)
		{
			return _webapi_dbres_fill_full(new DataSet(), _query, false, _db_name, "tTable", _query_note, webapi_sql_params, string.Empty);
		}

		public Common_Output webapi_dbres_fill_full(string _query, bool is_stored_procedure, string _db_name, string _query_note)
		{
			return _webapi_dbres_fill_full(new DataSet(), _query, is_stored_procedure, _db_name, "tTable", _query_note, webapi_sql_params, string.Empty);
		}

		public Common_Output webapi_dbres_fill_full(DataSet _ds, string _query, bool is_stored_procedure, string _db_name, string _table_name)
		{
			return _webapi_dbres_fill_full(_ds, _query, is_stored_procedure, _db_name, _table_name, _db_name + ". queryFillFull", webapi_sql_params, string.Empty);
		}

		public Common_Output webapi_dbres_fill_full(DataSet _ds, string _query, bool is_stored_procedure, string _db_name, string _table_name, string _query_note)
		{
			return _webapi_dbres_fill_full(_ds, _query, is_stored_procedure, _db_name, _table_name, _query_note, webapi_sql_params, string.Empty);
		}

		public Common_Output webapi_dbres_fill_full(DataSet _ds, string _query, bool is_stored_procedure, string _db_name, string _table_name, string _query_note, List<sql_param> _params)
		{
			return _webapi_dbres_fill_full(_ds, _query, is_stored_procedure, _db_name, _table_name, _query_note, _params, string.Empty);
		}

		public Common_Output webapi_dbres_fill_full(DataSet _ds, string _query, bool is_stored_procedure, string _db_name, string _table_name, string _query_note, List<sql_param> _params, string db_server_name)
		{
			return _webapi_dbres_fill_full(_ds, _query, is_stored_procedure, _db_name, _table_name, _query_note, _params, db_server_name);
		}

		/// <summary>
		/// Runs a query through the web API and rebuilds each returned result set as a DataTable in
		/// _ds. The method serializes the request, clears the parameter lists, posts through
		/// _webapi_run_query, then deserializes the reply. Server-side errors, deserialization
		/// errors and row conversion errors are prefixed with the query note and "--" when the note
		/// is not empty. On success msg stays empty.
		/// </summary>
		private Common_Output _webapi_dbres_fill_full(DataSet _ds, string _query, bool is_stored_procedure, string _db_name, string _table_name, string _query_note, List<sql_param> _params, string db_server_name)
		{
			Common_Output common_Output = new Common_Output();
			common_Output.is_succeeded = true;
			common_Output.msg = string.Empty;
			exec_sql_input_full input = new exec_sql_input_full();
			// The server name is sent only when it has non-blank text. Otherwise the JSON carries
			// the empty default.
			if (db_server_name != null && db_server_name.Trim() != string.Empty)
			{
				input.db_server_name = db_server_name;
			}
			input.db_name = _db_name;
			input.query = _query;
			input.sql_params = _params;
			input.is_stored_procedure = is_stored_procedure;
			// The access code is recomputed from the current date and time on every call through
			// GetDailyPwd.
			input.access_code = GetDailyPwd(DateTime.Now);
			input.is_check_permission = false;
			// The JSON is built before the clearing below, so it still contains every parameter
			// while the in-memory lists are emptied for the next call.
			string json_input = JsonConvert.SerializeObject(input);
			// input.sql_params and _params refer to the same list, and that list is usually
			// webapi_sql_params. Clearing it empties the queue on this form, and also a list the
			// caller passed in.
			if (input.sql_params != null)
			{
				input.sql_params.Clear();
			}
			if (_params != null)
			{
				_params.Clear();
				_params = null;
			}
			if (webapi_sql_params != null)
			{
				webapi_sql_params.Clear();
				webapi_sql_params = null;
			}
			// A failed request returns its HTTP status and message unchanged, without the query
			// note prefix.
			Common_Output query_output = _webapi_run_query("api/exec_query_full", json_input, _query_note);
			if (!query_output.is_succeeded)
			{
				common_Output.is_succeeded = false;
				common_Output.status_code = query_output.status_code;
				common_Output.msg = query_output.msg;
				return common_Output;
			}
			string msg = query_output.msg;
			exec_query_full_output output = null;
			try
			{
				output = JsonConvert.DeserializeObject<exec_query_full_output>(msg);
			}
			catch (Exception ex)
			{
				common_Output.is_succeeded = false;
				common_Output.msg = ((_query_note == string.Empty) ? string.Empty : (_query_note + "--")) + "Өгөгдлийн санд лавлагаа өгөхөд алдаа гарлаа:" + ex.Message;
				return common_Output;
			}
			if (!output.is_succeeded)
			{
				common_Output.is_succeeded = false;
				common_Output.msg = ((_query_note == string.Empty) ? string.Empty : (_query_note + "--")) + output.msg;
				return common_Output;
			}
			// The plain table name is removed even when several result sets arrive under suffixed
			// names, so a table from an earlier single-result call does not linger.
			if (_ds.Tables.IndexOf(_table_name) >= 0)
			{
				_ds.Tables.Remove(_table_name);
			}
			for (int i = 0; i < output.results.Count; i++)
			{
				exec_query_full_output_datatable result = output.results[i];
				// A single result set keeps the requested name. Several become name_0, name_1 and
				// so on: two result sets requested as "tTable" arrive as "tTable_0" and
				// "tTable_1".
				string result_table_name = ((output.results.Count != 1) ? (_table_name + "_" + i.ToString()) : _table_name);
				if (_ds.Tables.IndexOf(result_table_name) >= 0)
				{
					_ds.Tables.Remove(result_table_name);
				}
				DataTable dataTable = new DataTable();
				dataTable.TableName = result_table_name;
				// The source index of each column kept; those without a name or type are skipped.
				List<int> kept_columns = new List<int>();
				for (int j = 0; j < result.columns.Count; j++)
				{
					List<string> column = result.columns[j];
					// A column with a blank name or a blank type word is left out. kept_columns
					// keeps the source positions of the rest in order, so DataTable column k reads
					// from row position kept_columns[k].
					if (!(column[0].Trim() == string.Empty) && !(column[1].Trim() == string.Empty))
					{
						kept_columns.Add(j);
						DataColumn dataColumn = new DataColumn();
						dataColumn.ColumnName = column[0].Trim();
						// The type word decides the DataColumn type. Unknown words, such as
						// "nvarchar", fall back to string.
						switch (column[1])
						{
						case "int":
							dataColumn.DataType = typeof(int);
							break;
						case "datetime":
						case "date":
							dataColumn.DataType = typeof(DateTime);
							break;
						case "boolean":
						case "bool":
							dataColumn.DataType = typeof(bool);
							break;
						case "double":
							dataColumn.DataType = typeof(double);
							break;
						case "float":
							dataColumn.DataType = typeof(float);
							break;
						case "long":
							dataColumn.DataType = typeof(long);
							break;
						case "decimal":
							dataColumn.DataType = typeof(decimal);
							break;
						case "string":
							dataColumn.DataType = typeof(string);
							break;
						default:
							dataColumn.DataType = typeof(string);
							break;
						}
						dataTable.Columns.Add(dataColumn);
					}
				}
				try
				{
					foreach (List<object> row in result.rows)
					{
						DataRow dataRow = dataTable.NewRow();
						for (int k = 0; k < kept_columns.Count; k++)
						{
							int j = kept_columns[k];
							// A null, or a non-string value whose text is "DBNull.Value", becomes
							// DBNull. A string that reads "DBNull.Value" is stored as that text.
							if (row[j] == null || (!(row[j] is string) && row[j].ToString().Trim() == "DBNull.Value"))
							{
								dataRow[k] = DBNull.Value;
							}
							else
							{
								// The DataRow converts the value to the column's type. A value it
								// cannot convert throws, and the catch below turns the whole call
								// into a failure.
								dataRow[k] = row[j];
							}
						}
						dataTable.Rows.Add(dataRow);
					}
				}
				catch (Exception ex)
				{
					// Tables for earlier result sets have already been added to _ds, so after a
					// conversion failure the DataSet can hold a partial result.
					common_Output.is_succeeded = false;
					common_Output.msg = ((_query_note == string.Empty) ? string.Empty : (_query_note + "--")) + "Өгөгдлийн багцыг хөрвүүлэхэд алдаа гарлаа:" + ex.Message;
					return common_Output;
				}
				// The table is added only after all its rows converted, so a failing result set
				// leaves no table of its own behind.
				_ds.Tables.Add(dataTable);
			}
			return common_Output;
		}

		public Common_Output webapi_run_query(string url_route, string json_post_data, string action_name)
		{
			return _webapi_run_query(url_route, json_post_data, action_name);
		}

		/// <summary>
		/// Posts JSON to dravonix_webapi_url + url_route with the shared bearer token. On a 2xx
		/// reply msg holds the body; otherwise it holds action_name, a coded separator and the
		/// status code or exception text. The token is renewed first when _is_token_valid rejects
		/// it. The loop posts again only after a 401 that names an invalid or expired token and a
		/// successful renewal; every other outcome breaks out after the first attempt.
		/// </summary>
		private Common_Output _webapi_run_query(string url_route, string json_post_data, string action_name)
		{
			Common_Output common_Output = new Common_Output();
			common_Output.is_succeeded = false;
			// A failed renewal ends the call before anything is posted, with the renewal's
			// message.
			if (!_is_token_valid(dravonix_token))
			{
				Common_Output token_output = GetDravonixSuulgatsToken();
				if (!token_output.is_succeeded)
				{
					common_Output.is_succeeded = false;
					common_Output.msg = token_output.msg;
					return common_Output;
				}
			}
			// The same lazy creation as in _GetDravonixSuulgatsToken, so whichever method runs
			// first builds the client.
			if (http_Client == null)
			{
				http_Client = new HttpClient(new HttpClientHandler
				{
					AutomaticDecompression = (DecompressionMethods.GZip | DecompressionMethods.Deflate)
				})
				{
					Timeout = TimeSpan.FromSeconds(6000.0)
				};
				http_Client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
				{
					NoCache = true
				};
			}
			// Sets the header only if none is present. An existing header, possibly from an older
			// token, is kept until a 401 renewal below replaces it.
			if (http_Client.DefaultRequestHeaders.Authorization == null && dravonix_token != string.Empty)
			{
				http_Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", dravonix_token);
			}
			for (int i = 0; i < 3; i++)
			{
				try
				{
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
					using (StringContent content = new StringContent(json_post_data, Encoding.UTF8, "application/json"))
					{
						using (HttpResponseMessage httpResponseMessage = http_Client.PostAsync(dravonix_webapi_url + url_route, content).Result)
						{
							// Only a 2xx reply counts as success, and its body goes back unchanged
							// in msg.
							if (httpResponseMessage.IsSuccessStatusCode)
							{
								common_Output.msg = httpResponseMessage.Content.ReadAsStringAsync().Result;
								common_Output.is_succeeded = true;
							}
							else
							{
								common_Output.is_succeeded = false;
								common_Output.status_code = (int)httpResponseMessage.StatusCode;
								if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
								{
									// HttpResponseMessage.ToString() includes the status line and
									// headers but not the body, so the marker text has to appear
									// in a header such as WWW-Authenticate for the renewal path to
									// run.
									if (httpResponseMessage.ToString().IndexOf("invalid, expired, revoked") >= 0)
									{
										Common_Output token_output = GetDravonixSuulgatsToken();
										if (token_output.is_succeeded)
										{
											http_Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", dravonix_token);
											// With i = 0 and i = 1 the request is posted again
											// with the new token, and status_code is reset to 0.
											// If a 401 still comes back on the third attempt (i =
											// 2), msg asks the user to restart the program.
											if (i < 2)
											{
												common_Output.is_succeeded = true;
												common_Output.status_code = 0;
												continue;
											}
											common_Output.msg = action_name + StringDecoder.cc(1490112000) + (int)httpResponseMessage.StatusCode + ":Нэвтрэх эрх дуусгавар болсон байна. Програмаа дахин эхлүүлнэ үү.";
										}
										else
										{
											common_Output.msg = action_name + StringDecoder.cc(1490112000) + (int)httpResponseMessage.StatusCode + StringDecoder.cc(1490116977) + token_output.msg;
										}
									}
									else
									{
										common_Output.msg = action_name + StringDecoder.cc(1490112000) + (int)httpResponseMessage.StatusCode + ":" + httpResponseMessage.ReasonPhrase;
									}
								}
								else
								{
									// A non-401 error body is preferred. If it is blank, the
									// response's status line and headers are used, capped at 350
									// characters.
									string text = httpResponseMessage.Content.ReadAsStringAsync().Result;
									if (text.Trim() == string.Empty)
									{
										text = httpResponseMessage.ToString();
									}
									text = text.Substring(0, (text.Length <= 350) ? text.Length : 350);
									common_Output.msg = action_name + StringDecoder.cc(1490112000) + (int)httpResponseMessage.StatusCode + ":" + text;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					common_Output.is_succeeded = false;
					// HttpClient reports its own timeout as TaskCanceledException, which is why
					// that type marks the message as a timeout.
					bool is_timeout = ex is TaskCanceledException;
					string message = ex.InnerException?.Message;
					common_Output.msg = action_name + StringDecoder.cc(1490112000) + (is_timeout ? "(Хугацаа дууссан)" : string.Empty) + ex.Message + ((!string.IsNullOrEmpty(message)) ? ("---" + message) : string.Empty);
				}
				// Every path that does not continue ends the loop here, so only the 401 renewal
				// path posts more than once.
				break;
			}
			// When the request failed and the connectivity probe also fails, a connectivity
			// message replaces the specific error text.
			if (!common_Output.is_succeeded && !CheckForInternetConnection())
			{
				common_Output.msg = "Орион суулгацны сервер рүү холбогдоход алдаа гарууд. Интернэт холболтоо шалгаад дахин оролдоно уу.";
			}
			return common_Output;
		}

		public static DialogResult UpdateProductCost(string full_id, bool is_sto_move)
		{
			return _UpdateProductCost(full_id, is_sto_move, -1);
		}

		public static DialogResult UpdateProductCost(string full_id, bool is_sto_move, int warehouse_id)
		{
			return _UpdateProductCost(full_id, is_sto_move, warehouse_id);
		}

		/// <summary>
		/// Opens the module named UpdateProductCost through the host with the arguments [full_id,
		/// is_sto_move, warehouse_id]. The short overload passes -1 as the warehouse. The module's
		/// first result item must be a DialogResult. When the module returns no result list, the
		/// user sees a message and the result is DialogResult.None.
		/// </summary>
		private static DialogResult _UpdateProductCost(string full_id, bool is_sto_move, int warehouse_id)
		{
			object[] param = new object[3] { full_id, is_sto_move, warehouse_id };
			object[] moduleResultList = ShowModule("UpdateProductCost", param).resultList;
			if (moduleResultList == null)
			{
				MessageBox.Show("Функцыг ажиллуулах үед алдаа гарлаа!");
				return DialogResult.None;
			}
			return (DialogResult)moduleResultList[0];
		}

		/// <summary>
		/// Maps each character through AsciiToUnicodeChar. For example "àá" becomes "аб", and
		/// characters missing from the table pass through unchanged.
		/// </summary>
		public string ConvertAsciiToUnicode(string StringForConvert)
		{
			string text = string.Empty;
			for (int i = 0; i < StringForConvert.Length; i++)
			{
				text += AsciiToUnicodeChar(StringForConvert[i]);
			}
			return text;
		}

		/// <summary>
		/// Inverse direction of ConvertAsciiToUnicode, character by character. For the characters
		/// both tables list, each method undoes the other.
		/// </summary>
		public string ConvertUnicodeToAscii(string StringForConvert)
		{
			string text = string.Empty;
			for (int i = 0; i < StringForConvert.Length; i++)
			{
				text += UnicodeToAsciiChar(StringForConvert[i]);
			}
			return text;
		}

		/// <summary>
		/// Maps the listed Latin-1 letters and symbols to Cyrillic letters, including ө, ү, № and
		/// ₮, and returns any other character as it is.
		/// </summary>
		public char AsciiToUnicodeChar(char chr)
		{
			char result = chr;
			switch (chr)
			{
			case 'à':
				result = 'а';
				break;
			case 'á':
				result = 'б';
				break;
			case 'â':
				result = 'в';
				break;
			case 'ã':
				result = 'г';
				break;
			case 'ä':
				result = 'д';
				break;
			case 'å':
				result = 'е';
				break;
			case '¸':
				result = 'ё';
				break;
			case 'æ':
				result = 'ж';
				break;
			case 'ç':
				result = 'з';
				break;
			case 'è':
				result = 'и';
				break;
			case 'é':
				result = 'й';
				break;
			case 'ê':
				result = 'к';
				break;
			case 'ë':
				result = 'л';
				break;
			case 'ì':
				result = 'м';
				break;
			case 'í':
				result = 'н';
				break;
			case 'î':
				result = 'о';
				break;
			case 'º':
				result = 'ө';
				break;
			case 'ï':
				result = 'п';
				break;
			case 'ð':
				result = 'р';
				break;
			case 'ñ':
				result = 'с';
				break;
			case 'ò':
				result = 'т';
				break;
			case 'ó':
				result = 'у';
				break;
			case '¿':
				result = 'ү';
				break;
			case 'ô':
				result = 'ф';
				break;
			case 'õ':
				result = 'х';
				break;
			case 'ö':
				result = 'ц';
				break;
			case '÷':
				result = 'ч';
				break;
			case 'ø':
				result = 'ш';
				break;
			case 'ù':
				result = 'щ';
				break;
			case 'ú':
				result = 'ъ';
				break;
			case 'û':
				result = 'ы';
				break;
			case 'ü':
				result = 'ь';
				break;
			case 'ý':
				result = 'э';
				break;
			case 'þ':
				result = 'ю';
				break;
			case 'ÿ':
				result = 'я';
				break;
			case 'À':
				result = 'А';
				break;
			case 'Á':
				result = 'Б';
				break;
			case 'Â':
				result = 'В';
				break;
			case 'Ã':
				result = 'Г';
				break;
			case 'Ä':
				result = 'Д';
				break;
			case 'Å':
				result = 'Е';
				break;
			case '¨':
				result = 'Ё';
				break;
			case 'Æ':
				result = 'Ж';
				break;
			case 'Ç':
				result = 'З';
				break;
			case 'È':
				result = 'И';
				break;
			case 'É':
				result = 'Й';
				break;
			case 'Ê':
				result = 'К';
				break;
			case 'Ë':
				result = 'Л';
				break;
			case 'Ì':
				result = 'М';
				break;
			case 'Í':
				result = 'Н';
				break;
			case 'Î':
				result = 'О';
				break;
			case 'ª':
				result = 'Ө';
				break;
			case 'Ï':
				result = 'П';
				break;
			case 'Ð':
				result = 'Р';
				break;
			case 'Ñ':
				result = 'С';
				break;
			case 'Ò':
				result = 'Т';
				break;
			case 'Ó':
				result = 'У';
				break;
			case '¯':
				result = 'Ү';
				break;
			case 'Ô':
				result = 'Ф';
				break;
			case 'Õ':
				result = 'Х';
				break;
			case 'Ö':
				result = 'Ц';
				break;
			case '×':
				result = 'Ч';
				break;
			case 'Ø':
				result = 'Ш';
				break;
			case 'Ù':
				result = 'Щ';
				break;
			case 'Ú':
				result = 'Ъ';
				break;
			case 'Û':
				result = 'Ы';
				break;
			case 'Ü':
				result = 'Ь';
				break;
			case 'Ý':
				result = 'Э';
				break;
			case 'Þ':
				result = 'Ю';
				break;
			case 'ß':
				result = 'Я';
				break;
			// These punctuation cases map each character to itself, so they behave the same as the
			// default.
			case '=':
				result = '=';
				break;
			case '¹':
				result = '№';
				break;
			case '-':
				result = '-';
				break;
			case '"':
				result = '"';
				break;
			case '¥':
				result = '₮';
				break;
			case ':':
				result = ':';
				break;
			case '.':
				result = '.';
				break;
			case '_':
				result = '_';
				break;
			case ',':
				result = ',';
				break;
			case '%':
				result = '%';
				break;
			case '?':
				result = '?';
				break;
			}
			return result;
		}

		/// <summary>
		/// Mirror of AsciiToUnicodeChar: each listed Cyrillic letter or symbol goes back to the
		/// character the forward table maps to it.
		/// </summary>
		public char UnicodeToAsciiChar(char chr)
		{
			char result = chr;
			switch (chr)
			{
			case 'а':
				result = 'à';
				break;
			case 'б':
				result = 'á';
				break;
			case 'в':
				result = 'â';
				break;
			case 'г':
				result = 'ã';
				break;
			case 'д':
				result = 'ä';
				break;
			case 'е':
				result = 'å';
				break;
			case 'ё':
				result = '¸';
				break;
			case 'ж':
				result = 'æ';
				break;
			case 'з':
				result = 'ç';
				break;
			case 'и':
				result = 'è';
				break;
			case 'й':
				result = 'é';
				break;
			case 'к':
				result = 'ê';
				break;
			case 'л':
				result = 'ë';
				break;
			case 'м':
				result = 'ì';
				break;
			case 'н':
				result = 'í';
				break;
			case 'о':
				result = 'î';
				break;
			case 'ө':
				result = 'º';
				break;
			case 'п':
				result = 'ï';
				break;
			case 'р':
				result = 'ð';
				break;
			case 'с':
				result = 'ñ';
				break;
			case 'т':
				result = 'ò';
				break;
			case 'у':
				result = 'ó';
				break;
			case 'ү':
				result = '¿';
				break;
			case 'ф':
				result = 'ô';
				break;
			case 'х':
				result = 'õ';
				break;
			case 'ц':
				result = 'ö';
				break;
			case 'ч':
				result = '÷';
				break;
			case 'ш':
				result = 'ø';
				break;
			case 'щ':
				result = 'ù';
				break;
			case 'ъ':
				result = 'ú';
				break;
			case 'ы':
				result = 'û';
				break;
			case 'ь':
				result = 'ü';
				break;
			case 'э':
				result = 'ý';
				break;
			case 'ю':
				result = 'þ';
				break;
			case 'я':
				result = 'ÿ';
				break;
			case 'А':
				result = 'À';
				break;
			case 'Б':
				result = 'Á';
				break;
			case 'В':
				result = 'Â';
				break;
			case 'Г':
				result = 'Ã';
				break;
			case 'Д':
				result = 'Ä';
				break;
			case 'Е':
				result = 'Å';
				break;
			case 'Ё':
				result = '¨';
				break;
			case 'Ж':
				result = 'Æ';
				break;
			case 'З':
				result = 'Ç';
				break;
			case 'И':
				result = 'È';
				break;
			case 'Й':
				result = 'É';
				break;
			case 'К':
				result = 'Ê';
				break;
			case 'Л':
				result = 'Ë';
				break;
			case 'М':
				result = 'Ì';
				break;
			case 'Н':
				result = 'Í';
				break;
			case 'О':
				result = 'Î';
				break;
			case 'Ө':
				result = 'ª';
				break;
			case 'П':
				result = 'Ï';
				break;
			case 'Р':
				result = 'Ð';
				break;
			case 'С':
				result = 'Ñ';
				break;
			case 'Т':
				result = 'Ò';
				break;
			case 'У':
				result = 'Ó';
				break;
			case 'Ү':
				result = '¯';
				break;
			case 'Ф':
				result = 'Ô';
				break;
			case 'Х':
				result = 'Õ';
				break;
			case 'Ц':
				result = 'Ö';
				break;
			case 'Ч':
				result = '×';
				break;
			case 'Ш':
				result = 'Ø';
				break;
			case 'Щ':
				result = 'Ù';
				break;
			case 'Ъ':
				result = 'Ú';
				break;
			case 'Ы':
				result = 'Û';
				break;
			case 'Ь':
				result = 'Ü';
				break;
			case 'Э':
				result = 'Ý';
				break;
			case 'Ю':
				result = 'Þ';
				break;
			case 'Я':
				result = 'ß';
				break;
			case '=':
				result = '=';
				break;
			case '№':
				result = '¹';
				break;
			case '-':
				result = '-';
				break;
			case '"':
				result = '"';
				break;
			case '₮':
				result = '¥';
				break;
			case ':':
				result = ':';
				break;
			case '.':
				result = '.';
				break;
			case '_':
				result = '_';
				break;
			case ',':
				result = ',';
				break;
			case '%':
				result = '%';
				break;
			case '?':
				result = '?';
				break;
			}
			return result;
		}

		public string GetDateEditMask()
		{
			string separator = "-";
			return string.Format(StringDecoder.cc(1490116720), StringDecoder.cc(1490116746), separator, StringDecoder.cc(1490116781), separator, StringDecoder.cc(1490116806));
		}

		public void SetFocusNewRow_OnGrid(GridView view, DataTable dt, object new_id, string key_column_name)
		{
			SetFocusNewRow_OnGrid(view, dt, new_id, key_column_name, value_is_str: false);
		}

		/// <summary>
		/// Focuses the grid row whose key column equals new_id and does nothing when no row
		/// matches. isLoading is true while the focus moves and false afterwards, even if it was
		/// true before the call.
		/// </summary>
		public void SetFocusNewRow_OnGrid(GridView view, DataTable dt, object new_id, string key_column_name, bool value_is_str)
		{
			isLoading = true;
			DataRow[] rows;
			if (!value_is_str)
			{
				// Numeric keys go into the filter unquoted, for example id=42. String keys are
				// wrapped in single quotes, for example code='A1'.
				rows = dt.Select(key_column_name + "=" + new_id.ToString());
			}
			else
			{
				rows = dt.Select(key_column_name + "='" + new_id.ToString() + "'");
			}
			if (rows.Length != 0)
			{
				// GetRowHandle turns the row's index in the data source into the grid's handle,
				// which accounts for the view's sorting and grouping.
				view.FocusedRowHandle = view.GetRowHandle(dt.Rows.IndexOf(rows[0]));
			}
			isLoading = false;
		}

		/// <summary>
		/// full_id starts with a warehouse id followed by an underscore. "12_345" is local when
		/// active_warehouse_id is 12. An active id of -1 always gives false.
		/// </summary>
		public bool CheckOriginIsHere(string full_id)
		{
			if (DefaultSettings.active_warehouse_id > -1 && full_id.Split('_')[0] == DefaultSettings.active_warehouse_id.ToString())
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks a 10-digit number whose digits 2-3, 4-5 and 6-7 encode year, month and day.
		/// Months 1 to 12 mean a year in the 1900s, and months 21 to 32 mean month minus 20 in the
		/// 2000s. Any other length, or any non-digit, fails.
		/// </summary>
		public bool CheckRegno(string regno)
		{
			if (regno.Length == 10 && Regex.Match(regno, "^[0-9]*$").Success)
			{
				int year = Convert.ToInt32(regno.Substring(2, 2));
				int month = Convert.ToInt32(regno.Substring(4, 2));
				int day = Convert.ToInt32(regno.Substring(6, 2));
				// Month 0 and months 13 to 20 are rejected, and so is anything above 32.
				if (month == 0 || (month > 12 && month <= 20) || month > 32)
				{
					return false;
				}
				// For example a month field of 25 becomes month 5, and year field 07 becomes 2007.
				// A 2000s year later than the current year is rejected.
				if (month > 12)
				{
					month -= 20;
					if (DateTime.Now.Year < year + 2000)
					{
						return false;
					}
					year += 2000;
				}
				else
				{
					year += 1900;
				}
				// DaysInMonth makes day 29 of month 2 valid only in a leap year. Day 0 is always
				// rejected.
				if (day == 0 || DateTime.DaysInMonth(year, month) < day)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies clock parts from systemdate into dd. The seconds part of systemdate is not the
		/// only thing it can take, depending on is_revise_hhmm.
		/// </summary>
		public DateTime ReviseDateTime(DateTime dd, DateTime systemdate, bool is_revise_hhmm)
		{
			if (is_revise_hhmm)
			{
				// Only the exact value 1899-12-30 00:00:00 counts as a date without a time. It
				// keeps its date and takes the hour, minute, second and millisecond of systemdate;
				// any other value is returned as it was.
				if (string.Format("{0:yyyy-MM-dd HH:mm:ss}", dd) == "1899-12-30 00:00:00")
				{
					dd = new DateTime(dd.Year, dd.Month, dd.Day, systemdate.Hour, systemdate.Minute, systemdate.Second, systemdate.Millisecond);
				}
			}
			else
			{
				// Keeps dd's date, hour and minute and takes the second and millisecond from
				// systemdate. dd at 10:15:00 with systemdate at xx:xx:42.300 gives 10:15:42.300.
				dd = new DateTime(dd.Year, dd.Month, dd.Day, dd.Hour, dd.Minute, systemdate.Second, systemdate.Millisecond);
			}
			return dd;
		}

		/// <summary>
		/// Checks an EAN-style check digit. Weights alternate 3 and 1, and the first weight is 3
		/// when length is even and 1 when it is odd. The check digit is (10 - sum % 10) % 10. A
		/// wrong length gives false, and a null string gives false through the catch.
		/// </summary>
		public static bool IsValidEan(string eanBarcode, int length)
		{
			try
			{
				// For "96385074" with length 8: the weights 3,1,3,1,3,1,3 over 9,6,3,8,5,0,7 give
				// 27+6+9+8+15+0+21 = 86, so the expected check digit is (10 - 6) % 10 = 4, which
				// matches the last digit.
				int weight = ((length % 2 == 0) ? 3 : 1);
				if (eanBarcode.Length != length)
				{
					return false;
				}
				// Each character becomes c - '0' without checking, so a letter gives a value
				// outside 0 to 9 and a wrong sum rather than an exception.
				int[] digits = eanBarcode.Select((char c) => c - '0').ToArray();
				int other_weight = ((weight == 3) ? 1 : 3);
				int check_digit = digits.Last();
				int weighted_sum = digits.Take(length - 1).Select((int step, int i) => step * ((i % 2 == 0) ? weight : other_weight)).Sum();
				int expected_check_digit = (10 - weighted_sum % 10) % 10;
				return check_digit == expected_check_digit;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Same digit test as MiniFunc.IsNumeric, except that an empty string gives true here.
		/// </summary>
		public static bool IsDigitsOnly(string str)
		{
			foreach (char c in str)
			{
				if (c < '0' || c > '9')
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Prepares text for a LIKE pattern inside single quotes. *, %, [ and ] are wrapped in
		/// brackets so they match literally, and apostrophes are doubled. For example 50%'s becomes
		/// 50[%]''s.
		/// </summary>
		public static string EscapeLikeValue(string valueWithoutWildcards)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < valueWithoutWildcards.Length; i++)
			{
				char c = valueWithoutWildcards[i];
				if (c == '*' || c == '%' || c == '[' || c == ']')
				{
					stringBuilder.Append('[').Append(c).Append(']');
				}
				else if (c == '\'')
				{
					stringBuilder.Append('\'').Append('\'');
				}
				else
				{
					stringBuilder.Append(c);
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Doubles apostrophes so that the value can sit between single quotes in an equality
		/// filter or SQL text. For example O'Neil becomes O''Neil. Other characters, wildcards
		/// included, are left as they are.
		/// </summary>
		public static string EscapeEqualOperator(string valueWithoutWildcards)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < valueWithoutWildcards.Length; i++)
			{
				char c = valueWithoutWildcards[i];
				if (c == '\'')
				{
					stringBuilder.Append('\'').Append('\'');
				}
				else
				{
					stringBuilder.Append(c);
				}
			}
			return stringBuilder.ToString();
		}

		public void SetPermissionVars()
		{
			SetPermissionVars(GetType().Namespace);
		}

		/// <summary>
		/// Loads the current user's permission flags for ModulePath. The parameterless overload
		/// passes the derived form's namespace. Only the first returned row is read. When the fill
		/// fails or returns no rows, every flag keeps its previous value.
		/// </summary>
		public void SetPermissionVars(string ModulePath)
		{
			DataSet dataSet = new DataSet();
			List<SqlParameter> list = new List<SqlParameter>();
			// The path is lower-cased before it is sent, so the stored procedure receives the same
			// value whatever the namespace's casing.
			AddParam(list, new SqlParameter("@path", SqlDbType.NVarChar, 100)).Value = ModulePath.ToLower();
			// UserID is inserted into the command text as a number, while the path travels as the
			// @path parameter that fillQuery12 attaches and then clears.
			if (!fillQuery12(dataSet, "dbo.usp_get_user_permission_usr_pms " + UserID + ",@path", "tTable", list) || dataSet.Tables["tTable"].Rows.Count <= 0)
			{
				return;
			}
			DataRow dataRow = dataSet.Tables["tTable"].Rows[0];
			// A NULL column leaves the flag unchanged. Any other value goes through
			// Convert.ToBoolean, so a bit column or a 0/1 integer both work.
			if (!NULL.Contains(dataRow["is_can_edit"]))
			{
				_isEditable = Convert.ToBoolean(dataRow["is_can_edit"]);
			}
			if (!NULL.Contains(dataRow["is_can_delete"]))
			{
				_isDeletable = Convert.ToBoolean(dataRow["is_can_delete"]);
			}
			if (!NULL.Contains(dataRow["is_can_print"]))
			{
				_isPrintable = Convert.ToBoolean(dataRow["is_can_print"]);
			}
			if (!NULL.Contains(dataRow["is_can_override"]))
			{
				_isBatlah = Convert.ToBoolean(dataRow["is_can_override"]);
			}
			if (!NULL.Contains(dataRow["is_can_see_cost"]))
			{
				_is_can_see_cost = Convert.ToBoolean(dataRow["is_can_see_cost"]);
			}
			if (!NULL.Contains(dataRow["is_only_can_insert"]))
			{
				_is_only_can_insert = Convert.ToBoolean(dataRow["is_only_can_insert"]);
			}
			if (!NULL.Contains(dataRow["is_can_repair_others"]))
			{
				_is_can_repair_others = Convert.ToBoolean(dataRow["is_can_repair_others"]);
			}
		}

		public static string DisableTriggers()
		{
			return _DisableTriggers();
		}

		/// <summary>
		/// Runs dbo.spSetTriggers 0 on DBRes.conn. It returns an empty string on success and "ERR в
		/// DisableTriggers:" plus the exception message on failure, never throwing. The command
		/// carries no transaction, so it fails while a local transaction is pending on that
		/// connection.
		/// </summary>
		private static string _DisableTriggers()
		{
			SqlCommand sqlCommand = new SqlCommand(string.Empty, DBRes.conn);
			sqlCommand.CommandText = "exec dbo.spSetTriggers 0";
			try
			{
				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				sqlCommand.Dispose();
				return "ERR в DisableTriggers:" + ex.Message;
			}
			sqlCommand.Dispose();
			return string.Empty;
		}

		public static string EnableTriggers()
		{
			return _EnableTriggers();
		}

		private static string _EnableTriggers()
		{
			// Runs dbo.spSetTriggers with 1, and adds a second argument of 1 when is_OF_DB is set.
			// It reports errors as text in the same way as _DisableTriggers.
			SqlCommand sqlCommand = new SqlCommand(string.Empty, DBRes.conn)
			{
				CommandText = "exec dbo.spSetTriggers 1" + (DefaultSettings.is_OF_DB ? " , 1" : string.Empty)
			};
			try
			{
				sqlCommand.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				sqlCommand.Dispose();
				return "ERR в EnableTriggers:" + ex.Message;
			}
			sqlCommand.Dispose();
			return string.Empty;
		}

		/// <summary>
		/// Looks up a company name by registration number with a blocking GET to the name lookup
		/// service. The result is either the name or an error text, so callers cannot tell a name
		/// from a message by type. A failed request returns a connectivity hint when the probe
		/// fails and the ERR-21 text otherwise.
		/// </summary>
		public static string GetCompanyNameFromServer(string regno)
		{
			WebRequest webRequest = WebRequest.Create("http://ebarimt.mn/api/info/check/getName?regNo=" + regno);
			WebResponse response = null;
			try
			{
				response = webRequest.GetResponse();
			}
			catch (Exception)
			{
				if (response != null)
				{
					try
					{
						response.Close();
					}
					catch
					{
					}
				}
				if (!CheckForInternetConnection())
				{
					return "Интернэт холболтоо шалгана уу";
				}
				return "ERR-21:Серверт холбогдоход алдаа гарлаа";
			}
			string result = string.Empty;
			try
			{
				StreamReader streamReader = new StreamReader(response.GetResponseStream());
				string text = streamReader.ReadToEnd();
				streamReader.Close();
				response.Close();
				// Takes the first quoted value after the "name" key. From
				// {"name":"ABC","found":true}, splitting on ':' gives "ABC","found" as the second
				// piece, and splitting that on '"' gives ABC. A name containing a colon or a quote
				// is cut short.
				result = text.Substring(text.IndexOf("\"name\"")).Split(':')[1].Split('"')[1];
			}
			catch
			{
				return "ERR-19:Серверийн хариуг лавлахад алдаа гарлаа";
			}
			return result;
		}

		/// <summary>
		/// Same lookup with the number trimmed and upper-cased, deserialized into
		/// TaxNameServiceRes. Any failure, including a non-2xx status that WebRequest raises as
		/// WebException, returns null.
		/// </summary>
		public static TaxNameServiceRes GetCompanyNameFromServer2(string regno)
		{
			TaxNameServiceRes result = null;
			try
			{
				WebResponse response = WebRequest.Create("http://ebarimt.mn/api/info/check/getName?regNo=" + regno.Trim().ToUpper()).GetResponse();
				StreamReader streamReader = new StreamReader(response.GetResponseStream());
				string text = streamReader.ReadToEnd();
				streamReader.Close();
				response.Close();
				result = JsonConvert.DeserializeObject<TaxNameServiceRes>(text);
			}
			catch
			{
				return null;
			}
			return result;
		}

		/// <summary>
		/// Fetches a merchant record by registration number. The endpoint prefix comes from
		/// StringDecoder and the number is trimmed and upper-cased. The JSON body replaces the
		/// result object entirely.
		/// </summary>
		public static Common_Output GetMerchantTIN_by_regno(string regno)
		{
			Common_Output common_Output = new Common_Output();
			WebResponse response = null;
			try
			{
				response = WebRequest.Create(StringDecoder.cc(1490119009) + regno.Trim().ToUpper()).GetResponse();
				StreamReader streamReader = new StreamReader(response.GetResponseStream());
				string value = streamReader.ReadToEnd();
				streamReader.Close();
				response.Close();
				common_Output = JsonConvert.DeserializeObject<Common_Output>(value);
			}
			catch (Exception ex)
			{
				common_Output.is_succeeded = false;
				if (response != null)
				{
					try
					{
						response.Close();
					}
					catch
					{
					}
				}
				if (!CheckForInternetConnection())
				{
					common_Output.msg = "Интернэт холболт эвдэрсэн байна. E-Barimt серверээс татахад алдаа гарлаа. Холболтоо шалгана уу.";
				}
				else
				{
					common_Output.msg = "E-Barimt серверийн хариуг лавлахад алдаа гарлаа. " + ex.Message;
				}
				return common_Output;
			}
			// After a successful read and parse, is_succeeded is set to true whatever value the
			// reply carried.
			common_Output.is_succeeded = true;
			return common_Output;
		}

		/// <summary>
		/// Decrypts a base64 string with TripleDES in ECB mode and ISO10126 padding, then reads the
		/// bytes back as UTF-32 text. Malformed base64 or a wrong key throws, and callers catch
		/// this as a failure.
		/// </summary>
		private static string _decode(string strEncrypted)
		{
			byte[] rgbKey;
			byte[] value = Convert.FromBase64String(strEncrypted);
			string sData = _GetFakeKey(StringDecoder.cc(1490118737));
			MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
			// The key is the 16-byte MD5 digest of the UTF-32 bytes of the shifted key text.
			// TripleDES accepts 16 bytes as a two-part key.
			rgbKey = mD5CryptoServiceProvider.ComputeHash(Encoding.UTF32.GetBytes(sData));
			mD5CryptoServiceProvider.Clear();
			TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider
			{
				Key = rgbKey,
				Mode = CipherMode.ECB,
				Padding = PaddingMode.ISO10126
			};
			byte[] bytes = tripleDESCryptoServiceProvider.CreateDecryptor().TransformFinalBlock(value, 0, value.Length);
			tripleDESCryptoServiceProvider.Clear();
			return Encoding.UTF32.GetString(bytes);
		}

		/// <summary>
		/// Moves each character up by 2, 4, 6 and so on according to its position. "AA" becomes
		/// "CE".
		/// </summary>
		private static string _GetFakeKey(string sData)
		{
			string text = string.Empty;
			for (int i = 0; i < sData.Length; i++)
			{
				text += char.ConvertFromUtf32(sData[i] + (i + 1) * 2);
			}
			return text;
		}

		public static Common_Output ConnectToInnerDB(string caller_form_name)
		{
			return _ConnectToInnerDB(string.Empty, caller_form_name);
		}

		public static Common_Output ConnectToInnerDB(string __conn_str, string caller_form_name)
		{
			return _ConnectToInnerDB(__conn_str, caller_form_name);
		}

		/// <summary>
		/// Opens a new SqlConnection and returns it in object_result. The caller owns it and must
		/// close it. An empty __conn_str reuses the remembered string and needs valid activation; a
		/// non-empty one is remembered for later calls.
		/// </summary>
		private static Common_Output _ConnectToInnerDB(string __conn_str, string caller_form_name)
		{
			Common_Output common_Output = new Common_Output();
			common_Output.status_code = 0;
			// The activation gate applies only when no connection string is given. An explicit
			// string is accepted even when activation has lapsed.
			if (__conn_str == string.Empty && !IsProgramOpenedByValidAction())
			{
				common_Output.msg = "Функц ажиллуулах эрх байхгүй.";
				common_Output.is_succeeded = false;
				return common_Output;
			}
			if (__conn_str != string.Empty)
			{
				_inner_db_connStr = __conn_str;
			}
			// The connection is built outside the try, so a malformed connection string throws to
			// the caller instead of returning a failure result.
			SqlConnection sqlConnection = new SqlConnection(_inner_db_connStr);
			try
			{
				sqlConnection.Open();
			}
			catch (SqlException ex)
			{
				try
				{
					sqlConnection.Close();
				}
				catch
				{
				}
				if (CheckForInternetConnection())
				{
					// A non-negative error number is returned in status_code without a retry. Only
					// negative numbers, taken as transport problems, get the single retry below.
					if (ex.Number >= 0)
					{
						common_Output.is_succeeded = false;
						common_Output.status_code = ex.Number;
						common_Output.msg = ((caller_form_name != string.Empty) ? (caller_form_name + ":") : string.Empty) + "Өгөгдлийн сантай холболт хийхэд алдаа гарлаа." + ex.Message;
						return common_Output;
					}
					// Waits 200 ms, then opens once more. A second failure returns a message that
					// asks the user to check the internet connection.
					Thread.Sleep(200);
					try
					{
						sqlConnection.Open();
					}
					catch (SqlException retry_ex)
					{
						common_Output.is_succeeded = false;
						common_Output.msg = ((caller_form_name != string.Empty) ? (caller_form_name + ":") : string.Empty) + "Өгөгдлийн сантай холбогдоход ахин алдаа гарлаа. Интернэт холболтоо шалгана уу." + retry_ex.Message;
						return common_Output;
					}
					if (sqlConnection.State == ConnectionState.Open)
					{
						common_Output.is_succeeded = true;
						common_Output.object_result = sqlConnection;
						// onReConnectToDB is raised only when the remembered connection string was
						// used. An explicit string does not notify the host.
						if (__conn_str == string.Empty)
						{
							FormPlugin.onReConnectToDB?.Invoke(sqlConnection, caller_form_name);
						}
						return common_Output;
					}
				}
				else
				{
					common_Output.is_succeeded = false;
					common_Output.msg = ((caller_form_name != string.Empty) ? (caller_form_name + ":") : string.Empty) + "Интернэт холболт эвдэрсэн, Өгөгдлийн сантай холболт хийхэд алдаа гарлаа.";
					return common_Output;
				}
			}
			catch (Exception ex)
			{
				try
				{
					sqlConnection.Close();
				}
				catch
				{
				}
				common_Output.is_succeeded = false;
				common_Output.msg = ((caller_form_name != string.Empty) ? (caller_form_name + ":") : string.Empty) + "Өгөгдлийн сантай холболт хийхэд алдаа гарлаа." + ex.Message;
				return common_Output;
			}
			common_Output.is_succeeded = true;
			common_Output.object_result = sqlConnection;
			return common_Output;
		}

		public static bool IsProgramOpenedByValidAction()
		{
			return _IsProgramOpenedByValidAction();
		}

		/// <summary>
		/// True only while the decrypted activation end date lies strictly in the future. Any
		/// decode or date-parse failure gives false. This decryption runs on every call to each
		/// gated getter.
		/// </summary>
		private static bool _IsProgramOpenedByValidAction()
		{
			bool result = false;
			try
			{
				if ((Convert.ToDateTime(_decode(activation_end_date_encoded)) - DateTime.Now).TotalDays > 0.0)
				{
					result = true;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public bool CheckIfDravonixDisabledVAT()
		{
			return _CheckIfDravonixDisabledVAT();
		}

		/// <summary>
		/// Asks the web API whether this installation is disabled. An empty token gives false
		/// without any request, and a failed query is logged through onWriteLog and gives false. A
		/// NULL column or a missing row also gives false.
		/// </summary>
		private bool _CheckIfDravonixDisabledVAT()
		{
			if (dravonix_token == string.Empty)
			{
				return false;
			}
			bool result = false;
			DataSet dataSet = new DataSet();
			Common_Output common_Output = webapi_dbres_fill_full(dataSet, "select is_suulgan_forpharm_disabled from tSuulgan where suulgan_id=" + DefaultSettings.suulgats_id, is_stored_procedure: false, "ORG_PharmOFFLINE", "tTable", "FormPlugin.CheckIfDravonixDisabledVAT");
			if (!common_Output.is_succeeded)
			{
				FormPlugin.onWriteLog(common_Output.msg, HomeMessageType.ErrorMessage, Color.Black, false, false, true, null, string.Empty, null);
				return false;
			}
			if (dataSet.Tables["tTable"].Rows.Count > 0 && !NULL.Contains(dataSet.Tables["tTable"].Rows[0]["is_suulgan_forpharm_disabled"]))
			{
				result = Convert.ToBoolean(dataSet.Tables["tTable"].Rows[0]["is_suulgan_forpharm_disabled"]);
			}
			return result;
		}

		/// <summary>
		/// Probes connectivity by opening a stream on the URL that StringDecoder returns. Any
		/// exception means no connection. The probe blocks the calling thread, and most error paths
		/// in this class call it, so a failure can wait for an extra network timeout.
		/// </summary>
		public static bool CheckForInternetConnection()
		{
			try
			{
				using (WebClient webClient = new WebClient())
				{
					using (webClient.OpenRead(StringDecoder.cc(1490119696)))
					{
						return true;
					}
				}
			}
			catch
			{
				return false;
			}
		}

		public static SqlTransaction StartTransactionWithConnCheck(SqlConnection connInner)
		{
			return StartTransactionWithConnCheck(connInner, AskReconnectOnConnError: false, IsShowErrorMsg: true);
		}

		/// <summary>
		/// Begins a transaction on connInner and returns null on any failure, so callers must check
		/// the result. A closed connection is reopened first. Errors go to SetOrShowErrMsg when
		/// IsShowErrorMsg is true; otherwise they go to onWriteLog, or to the open loading dialog
		/// when there is one.
		/// </summary>
		public static SqlTransaction StartTransactionWithConnCheck(SqlConnection connInner, bool AskReconnectOnConnError, bool IsShowErrorMsg)
		{
			SqlTransaction sqlTransaction = null;
			// When the connection is closed and cannot be reopened, null is returned. The
			// reconnect has already reported why.
			if (connInner.State != ConnectionState.Open && !ReConnectOnConnError(connInner, string.Empty, AskReconnectOnConnError, IsShowErrorMsg))
			{
				return null;
			}
			// Up to three attempts. Only a negative SqlException number followed by a successful
			// reconnect leads to another attempt.
			for (int i = 0; i < 3; i++)
			{
				try
				{
					sqlTransaction = connInner.BeginTransaction();
				}
				catch (Exception ex)
				{
					// A non-SQL exception, such as a transaction already pending on this
					// connection, fails at once.
					if (!(ex is SqlException))
					{
						if (IsShowErrorMsg)
						{
							SetOrShowErrMsg("Өгөгдлийн сан дээр Transaction эхлэх үед алдаа гарлаа: " + ex.Message);
						}
						else if (fLoadingForm == null)
						{
							FormPlugin.onWriteLog?.Invoke("Өгөгдлийн сан дээр Transaction эхлэх үед алдаа гарлаа: " + ex.Message, HomeMessageType.ErrorMessage, Color.Black, false, true, false, null, string.Empty, null);
						}
						else
						{
							fLoadingForm.err_msg = "Өгөгдлийн сан дээр Transaction эхлэх үед алдаа гарлаа: " + ex.Message;
						}
						return null;
					}
					SqlException sql_ex = (SqlException)ex;
					// Non-negative error numbers are reported without retrying. Only
					// transport-level errors reach the reconnect below.
					if (sql_ex.Number >= 0)
					{
						if (IsShowErrorMsg)
						{
							SetOrShowErrMsg("Өгөгдлийн сан дээр Transaction эхлэх үед алдаа гарлаа: " + sql_ex.Message);
						}
						else if (fLoadingForm == null)
						{
							FormPlugin.onWriteLog?.Invoke("Өгөгдлийн сан дээр Transaction эхлэх үед алдаа гарлаа: " + sql_ex.Message, HomeMessageType.ErrorMessage, Color.Black, false, true, false, null, string.Empty, null);
						}
						else
						{
							fLoadingForm.err_msg = "Өгөгдлийн сан дээр Transaction эхлэх үед алдаа гарлаа: " + sql_ex.Message;
						}
						return null;
					}
					// With i = 0 and i = 1 a successful reconnect leads to another attempt. A
					// third failure is reported as the error after retrying. A failed reconnect
					// returns null without a further message.
					if (ReConnectOnConnError(connInner, sql_ex.Message, AskReconnectOnConnError, IsShowErrorMsg))
					{
						if (i < 2)
						{
							continue;
						}
						if (IsShowErrorMsg)
						{
							SetOrShowErrMsg("Өгөгдлийн сангийн Transaction эхлэхэд алдаа гарлаа(Дахин оролдсоны дараа): " + sql_ex.Message);
						}
						else if (fLoadingForm == null)
						{
							FormPlugin.onWriteLog?.Invoke("Өгөгдлийн сангийн Transaction эхлэхэд алдаа гарлаа(Дахин оролдсоны дараа): " + sql_ex.Message, HomeMessageType.ErrorMessage, Color.Black, false, true, false, null, string.Empty, null);
						}
						else
						{
							fLoadingForm.err_msg = "Өгөгдлийн сангийн Transaction эхлэхэд алдаа гарлаа(Дахин оролдсоны дараа): " + sql_ex.Message;
						}
						return null;
					}
					return null;
				}
				break;
			}
			if (sqlTransaction == null || sqlTransaction.Connection == null)
			{
				return null;
			}
			return sqlTransaction;
		}

		public static bool ReConnectOnConnError(SqlConnection connInner, string exMessage)
		{
			return _ReConnectOnConnError(connInner, exMessage, AskReconnectOnConnError: false, IsShowErrorMsg: true, is_copy_to_dbres_conn: true);
		}

		public static bool ReConnectOnConnError(SqlConnection connInner, string exMessage, bool AskReconnectOnConnError, bool IsShowErrorMsg)
		{
			return _ReConnectOnConnError(connInner, exMessage, AskReconnectOnConnError, IsShowErrorMsg, is_copy_to_dbres_conn: true);
		}

		public static bool ReConnectOnConnError(SqlConnection connInner, string exMessage, bool AskReconnectOnConnError, bool IsShowErrorMsg, bool is_copy_to_dbres_conn)
		{
			return _ReConnectOnConnError(connInner, exMessage, AskReconnectOnConnError, IsShowErrorMsg, is_copy_to_dbres_conn);
		}

		/// <summary>
		/// Reopens connInner after a connection error. It probes the internet first, closes the
		/// connection, tries Open three times, and then, if AskReconnectOnConnError is set, asks
		/// the user whether to try three more times. Every failure returns false after a message or
		/// a log entry. On success, when is_copy_to_dbres_conn is set and the database names match,
		/// connInner becomes DBRes.conn.
		/// </summary>
		private static bool _ReConnectOnConnError(SqlConnection connInner, string exMessage, bool AskReconnectOnConnError, bool IsShowErrorMsg, bool is_copy_to_dbres_conn)
		{
			// With no connectivity there is no reopen attempt at all. exMessage is added only to
			// the logged text, not to the message box.
			if (!CheckForInternetConnection())
			{
				if (IsShowErrorMsg)
				{
					SetOrShowErrMsg("Интернэй холболт эвдэрсэн байна.");
				}
				else
				{
					FormPlugin.onWriteLog?.Invoke("Интернэй холболт эвдэрсэн байна." + exMessage, HomeMessageType.ErrorMessage, Color.Black, false, true, false, null, string.Empty, null);
				}
				return false;
			}
			try
			{
				// Closing first returns a broken connection to the Closed state, which Open needs.
				// The empty catch covers a connection that has already been torn down.
				connInner.Close();
			}
			catch
			{
			}
			// Three Open attempts in a row with no delay. The loop stops at the first one that
			// succeeds.
			for (int i = 0; i < 3; i++)
			{
				try
				{
					connInner.Open();
				}
				catch
				{
					continue;
				}
				break;
			}
			if (connInner.State != ConnectionState.Open)
			{
				if (AskReconnectOnConnError)
				{
					// The question is owned by the loading dialog while one is open, and has no
					// owner otherwise.
					if (MessageBox.Show(fLoadingForm, "SQL Server-тэй холболт хийхэд алдаа гарлаа. Дахин оролдож үзэх үү?", "Лавлах", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						for (int j = 0; j < 3; j++)
						{
							try
							{
								connInner.Open();
							}
							catch
							{
								continue;
							}
							break;
						}
						if (connInner.State != ConnectionState.Open)
						{
							if (IsShowErrorMsg)
							{
								SetOrShowErrMsg("Холболтыг дахин нээх боломжгүй, интернэт холболтыг шалгана уу.");
							}
							else
							{
								FormPlugin.onWriteLog?.Invoke("Холболтыг дахин нээх боломжгүй, интернэт холболтыг шалгана уу." + exMessage, HomeMessageType.ErrorMessage, Color.Black, false, true, false, null, string.Empty, null);
							}
							return false;
						}
					}
					else
					{
						// When the user answers No, the loss is logged only in quiet mode. With
						// IsShowErrorMsg set, nothing further is shown.
						if (!IsShowErrorMsg)
						{
							FormPlugin.onWriteLog?.Invoke("SQL Server-тэй холболт алдагдсан байна." + exMessage, HomeMessageType.ErrorMessage, Color.Black, false, true, false, null, string.Empty, null);
						}
						return false;
					}
				}
				else
				{
					if (IsShowErrorMsg)
					{
						SetOrShowErrMsg("SQL Server-тэй холболт алдагдсан байна." + exMessage);
					}
					else if (fLoadingForm == null)
					{
						FormPlugin.onWriteLog?.Invoke("SQL Server-тэй холболт алдагдсан байна." + exMessage, HomeMessageType.ErrorMessage, Color.Black, false, true, false, null, string.Empty, null);
					}
					else
					{
						fLoadingForm.err_msg = "SQL Server-тэй холболт алдагдсан байна." + exMessage;
					}
					return false;
				}
			}
			else if (is_copy_to_dbres_conn && connInner.Database == DBRes.conn.Database)
			{
				// Only a connection to the same database replaces the shared one, so a connection
				// to another database never becomes DBRes.conn.
				DBRes.conn = connInner;
			}
			return true;
		}

		public void OpenUserManuals()
		{
			OpenUserManuals(string.Empty);
		}

		/// <summary>
		/// Opens the user manual window modally with this form's connection and disposes it when it
		/// closes. When no target is given, the target is the derived form's namespace, a dot and
		/// its Name, unless Name equals the excluded value; in that case no target is set.
		/// </summary>
		public void OpenUserManuals(string target_module_form)
		{
			FUserManuals fUserManuals = new FUserManuals();
			fUserManuals.Conn = Conn;
			if (target_module_form == string.Empty)
			{
				if (GetType() != null && GetType().Namespace != null && GetType().Namespace != string.Empty && Name != StringDecoder.cc(1490121535))
				{
					fUserManuals.target_module_form = GetType().Namespace + "." + Name;
				}
			}
			else
			{
				fUserManuals.target_module_form = target_module_form;
			}
			fUserManuals.ShowDialog();
			fUserManuals.Dispose();
		}

		/// <summary>
		/// Handles F1 before any child control sees it. The key is always consumed, even for the
		/// one form Name that opens no manual. Every other key goes to the base handler.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == Keys.F1)
			{
				if (Name != StringDecoder.cc(1490113327))
				{
					OpenUserManuals();
				}
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Returns the SHA-256 digest of the text's UTF-32 bytes as 64 lowercase hex characters.
		/// Because the input is UTF-32, the result differs from the usual UTF-8 hash of the same
		/// text.
		/// </summary>
		private static string _sha256(string inputString)
		{
			StringBuilder stringBuilder = new StringBuilder();
			SHA256Managed sha256 = new SHA256Managed();
			try
			{
				byte[] bytes = Encoding.UTF32.GetBytes(inputString);
				byte[] hash = sha256.ComputeHash(bytes);
				foreach (byte b in hash)
				{
					// x2 writes each byte as two lowercase hex digits with a leading zero, so byte
					// 0x0A becomes "0a".
					stringBuilder.Append($"{b:x2}");
				}
			}
			finally
			{
				sha256.Dispose();
			}
			return stringBuilder.ToString();
		}

		public static string getHashSha256(string inputString)
		{
			return _sha256(inputString);
		}

		public bool OpenExtForm(string full_id, string guilgee_type_code)
		{
			object[] param = new object[1] { full_id };
			return _openExtForm(full_id, guilgee_type_code, param);
		}

		public bool OpenExtForm(string full_id, string guilgee_type_code, object[] param)
		{
			return _openExtForm(full_id, guilgee_type_code, param);
		}

		/// <summary>
		/// Opens the module that matches a transaction type code and returns true only when that
		/// module's second result item is true. The checks are independent ifs rather than an
		/// else-if chain. A code that matches no branch returns false without a message.
		/// </summary>
		private bool _openExtForm(string full_id, string guilgee_type_code, object[] param)
		{
			object[] result_list = null;
			if (guilgee_type_code == "INV" || guilgee_type_code == "ADJ")
			{
				result_list = ShowModule("ProductMovement", param).resultList;
				if (result_list == null)
				{
					SetOrShowErrMsg("Модуль байхгүй байна");
					return false;
				}
			}
			if (guilgee_type_code == "TRD")
			{
				result_list = ShowModule("TradeSalePurchase", param).resultList;
				if (result_list == null)
				{
					SetOrShowErrMsg("Модуль байхгүй байна");
					return false;
				}
			}
			if (guilgee_type_code == "BIL")
			{
				result_list = ShowModule("BankMovement", param).resultList;
				if (result_list == null)
				{
					SetOrShowErrMsg("Bank дата байхгүй байна");
					return false;
				}
			}
			if (guilgee_type_code == "GLDOVERALL")
			{
				result_list = ShowModule("GoldExport", param).resultList;
				if (result_list == null)
				{
					SetOrShowErrMsg("Модуль байхгүй байна");
					return false;
				}
			}
			// This is a substring test, so any code containing "IMP" opens the import form, not
			// only the code "IMP" itself.
			if (guilgee_type_code.IndexOf("IMP") > -1)
			{
				result_list = ShowModule("ImportForm", param).resultList;
				if (result_list == null)
				{
					SetOrShowErrMsg("Модуль байхгүй байна");
					return false;
				}
			}
			if (guilgee_type_code == "EXP")
			{
				result_list = ShowModule("ImportForm", param).resultList;
				if (result_list == null)
				{
					SetOrShowErrMsg("Модуль байхгүй байна");
					return false;
				}
			}
			// These two codes first look up one value for full_id, and that value alone is passed
			// to the contract module. When no row or a NULL value comes back, the method returns
			// false without a message.
			if (guilgee_type_code == "INT" || guilgee_type_code == "EXT")
			{
				DataSet dataSet = new DataSet();
				// full_id is escaped with EscapeEqualOperator because it is concatenated into the
				// SQL text, and the closing quote is appended after it.
				DBRes.Fill(dataSet, StringDecoder.cc(1490121957) + EscapeEqualOperator(full_id) + "'", "tTable");
				if (dataSet.Tables["tTable"].Rows.Count > 0 && !NULL.Contains(dataSet.Tables["tTable"].Rows[0][0]))
				{
					object[] contract_param = new object[1] { dataSet.Tables["tTable"].Rows[0][0] };
					result_list = ShowModule("PurchaseContSaleCont", contract_param).resultList;
					if (result_list == null)
					{
						SetOrShowErrMsg("Модуль байхгүй байна");
						return false;
					}
				}
			}
			if (guilgee_type_code == "truck_in_out")
			{
				result_list = ShowModule("TruckImport", param).resultList;
				if (result_list == null)
				{
					SetOrShowErrMsg("Модуль байхгүй байна");
					return false;
				}
			}
			// The module reports success through resultList[1]. A missing, null or non-true second
			// item gives false.
			if (result_list != null && result_list.Length > 1 && !NULL.Contains(result_list[1]) && Convert.ToBoolean(result_list[1]))
			{
				return true;
			}
			return false;
		}

		public static int CheckActivationCode(string serial, string activation_code)
		{
			return _checkActivationCode(serial, activation_code);
		}

		/// <summary>
		/// Matches an activation code against codes derived from serial for 13 candidate dates: 1
		/// to 12 months ahead (i = 0..11) and 10 years ahead (i = 12). It returns the first i that
		/// matches, or -1. Codes shorter than 13 characters never match. serial must read as a
		/// whole number in Int64 range once reversed; otherwise Convert.ToInt64 throws.
		/// </summary>
		private static int _checkActivationCode(string serial, string activation_code)
		{
			for (int i = 0; i < 13; i++)
			{
				DateTime dateTime = ((i == 12) ? DateTime.Now.AddYears(10) : DateTime.Now.AddMonths(i + 1));
				// The date becomes three concatenated numbers. For day 17 of month 3 in year Y
				// they are Y + 60 + 7, then 3 + 70 + 7 + 3 = 83, then 17 + 50 + 3 + 3 = 73.
				string text = Convert.ToString(dateTime.Year + 60 + dateTime.Day % 10);
				text += Convert.ToString(dateTime.Month + 70 + dateTime.Day % 10 + 3);
				text += Convert.ToString(dateTime.Day + 50 + dateTime.Month + 3);
				string text2 = serial;
				string text3 = string.Empty;
				// Reverses serial character by character, so "12345" becomes "54321".
				for (int num = text2.Length - 1; num >= 0; num--)
				{
					text3 += text2[num];
				}
				long num2 = Convert.ToInt64(text3);
				long num3 = Convert.ToInt64(text);
				// Halves the reversed serial and adds the square of the date number. The date
				// number has about eight digits, so its square stays inside the long range.
				num2 = num2 / 2 + num3 * num3;
				string text4 = $"{num2}";
				// A result shorter than 15 digits is prefixed with leading characters of the fixed
				// digit string. How many depends on the code's length, not on how short the result
				// is.
				if (text4.Length < 15)
				{
					text4 = "123234785611123".Substring(0, 15 - activation_code.Length) + text4;
				}
				// Reorders the 15 characters by the fixed index list
				// 9,6,12,3,4,5,1,7,8,0,10,11,2,13,14. Only a prefix the length of activation_code
				// is compared.
				text4 = $"{text4[9]}{text4[6]}{text4[12]}{text4[3]}{text4[4]}{text4[5]}{text4[1]}{text4[7]}{text4[8]}{text4[0]}{text4[10]}{text4[11]}{text4[2]}{text4[13]}{text4[14]}";
				if (text4.Substring(0, activation_code.Length) == activation_code && activation_code.Length >= 13)
				{
					return i;
				}
			}
			return -1;
		}

		public static string GetSerialCode()
		{
			return _GetSerialCode();
		}

		/// <summary>
		/// Builds a dashed serial from eight characters near the end of com_hdd_id. Each character
		/// is shifted down by 2, 4, 6 or 8, its code is turned into decimal text by _numbToAlph,
		/// the pieces are joined, cut to 15 characters and grouped 3-3-3-3-3. com_hdd_id must be at
		/// least eight characters long, and a DBNull value gives an empty string that throws.
		/// </summary>
		private static string _GetSerialCode()
		{
			string text = com_hdd_id.ToString();
			// Characters are taken at offsets 1, 2, 8, 4, 3, 6, 7 and 5 from the end, with shift
			// steps 1, 2, 3, 4, 3, 2, 1 and 1. A '7' (code 55) with step 1 becomes 53 and
			// contributes "53".
			string text2 = _numbToAlph((int)_FakeKey2(text[text.Length - 1].ToString(), 1)[0]) + _numbToAlph((int)_FakeKey2(text[text.Length - 2].ToString(), 2)[0]) + _numbToAlph((int)_FakeKey2(text[text.Length - 8].ToString(), 3)[0]) + _numbToAlph((int)_FakeKey2(text[text.Length - 4].ToString(), 4)[0]) + _numbToAlph((int)_FakeKey2(text[text.Length - 3].ToString(), 3)[0]) + _numbToAlph((int)_FakeKey2(text[text.Length - 6].ToString(), 2)[0]) + _numbToAlph((int)_FakeKey2(text[text.Length - 7].ToString(), 1)[0]) + _numbToAlph((int)_FakeKey2(text[text.Length - 5].ToString(), 1)[0]);
			// Eight pieces of two digits give 16 characters, and only the first 15 are kept. A
			// piece of three characters from a code below 10 pushes later digits past the cut.
			text2 = text2.Substring(0, 15);
			// The 15 characters become five groups of three joined by dashes, for example
			// 535049-...-... as ABC-DEF-GHI-JKL-MNO.
			return text2.Substring(0, 3) + "-" + text2.Substring(3, 3) + "-" + text2.Substring(6, 3) + "-" + text2.Substring(9, 3) + "-" + text2.Substring(12, 3);
		}

		/// <summary>
		/// Moves each character down by (i + exp) * 2. _GetSerialCode passes single characters, so
		/// the shift there is exp * 2.
		/// </summary>
		private static string _FakeKey2(string sData, int exp)
		{
			string text = string.Empty;
			for (int i = 0; i < sData.Length; i++)
			{
				text += char.ConvertFromUtf32(sData[i] - (i + exp) * 2);
			}
			return text;
		}

		/// <summary>
		/// Mirror of _FakeKey2. For the same exp it moves each character up by the amount _FakeKey2
		/// moves it down, so the two undo each other.
		/// </summary>
		private static string _FakeKey3(string sData, int exp)
		{
			string text = string.Empty;
			for (int i = 0; i < sData.Length; i++)
			{
				text += char.ConvertFromUtf32(sData[i] + (i + exp) * 2);
			}
			return text;
		}

		/// <summary>
		/// Gives the decimal text of a code. Codes below 10 get "10" in front (7 gives "107"),
		/// codes above 99 keep only their first two digits (123 gives "12"), and others are written
		/// as they are.
		/// </summary>
		private static string _numbToAlph(int numb)
		{
			if (numb < 10)
			{
				return "10" + numb;
			}
			if (numb > 99)
			{
				return numb.ToString().Substring(0, 2);
			}
			return numb.ToString();
		}

		/// <summary>
		/// Adds to a caller-owned list, unlike DBRes.AddParam, and returns the parameter so its
		/// Value can be set in the same statement.
		/// </summary>
		public static SqlParameter AddParam(List<SqlParameter> Params, SqlParameter param)
		{
			Params.Add(param);
			return param;
		}

		/// <summary>
		/// Both short overloads run on DBRes.conn without a transaction, as command text.
		/// </summary>
		public static bool fillQuery12(DataSet ds, string sQuery, string sTableName)
		{
			return fillQuery12(ds, sQuery, sTableName, DBRes.conn, null, null, CommandType.Text);
		}

		public static bool fillQuery12(DataSet ds, string sQuery, string sTableName, List<SqlParameter> Params)
		{
			return fillQuery12(ds, sQuery, sTableName, DBRes.conn, Params, null, CommandType.Text);
		}

		/// <summary>
		/// Fills ds.sTableName, always replacing an existing table, and returns whether it
		/// succeeded. Unlike DBRes.Fill, statement errors and non-SQL errors go to the server log
		/// through _WriteToServerLog rather than to the user, and only the failure after retries is
		/// shown. Params is moved onto the command and cleared. A parameter that already belongs to
		/// another command throws here, uncaught.
		/// </summary>
		public static bool fillQuery12(DataSet ds, string sQuery, string sTableName, SqlConnection connInner, List<SqlParameter> Params, SqlTransaction tran, CommandType ct)
		{
			SqlDataAdapter adapter = new SqlDataAdapter(sQuery, connInner);
			bool in_transaction = false;
			if (tran != null)
			{
				in_transaction = true;
				adapter.SelectCommand.Transaction = tran;
			}
			// This timeout is a tenth of the 60000 that DBRes._Fill sets.
			adapter.SelectCommand.CommandTimeout = 6000;
			adapter.SelectCommand.CommandType = ct;
			if (Params != null && Params.Count > 0)
			{
				foreach (SqlParameter Param in Params)
				{
					adapter.SelectCommand.Parameters.Add(Param);
				}
				Params.Clear();
			}
			if (ds.Tables.IndexOf(sTableName) >= 0)
			{
				ds.Tables.Remove(sTableName);
			}
			for (int i = 0; i < 3; i++)
			{
				try
				{
					// On success the adapter is disposed and the parameters are cleared inside the
					// try. The cleanup after the loop repeats this on an adapter that is already
					// disposed.
					adapter.Fill(ds, sTableName);
					adapter.SelectCommand.Parameters.Clear();
					adapter.Dispose();
					if (Params != null)
					{
						Params.Clear();
					}
				}
				catch (Exception ex)
				{
					string query_start = ((sQuery.Length <= 50) ? sQuery : sQuery.Substring(0, 50));
					if (tran != null && tran.Connection != null)
					{
						try
						{
							tran.Rollback();
						}
						catch
						{
						}
					}
					// Matches a Mongolian-language error text, so this branch fires only when the
					// error message comes in that language. With i = 0 and i = 1 it waits 200 ms
					// and tries again; the third failure falls through to the classification
					// below.
					if (ex.Message.Contains("Сүлжээний нэр ажил хийхээ больсон байна"))
					{
						Thread.Sleep(200);
						if (i < 2)
						{
							continue;
						}
					}
					// This branch and the statement-error branch below tell the user nothing. Only
					// a connection error that survives the retries reaches SetOrShowErrMsg.
					if (!(ex is SqlException))
					{
						if (Params != null)
						{
							Params.Clear();
						}
						if (adapter.SelectCommand != null)
						{
							adapter.SelectCommand.Parameters.Clear();
							adapter.Dispose();
						}
						// The log entry carries at most the first 50 characters of the query after
						// "|s:".
						_WriteToServerLog("Өгөгдлийн сангийн алдаа:" + ex.Message + "|s:" + query_start);
						return false;
					}
					SqlException sql_ex = (SqlException)ex;
					if (sql_ex.Number >= 0)
					{
						if (Params != null)
						{
							Params.Clear();
						}
						if (adapter.SelectCommand != null)
						{
							adapter.SelectCommand.Parameters.Clear();
							adapter.Dispose();
						}
						_WriteToServerLog("Өгөгдлийн сангийн алдаа:" + sql_ex.Message + "|s:" + query_start);
						return false;
					}
					// A reconnect ends the caller's transaction and the work done in it, so inside one the
					// fill fails instead of going on in a new transaction the caller never sees.
					if (ReConnectOnConnError(connInner, sql_ex.Message, AskReconnectOnConnError: true, IsShowErrorMsg: true) && !in_transaction)
					{
						continue;
					}
					if (!in_transaction && i < 2)
					{
						continue;
					}
					if (Params != null)
					{
						Params.Clear();
					}
					if (adapter.SelectCommand != null)
					{
						adapter.SelectCommand.Parameters.Clear();
						adapter.Dispose();
					}
					if (tran != null && tran.Connection != null)
					{
						try
						{
							tran.Rollback();
						}
						catch
						{
						}
					}
					SetOrShowErrMsg("Өгөгдлийн сангийн дахин оролдсоны дараах алдаа:" + sql_ex.Message + "|s:" + query_start);
					return false;
				}
				break;
			}
			if (Params != null)
			{
				Params.Clear();
			}
			if (adapter.SelectCommand != null)
			{
				adapter.SelectCommand.Parameters.Clear();
				adapter.Dispose();
			}
			return true;
		}

		/// <summary>
		/// Logs a message through a separate connection opened from the remembered connection
		/// string. It therefore works even when the connection that failed is unusable. It returns
		/// silently when no connection can be opened, and closes the connection it opened.
		/// </summary>
		private static void _WriteToServerLog(string message)
		{
			// With an empty connection string, ConnectToInnerDB needs valid activation, so nothing
			// is logged after activation lapses.
			Common_Output common_Output = ConnectToInnerDB("WriteToServerLog");
			if (!common_Output.is_succeeded || common_Output.object_result == null)
			{
				return;
			}
			SqlConnection sqlConnection = (SqlConnection)common_Output.object_result;
			if (sqlConnection.State != ConnectionState.Open)
			{
				return;
			}
			_WriteToServerLog(message, sqlConnection);
			try
			{
				sqlConnection.Close();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Runs dbo.usp_hlog_error with the message and suulgats_id. All errors are swallowed, so
		/// logging never affects the caller.
		/// </summary>
		private static void _WriteToServerLog(string message, SqlConnection inner_conn)
		{
			SqlCommand sqlCommand = new SqlCommand("dbo.usp_hlog_error", inner_conn);
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// A size of 500 makes SqlParameter send at most the first 500 characters of a longer
			// message.
			sqlCommand.Parameters.Add("@message", SqlDbType.NVarChar, 500).Value = message;
			sqlCommand.Parameters.Add("@suulgats_id", SqlDbType.Int).Value = DefaultSettings.suulgats_id;
			try
			{
				sqlCommand.ExecuteNonQuery();
			}
			catch
			{
			}
			sqlCommand.Parameters.Clear();
			sqlCommand.Dispose();
		}

		public static string GetDailyPwd(DateTime the_day)
		{
			return _getDailyPwd(the_day);
		}

		/// <summary>
		/// Hashes the date, formatted with the StringDecoder format, through _sha256 and takes the
		/// first two hex characters of the digest. It returns their ASCII codes written one after
		/// the other. The value changes only when the formatted text changes.
		/// </summary>
		private static string _getDailyPwd(DateTime the_day)
		{
			string hashSha256 = getHashSha256(string.Format(StringDecoder.cc(1490123116), the_day));
			// A digest starting with "a3" gives 'a' = 97 and '3' = 51, so the result is "9751".
			// Codes lie from 48 to 57 or from 97 to 102, so the result has 4 to 6 digits.
			byte[] bytes = Encoding.ASCII.GetBytes(hashSha256.Substring(0, 2));
			return bytes[0] + "" + bytes[1];
		}

		public static bool Check_IsAll_Delguur()
		{
			return _Check_IsAll_Delguur();
		}

		/// <summary>
		/// True when tWarehouseDesign has no row with design_id &lt;= 0. It uses DBRes.Fill, so any
		/// parameters queued in DBRes.Params are attached to this query.
		/// </summary>
		private static bool _Check_IsAll_Delguur()
		{
			DataSet dataSet = new DataSet();
			DBRes.Fill(dataSet, "SELECT TOP 1 design_id FROM tWarehouseDesign WHERE design_id<=0", "tTable");
			bool result = true;
			if (dataSet.Tables["tTable"].Rows.Count > 0)
			{
				result = false;
			}
			dataSet.Tables.Clear();
			dataSet.Dispose();
			return result;
		}

		public static void ShowPrint(object control, string title)
		{
			ShowPrint(control, title, PaperKind.A4Rotated);
		}

		/// <summary>
		/// Previews an IPrintable control on the shared Print form, with a bold navy title header
		/// and a footer showing the print time and UserLoginName. A null control is ignored. A
		/// control that is not IPrintable fails the cast and ends in the error message below.
		/// </summary>
		public static void ShowPrint(object control, string title, PaperKind pk)
		{
			if (control == null)
			{
				return;
			}
			try
			{
				// Reuses the shared preview form unless it is null or disposed, so the header and
				// footer handlers can read its monTitle.
				PrintForm = ((PrintForm == null) ? new Print() : (PrintForm.IsDisposed ? new Print() : PrintForm));
				PrintForm.monTitle = title;
				PrintForm.haveFooter = false;
				PrintForm.Text = string.Format("Хэвлэн харах: {0}", PrintForm.monTitle.ToUpper());
				PrintableComponentLink printableComponentLink = new PrintableComponentLink(PrintForm.printingSystem1);
				PrintForm.printingSystem1.PageSettings.PaperKind = pk;
				printableComponentLink.PaperKind = PrintForm.printingSystem1.PageSettings.PaperKind;
				printableComponentLink.Margins = new System.Drawing.Printing.Margins(70, 40, 50, 60);
				// The cast is where a component that does not implement DevExpress's IPrintable
				// throws InvalidCastException.
				printableComponentLink.Component = (IPrintable)control;
				// The handlers read the static PrintForm instead of the sender, so they always
				// draw the title of the preview currently being built.
				printableComponentLink.CreateReportHeaderArea += _headerArea;
				printableComponentLink.CreateMarginalFooterArea += _footerArea;
				printableComponentLink.CreateDocument();
				printableComponentLink.PrintingSystem.ExportOptions.PrintPreview.ShowOptionsBeforeExport = false;
				PrintForm.ShowDialog();
				PrintForm.Activate();
			}
			catch (Exception ex)
			{
				SetOrShowErrMsg("Table-г excel рүү хөрвүүлэх үед алдаа гарлаа: " + ex.Message);
			}
		}

		/// <summary>
		/// Shows a report in the shared preview form. The form and the report are both disposed
		/// when the preview closes, so the caller must not use rep again, and the next call builds
		/// a new Print form.
		/// </summary>
		public static void ShowPrint(XtraReport rep)
		{
			PrintForm = ((PrintForm == null) ? new Print() : (PrintForm.IsDisposed ? new Print() : PrintForm));
			// The preview control is pointed at the report's own printing system before the
			// document is built, so the pages appear in this control.
			PrintForm.printControl1.PrintingSystem = rep.PrintingSystem;
			rep.CreateDocument();
			rep.PrintingSystem.ExportOptions.PrintPreview.ShowOptionsBeforeExport = false;
			PrintForm.ShowDialog();
			PrintForm.Dispose();
			rep.Dispose();
		}

		/// <summary>
		/// Draws the upper-cased title in a band 40 units high across the full page width, aligned
		/// to the near edge.
		/// </summary>
		private static void _headerArea(object sender, CreateAreaEventArgs e)
		{
			if (PrintForm != null)
			{
				TextBrick textBrick = e.Graph.DrawString(PrintForm.monTitle.ToUpper(), Color.Navy, new RectangleF(0f, 0f, e.Graph.ClientPageSize.Width, 40f), BorderSide.None);
				textBrick.Font = new Font("Arial", 10f, FontStyle.Bold);
				textBrick.StringFormat = new BrickStringFormat(StringAlignment.Near);
			}
		}

		/// <summary>
		/// Draws the current time and UserLoginName in an 8-point band 20 units high at the foot of
		/// each page.
		/// </summary>
		private static void _footerArea(object sender, CreateAreaEventArgs e)
		{
			if (PrintForm != null)
			{
				TextBrick textBrick = e.Graph.DrawString("Хэвлэсэн: " + $"{DateTime.Now}" + "   " + UserLoginName, Color.Black, new RectangleF(0f, 0f, e.Graph.ClientPageSize.Width, 20f), BorderSide.None);
				textBrick.Font = new Font("Arial", 8f);
				textBrick.StringFormat = new BrickStringFormat(StringAlignment.Near);
			}
		}

		/// <summary>
		/// Asks for an .xlsx path, exports the IPrintable control there and offers to open the
		/// file. Cancelling the dialog exports nothing. Only IOException during export is caught,
		/// usually a file already open elsewhere; it is reported and cleaned up, and other errors
		/// propagate.
		/// </summary>
		public static void ToExcel(string file_name, object control)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.FileName = file_name;
			saveFileDialog.Filter = "Excel (2007) (*.xlsx)|*.xlsx";
			saveFileDialog.DefaultExt = "xlsx";
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				PrintingSystem printingSystem = new PrintingSystem();
				PrintableComponentLink printableComponentLink = new PrintableComponentLink(printingSystem);
				printableComponentLink.Component = (IPrintable)control;
				printableComponentLink.CreateDocument();
				printableComponentLink.PrintingSystem.ExportOptions.PrintPreview.ShowOptionsBeforeExport = false;
				try
				{
					printableComponentLink.ExportToXlsx(saveFileDialog.FileName);
				}
				catch (IOException ex)
				{
					SetOrShowErrMsg("[Програм]-ыг зогсоогоод дахин ажиллуулна уу, excel өмнө нээгдсэн байж магадгүй " + ex.Message);
					printableComponentLink.Dispose();
					printingSystem.Dispose();
					saveFileDialog.Dispose();
					return;
				}
				printableComponentLink.Dispose();
				printingSystem.Dispose();
				// Passes only the file name to Process.Start, so the file opens in whatever
				// program the system associates with .xlsx.
				if (MessageBox.Show("Таны үүсгэсэн мэдээний файлыг нээх үү?", "Лавлах", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					Process.Start(new ProcessStartInfo
					{
						FileName = saveFileDialog.FileName
					});
				}
			}
			saveFileDialog.Dispose();
		}
	}
}
