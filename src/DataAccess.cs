/*
 * Wraps one SqlConnection and one SqlCommand that every method here shares, usually through the
 * single instance from GetInstance. Callers add parameters to the shared command with the
 * AddParam, AddSqlParam or AddParameter methods, then call an ExecuteProcedure, ExecuteSQL or
 * ExecProc overload. That call opens the connection, runs the text as a stored procedure or plain
 * SQL, returns results through ref arguments or a return value, and closes the connection again.
 * The connection string comes from Config.DBSQLServer unless setConn replaces it first. Failures
 * are rethrown as a plain Exception carrying only the original message. Because all state is
 * shared, calls must not interleave: parameters added for one call are seen by whatever runs next
 * until cleared.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace Access
{
    public class DataAccess
    {
        /// <summary>
        /// closeConnection disposes this after each operation; openConnection then assigns the
        /// connection string again and reopens this same object.
        /// </summary>
        public SqlConnection myConn = null;
        public SqlCommand myCommand = null;
        public string strConnectString = null;
        /// <summary>
        /// The DateTime AddParameter overload skips any value earlier than this.
        /// </summary>
        private readonly DateTime SqlMinDateTime = Convert.ToDateTime("1753-1-2");


        /// <summary>
        /// Only objects are created here; nothing opens until openConnection, and setConn can still
        /// replace the string read now.
        /// </summary>
        public DataAccess()
        {
            myConn = new SqlConnection();
            myCommand = new SqlCommand();
            strConnectString = Config.DBSQLServer;
        }

        private static DataAccess DataAccessInstance = null;
        /// <summary>
        /// Builds the shared instance on the first call and returns that same object afterwards, so
        /// all its callers share one connection, command and parameter list.
        /// </summary>
        public static DataAccess GetInstance()
        {
            if (null == DataAccessInstance)
                DataAccessInstance = new DataAccess();
            return DataAccessInstance;
        }
        /// <summary>
        /// Takes effect at the next openConnection that finds the connection closed, or at the next
        /// GetConnection.
        /// </summary>
        public void setConn(string ConnectString)
        {
            strConnectString = ConnectString;
        }

        /// <summary>
        /// Acts only when the state is Closed; it then applies the current connection string and
        /// binds the command to the connection before opening, so the command always runs on the
        /// shared connection.
        /// </summary>
        public void openConnection()
        {
            if (myConn.State == ConnectionState.Closed)
            {
                myConn.ConnectionString = strConnectString;
                myCommand.Connection = myConn;
                try
                {
                    myConn.Open();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }
        }
        /// <summary>
        /// Returns the shared connection unopened; any execute method called later closes and
        /// disposes this same object.
        /// </summary>
        public SqlConnection GetConnection()
        {
            myConn.ConnectionString = strConnectString;
            return myConn;
        }
        /// <summary>
        /// Disposes both connection and command after closing, so every execute method ends with
        /// both disposed; the next call reuses these same objects.
        /// </summary>
        public void closeConnection()
        {
            if (myConn.State == ConnectionState.Open)
                myConn.Close();
            myConn.Dispose();
            myCommand.Dispose();

        }

        #region 参数操作

        public void ClearParam()
        {
            if (myCommand != null)
                myCommand.Parameters.Clear();
        }

        public void AddParam(string ParamName, object ParamValue)
        {
            SqlParameter myParam = new SqlParameter();
            if (ParamName.IndexOf("@") == 0)
                myParam.ParameterName = ParamName;
            else
                myParam.ParameterName = "@" + ParamName;
            myParam.Value = ParamValue;
            myParam.Direction = ParameterDirection.Input;
            myCommand.Parameters.Add(myParam);
        }
        /// <summary>
        /// Same naming as AddParam, but a null value adds nothing, so no parameter of that name is
        /// sent.
        /// </summary>
        public void AddParamIfNotNull(string ParamName, object ParamValue)
        {
            if (ParamValue == null)
            {
                return;
            }

            SqlParameter myParam = new SqlParameter();
            if (ParamName.IndexOf("@") == 0)
                myParam.ParameterName = ParamName;
            else
                myParam.ParameterName = "@" + ParamName;
            myParam.Value = ParamValue;
            myParam.Direction = ParameterDirection.Input;
            myCommand.Parameters.Add(myParam);
        }
        /// <summary>
        /// Like AddParam but with a chosen direction; the ExecuteProcedure overload taking an
        /// object array reads Output values back, since it leaves the parameters in place.
        /// </summary>
        public void AddSqlParam(string paramName, object paramValue, ParameterDirection paramDir)
        {
            SqlParameter cmdParam = new SqlParameter();
            if (paramName.IndexOf("@") == 0)
            {
                cmdParam.ParameterName = paramName;
            }
            else
            {
                cmdParam.ParameterName = "@" + paramName;
            }
            cmdParam.Value = paramValue;
            cmdParam.Direction = paramDir;
            myCommand.Parameters.Add(cmdParam);
        }

        /// <summary>
        /// The name is added exactly as given, with no @ prefix applied.
        /// </summary>
        public void AddParam(SqlParameter param)
        {
            myCommand.Parameters.Add(param);
        }

        #endregion

        /// <summary>
        /// The finally block clears the parameters and closes the connection on success or failure
        /// alike, so parameters must be added again before every call.
        /// </summary>
        public void ExecuteProcedure(string ProcedureName)
        {
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.CommandText = ProcedureName;
                myCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                myCommand.Parameters.Clear();
                closeConnection();
            }
        }
        public void ExecuteProcedure(string ProcedureName, ref int iResult)
        {
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.CommandText = ProcedureName;

                // Appended after the caller's parameters, so the procedure must declare an output
                // parameter named @ErrorCode.
                SqlParameter p = myCommand.Parameters.Add("@ErrorCode", DbType.Int32);
                p.Direction = ParameterDirection.Output;

                myCommand.ExecuteNonQuery();
                // If the procedure leaves @ErrorCode as NULL, this cast throws and the failure is
                // rethrown with its message like any other.
                iResult = (int)myCommand.Parameters["@ErrorCode"].Value;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                myCommand.Parameters.Clear();
                closeConnection();
            }
        }

        /// <summary>
        /// fieldname is used unchanged, so it must carry its own @; retValue goes in and is
        /// replaced by what the procedure leaves there, with size bounding its length.
        /// </summary>
        public void ExecuteProcedure(string ProcedureName, ref string retValue, string fieldname, int size)
        {
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.CommandText = ProcedureName;
                SqlParameter parameter = new SqlParameter();
                parameter.ParameterName = fieldname;
                parameter.Value = retValue;
                parameter.Size = size;
                parameter.Direction = ParameterDirection.InputOutput;
                myCommand.Parameters.Add(parameter);
                myCommand.ExecuteNonQuery();
                // A NULL output arrives as DBNull, whose ToString gives an empty string.
                retValue = myCommand.Parameters[fieldname].Value.ToString();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                myCommand.Parameters.Clear();
                closeConnection();
            }

        }
        public void ExecuteProcedureReturnIditity(string ProcedureName, ref int iResult)
        {
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.CommandText = ProcedureName;

                SqlParameter p = myCommand.Parameters.Add("@Result", DbType.Int32);
                p.Direction = ParameterDirection.Output;

                myCommand.ExecuteNonQuery();
                iResult = (int)myCommand.Parameters["@Result"].Value;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                myCommand.Parameters.Clear();
                closeConnection();
            }
        }

        public void ExecuteProcedureReturnIditity(string ProcedureName, ref string iResult)
        {
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.CommandText = ProcedureName;

                // Room for 50 characters, so a longer output value comes back cut to 50.
                SqlParameter p = myCommand.Parameters.Add("@Result", SqlDbType.NVarChar);
                p.Size = 50;
                p.Direction = ParameterDirection.Output;

                myCommand.ExecuteNonQuery();
                iResult = myCommand.Parameters["@Result"].Value.ToString();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                myCommand.Parameters.Clear();
                closeConnection();
            }
        }
        /// <summary>
        /// Fill returns all of the procedure's result sets to ds; because the connection is already
        /// open, Fill leaves it open for the finally block to close.
        /// </summary>
        public void ExecuteProcedure(string ProcedureName, ref int iResult, ref DataSet ds)
        {
            SqlDataAdapter ada = new SqlDataAdapter();
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.CommandText = ProcedureName;
                SqlParameter p = myCommand.Parameters.Add("@ErrorCode", DbType.Int32);
                p.Direction = ParameterDirection.Output;
                ada.SelectCommand = myCommand;
                ada.Fill(ds);
                // Output values arrive only after all results are read, which is why @ErrorCode is
                // read after Fill.
                iResult = (int)myCommand.Parameters["@ErrorCode"].Value;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                ada.Dispose();
                myCommand.Parameters.Clear();
                closeConnection();
            }

        }
        public void ExecuteProcedure(string ProcedureName, ref object scalar)
        {
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.CommandText = ProcedureName;
                // Receives the first column of the first row, or null when no row is returned.
                scalar = myCommand.ExecuteScalar();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                myCommand.Parameters.Clear();
                closeConnection();
            }
        }

        /// <summary>
        /// dt must already exist; Fill adds rows to it, so rows already there remain unless a
        /// primary key matches.
        /// </summary>
        public void ExecuteProcedure(string ProcedureName, ref DataTable dt)
        {
            SqlDataAdapter adapter = new SqlDataAdapter();
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.CommandText = ProcedureName;
                adapter.SelectCommand = myCommand;
                adapter.Fill(dt);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                adapter.Dispose();
                myCommand.Parameters.Clear();
                closeConnection();
            }
        }
        public void ExecuteProcedure(string ProcedureName, ref DataSet ds)
        {
            SqlDataAdapter adapter = new SqlDataAdapter();
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.CommandText = ProcedureName;
                adapter.SelectCommand = myCommand;
                adapter.Fill(ds);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);

            }
            finally
            {
                adapter.Dispose();
                myCommand.Parameters.Clear();
                closeConnection();
            }
        }
        /// <summary>
        /// Returns an open reader; because of CommandBehavior.CloseConnection the connection closes
        /// when the caller closes the reader. Parameters are not cleared here, and a failure from
        /// ExecuteReader passes up unwrapped.
        /// </summary>
        public void ExecuteProcedure(string ProcedureName, ref SqlDataReader dr)
        {
            openConnection();
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.CommandText = ProcedureName;
            try
            {
                dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // With no reader to close it, the connection is closed here.
                closeConnection();
                throw;
            }
            myCommand.Dispose();
        }


        public void ExecuteProcedure(string ProcedureName, ref object[] OutPutValue)
        {
            try
            {
                openConnection();
                myCommand.CommandText = ProcedureName;
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.ExecuteNonQuery();
                int i = 0;
                foreach (SqlParameter sp in myCommand.Parameters)
                {
                    if (sp.Direction == ParameterDirection.Output)
                    {
                        OutPutValue[i] = sp.Value;
                        i++;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                // Parameters are left on the command, unlike in the other procedure overloads.
                closeConnection();
            }
        }

        /// <summary>
        /// Runs SQL as text; parameters already on the shared command still apply, and none are
        /// cleared afterwards.
        /// </summary>
        public object ExecuteScalar(string SQL)
        {
            object returnValue = new object();
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = SQL;
                // Overwrites the initial object on every completed call; the result is null when
                // the query returns no rows.
                returnValue = myCommand.ExecuteScalar();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);

            }
            finally
            {
                closeConnection();
            }
            return returnValue;
        }

        /// <summary>
        /// Plain text execution; like the other ExecuteSQL overloads, it leaves previously added
        /// parameters on the command.
        /// </summary>
        public void ExecuteSQL(string SQL)
        {
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = SQL;
                myCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);

            }
            finally
            {
                closeConnection();
            }
        }
        public void ExecuteSQL(string SQL, ref int iResult)
        {
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = SQL;
                // The affected row count, or -1 for statements such as SELECT that change no rows.
                iResult = myCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);

            }
            finally
            {
                closeConnection();
            }
        }
        public void ExecuteSQL(string SQL, ref DataTable dt)
        {
            SqlDataAdapter adapter = new SqlDataAdapter();
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = SQL;
                adapter.SelectCommand = myCommand;
                // Rows are added to the existing table, which must not be null.
                adapter.Fill(dt);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);

            }
            finally
            {
                adapter.Dispose();
                closeConnection();
            }
        }
        public void ExecuteSQL(string SQL, ref DataSet ds)
        {
            SqlDataAdapter adapter = new SqlDataAdapter();
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = SQL;
                adapter.SelectCommand = myCommand;
                adapter.Fill(ds);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);

            }
            finally
            {
                adapter.Dispose();
                closeConnection();
            }
        }

        /// <summary>
        /// Same reader contract as the procedure overload: closing the reader closes the
        /// connection.
        /// </summary>
        public void ExecuteSQL(string SQL, ref SqlDataReader dr)
        {
            openConnection();
            myCommand.CommandType = CommandType.Text;
            myCommand.CommandText = SQL;
            try
            {
                dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // With no reader to close it, the connection is closed here.
                closeConnection();
                throw;
            }
            myCommand.Dispose();
        }


        /// <summary>
        /// Runs a caller-built command on the shared connection instead of myCommand, returning a
        /// new DataSet; the caller's command type, text and parameters are used as set.
        /// </summary>
        public DataSet ExecuteSqlCommand(SqlCommand sqlCommand)
        {
            SqlDataAdapter da = null;
            try
            {
                DataSet ds = new DataSet();
                da = new SqlDataAdapter();
                openConnection();
                sqlCommand.Connection = myConn;
                da.SelectCommand = sqlCommand;
                da.Fill(ds);
                return ds;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                da.Dispose();
                closeConnection();
            }
        }

        public void AddParameter(string paramName, string paramValue)
        {
            if (paramValue == null || paramValue == string.Empty) return;
            myCommand.Parameters.Add("@" + paramName, paramValue);
        }
        /// <summary>
        /// bool has no skipped value; false is added just like true.
        /// </summary>
        public void AddParameter(string paramName, bool paramValue)
        {
            myCommand.Parameters.Add("@" + paramName, paramValue);
        }
        public void AddParameter(string paramName, decimal paramValue)
        {
            // Zero is treated as no value here and in the int, long, double and float overloads,
            // so 0 is never sent through them; decimal.MinValue is skipped too.
            if (paramValue == 0 || paramValue.Equals(decimal.MinValue)) return;
            myCommand.Parameters.Add("@" + paramName, paramValue);
        }
        public void AddParameter(string paramName, int paramValue)
        {
            if (paramValue == 0) return;
            myCommand.Parameters.Add("@" + paramName, paramValue);
        }
        public void AddParameter(string paramName, long paramValue)
        {
            if (paramValue == 0) return;
            myCommand.Parameters.Add("@" + paramName, paramValue);
        }
        public void AddParameter(string paramName, double paramValue)
        {
            if (paramValue == 0) return;
            myCommand.Parameters.Add("@" + paramName, paramValue);
        }
        public void AddParameter(string paramName, float paramValue)
        {
            if (paramValue == 0) return;
            myCommand.Parameters.Add("@" + paramName, paramValue);
        }
        public void AddParameter(string paramName, DateTime paramValue)
        {
            // Dates before SqlMinDateTime, including default(DateTime), are skipped.
            if (paramValue < SqlMinDateTime) return;
            myCommand.Parameters.Add("@" + paramName, paramValue);
        }
        public void AddParameter(string paramName, Guid paramValue)
        {
            // Guid.Empty is skipped, so only a non-empty Guid is sent.
            if (paramValue == Guid.Empty) return;
            myCommand.Parameters.Add("@" + paramName, paramValue);
        }
        public void AddParameter(string paramName, object paramValue)
        {
            if (paramValue == null) return;
            myCommand.Parameters.Add("@" + paramName, paramValue);
        }

        public int ExecProc(string procName, ref string output_Info, ref int output_Id)
        {
            try
            {
                openConnection();
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.CommandText = procName;

                // A ReturnValue parameter needs no @ and no match in the procedure; it receives
                // the RETURN status.
                myCommand.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, string.Empty, DataRowVersion.Default, null));
                myCommand.Parameters.Add(new SqlParameter("@output_Id", SqlDbType.Int, 4, ParameterDirection.InputOutput, true, 0, 0, string.Empty, DataRowVersion.Default, output_Id));
                // VarChar of up to 8000, so @output_Info carries up to 8000 characters each way.
                SqlParameter Param = new SqlParameter("@output_Info", SqlDbType.VarChar, 8000, string.Empty);
                Param.Value = output_Info;
                Param.Direction = ParameterDirection.InputOutput;
                myCommand.Parameters.Add(Param);

                myCommand.ExecuteNonQuery();

                // Convert turns a NULL @output_Info into an empty string, while a NULL @output_Id
                // makes ToInt32 throw.
                output_Info = Convert.ToString(myCommand.Parameters["@output_Info"].Value);
                output_Id = Convert.ToInt32(myCommand.Parameters["@output_Id"].Value);

                return (int)myCommand.Parameters["ReturnValue"].Value;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                myCommand.Parameters.Clear();
                closeConnection();
            }

        }
    }
}
