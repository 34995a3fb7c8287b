using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace Velnetec.Lib.Data
{
    /// <summary>
    /// Classe per connessione al database 
    /// </summary>
    public class QConnectionDB : IDisposable
    {
        /// <summary>
        /// Created only after a successful Open in Connect; every Set*Command, FillDataTable and
        /// UpdateDB call before that dereferences null.
        /// </summary>
        private SqlDataAdapter adapterConnectionDB;
        private SqlConnection connectionDB;
        private string stringConnection;
        private bool bIsDBRequired = true;

        /// <summary>
        /// Connection string per la connessione
        /// </summary>
        public string StringConnection
        {
            get { return stringConnection; }
            set { stringConnection = value; }
        }

        public bool IsDBRequired
        {
            get { return bIsDBRequired; }
            set { bIsDBRequired = value; }
        }

        private void CreateAdapter()
        {
            adapterConnectionDB = new SqlDataAdapter();
        }

        /// <summary>
        /// Permette di aprire la connessione
        /// </summary>
        /// <returns>Restituisce falso se la stringa di connessione non è valida o se l'apertura non riesce</returns>
        public bool Connect(string stringConnToUse)
        {
            bool bConnection = true;
            // The builder constructor throws on a malformed string, so Connect can throw instead
            // of returning false; a null argument yields an empty builder and fails the checks
            // below.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(stringConnToUse);
            if (builder.DataSource == "" || builder.DataSource == null)
            {
                bConnection = false;
            }
            // Credentials are required only without integrated security; with it, empty UserID and
            // Password are accepted.
            if (!builder.IntegratedSecurity)
            {
                if (builder.UserID == "" || builder.UserID == null)
                {
                    bConnection = false;
                }
                if (builder.Password == "" || builder.Password == null)
                {
                    bConnection = false;
                }
            }
            // Set IsDBRequired to false before Connect to allow a string without Initial Catalog,
            // such as one used to list databases.
            if (bIsDBRequired)
            {
                if (builder.InitialCatalog == "" || builder.InitialCatalog == null)
                {
                    bConnection = false;
                }
            }
            // All checks run without short-circuit, so any single failure leaves bConnection false
            // and no connection is created.
            if (bConnection)
            {
                // A connection and adapter from an earlier Connect are released first.
                Dispose();
                connectionDB = new SqlConnection(stringConnToUse);
                try
                {
                    // Stored before Open so it matches the connection being tried; cleared again
                    // if Open throws.
                    this.stringConnection = stringConnToUse;
                    connectionDB.Open();
                    // A new adapter per successful Connect discards any commands set on the
                    // previous one.
                    CreateAdapter();
                }
                catch
                {
                    // Any exception from Open is swallowed; the caller only sees false, with no
                    // detail of the cause.
                    stringConnection = "";
                    bConnection = false;
                }
            }
            return bConnection;
        }

        #region Query
        public void SetSelectCommand(string sSelect)
        {
            adapterConnectionDB.SelectCommand = new SqlCommand(sSelect, connectionDB);
        }

        /// <summary>
        /// Parameters must not be null; each SqlParameter can belong to only one collection, so
        /// reusing one across commands throws.
        /// </summary>
        public void SetSelectCommand(string sSelect, List<SqlParameter> Parameters)
        {
            this.SetSelectCommand(sSelect);
            foreach (SqlParameter param in Parameters)
            {
                adapterConnectionDB.SelectCommand.Parameters.Add(param);
            }
        }

        public void SetUpdateCommand(string sUpdate)
        {
            adapterConnectionDB.UpdateCommand = new SqlCommand(sUpdate, connectionDB);
        }

        public void SetUpdateCommand(string sUpdate, List<SqlParameter> Parameters)
        {
            this.SetUpdateCommand(sUpdate);
            foreach (SqlParameter param in Parameters)
            {
                adapterConnectionDB.UpdateCommand.Parameters.Add(param);
            }
        }

        public void SetInsertCommand(string sInsert)
        {
            adapterConnectionDB.InsertCommand = new SqlCommand(sInsert, connectionDB);
        }

        public void SetInsertCommand(string sInsert, List<SqlParameter> Parameters)
        {
            this.SetInsertCommand(sInsert);
            foreach (SqlParameter param in Parameters)
            {
                adapterConnectionDB.InsertCommand.Parameters.Add(param);
            }
        }

        public void SetDeleteCommand(string sDelete)
        {
            adapterConnectionDB.DeleteCommand = new SqlCommand(sDelete, connectionDB);
        }

        public void SetDeleteCommand(string sDelete, List<SqlParameter> Parameters)
        {
            this.SetDeleteCommand(sDelete);
            foreach (SqlParameter param in Parameters)
            {
                adapterConnectionDB.DeleteCommand.Parameters.Add(param);
            }
        }

        /// <summary>
        /// permette il riempimento una data table
        /// </summary>
        /// <param name="dataTable">Tabella che deve essere riempita</param>
        /// <returns>restituisce il risultato False = operazione non riuscita - True = Operazione riuscita</returns>
        public bool FillDataTable(DataTable dataTable)
        {
            // Only SqlException is turned into false; other errors, such as a missing select
            // command, still propagate.
            try
            {
                adapterConnectionDB.Fill(dataTable);
            }
            catch (SqlException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Permette di aggiornare il database
        /// </summary>
        /// <param name="dataTable">Tabella da aggiornare</param>
        public void UpdateDB(DataTable dataTable)
        {
            // Every failure, including concurrency errors, shows a message box and is then rethrown,
            // so the caller knows the rows were not saved.
            try
            {
                adapterConnectionDB.Update(dataTable);
            }
            catch
            {
                ShowUpdateError();
                throw;
            }
        }

        /// <summary>
        /// Kept apart from UpdateDB so that UpdateDB itself needs WPF only when an update fails.
        /// </summary>
        private static void ShowUpdateError()
        {
            MessageBox.Show("Errore nell'aggiornamento del database.");
        }
        #endregion 

        #region Schema

        /// <summary>
        /// Recupera le informazioni di schema del database
        /// </summary>
        /// <param name="sCollectionName">Nome della collezione di schema</param>
        /// <returns>Tabella con le informazioni di schema</returns>
        public DataTable GetSchema(String sCollectionName)
        {
            // Requires an open connection from a successful Connect; otherwise connectionDB is
            // null or closed.
            return connectionDB.GetSchema(sCollectionName);
        }

        /// <summary>
        /// Recupera le informazioni di schema del database
        /// </summary>
        /// <param name="sCollectionName">Nome della collezione di schema</param>
        /// <param name="sRestrictionValues">Valori di restrizione per filtrare il risultato</param>
        /// <returns>Tabella con le informazioni di schema</returns>
        public DataTable GetSchema(String sCollectionName, String[] sRestrictionValues)
        {
            return connectionDB.GetSchema(sCollectionName, sRestrictionValues);
        }

        #endregion

        /// <summary>
        /// Safe to call after a failed or never-attempted Connect because both fields are
        /// null-checked.
        /// </summary>
        public void Dispose()
        {
            if (adapterConnectionDB != null)
                adapterConnectionDB.Dispose();
            if (connectionDB != null)
                connectionDB.Dispose();
        }
    }
}
