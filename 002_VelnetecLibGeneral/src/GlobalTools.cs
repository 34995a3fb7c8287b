using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Globalization;
using Velnetec.Lib.General.XSD;

namespace Velnetec.Lib.General
{
    /// <summary>
    /// All state here is static and process-wide: the database flags, the message delegate and the
    /// program registry. The registry dictionary is used without locking.
    /// </summary>
    public static class GlobalTools
    {
        /// <summary>LO USERID NECESSARIO PER ESEGUIRE TUTTE LE OPERAZIONI (Quanto)</summary>
        public const string QuantoUserId = "Quanto";
        /// <summary>LA PASSWORD NECESSARIA PER ESEGUIRE TUTTE LE OPERAZIONI (Quanto)</summary>
        public const string QuantoPassword = "PASSWORD_PLACEHOLDER";

        /// <summary>IL CARATTERE DI SEPARAZIONE PER DEFAULT DELLA STRINGA DI VERSIONE</summary>
        public const Char VersionDefaultSeparator = '.';

        // PER GESTIRE IL REGISTRO SEGUENDO TUTTO L'INIZIO DEL MENUPATH
        public const string REGISTRY_KEY_Software = "Software";      // la root del registro
        public const string REGISTRY_KEY_Velnetec = "Velnetec Sistemi";
        public const string REGISTRY_KEY_QuantoDashboard = "Quanto BI";
        public const string REGISTRY_KEY_Login = "Login";

        public const string REGISTRY_VALUE_NAME_ConnServer = "Server";
        public const string REGISTRY_VALUE_NAME_ConnIsIntegrSec = "Integrated Security";
        public const string REGISTRY_VALUE_NAME_ConnUser = "User";
        public const string REGISTRY_VALUE_NAME_ConnDB = "Database";

        public const string REGISTRY_KEY_Dashboards = "Dashboards";

        public const string REGISTRY_KEY_Parameters = "Parameters";

        public const string REGISTRY_VALUE_NAME_ParameterValue = "Value";

        /// <summary>
        /// True se il database è l'AmassamentoTecnici di Quanto
        /// </summary>
        private static bool bDatabaseIsQuanto;
        /// <summary>
        /// True se il database è l'AmassamentoTecnici
        /// </summary>
        public static bool DatabaseIsQuanto { get { return bDatabaseIsQuanto; } set { bDatabaseIsQuanto = value; } }

        /// <summary>
        /// True se il database è il quanto di Quanto UE
        /// </summary>
        private static bool bDatabaseHasTpBilUE;
        /// <summary>
        /// True se il database è il quanto di Quanto UE
        /// </summary>
        public static bool DatabaseHasTpBilUE { get { return bDatabaseHasTpBilUE; } set { bDatabaseHasTpBilUE = value; } }

        /// <summary> Dizionario con tutti i programmi registrati come disponibili nella dll </summary>
        private static Dictionary<string, QProgramConfigData> dictionaryAvailablePrograms = new Dictionary<string, QProgramConfigData>();
        /// <summary>
        /// Returns a new list on each call, so callers cannot alter the registry through it.
        /// </summary>
        public static List<QProgramConfigData> AvailablePrograms { get { return dictionaryAvailablePrograms.Values.ToList(); } }
        /////////////////////////////////////////////////// SEZIONE EVENTO ///////////////////////////////////////////////////
        /// <summary>
        /// La funzione che si vuole usare per la notifica dei messaggi nelle applicazioni Windows Form
        /// </summary>
        private static QShowMessageDelegate genericShowMessage;
        /// <summary>
        /// La funzione che si vuole usare per la notifica dei messaggi nelle applicazioni Windows Form
        /// </summary>
        public static QShowMessageDelegate GenericShowMessage { get { return genericShowMessage; } set { genericShowMessage = value; } }

        public static bool AssignPropertiesToDataRow(string propertyNameOnly, string propertyName, object propertyValue, DataRow rowRef, string dataColumnName)
        {
            return AssignPropertiesToDataRow(propertyNameOnly, propertyName, propertyValue, rowRef, dataColumnName, false);
        }
        /// <summary>
        /// Funzione generica per assegnare un valore di una proprietà ad un campo di una delle Tables del DataSet
        /// </summary>
        /// <param name="propertyNameOnly">il nome della proprietà senza il suffisso</param>
        /// <param name="propertyName">il nome della proprietà</param>
        /// <param name="propertyValue">il valore della proprietà</param>
        /// <param name="rowRef">l'oggetto DataRow da modificare</param>
        /// <param name="dataColumnName">il nome del campo</param>
        /// <param name="bEmptyMeansNull">se true, una stringa vuota vale NULL</param>
        /// <returns>true se tutto è ok</returns>
        public static bool AssignPropertiesToDataRow(string propertyNameOnly, string propertyName, object propertyValue, DataRow rowRef, string dataColumnName, bool bEmptyMeansNull)
        {
            // A null row or a blank column name returns false without touching anything.
            bool bRetVal = (rowRef != null && !string.IsNullOrWhiteSpace(dataColumnName));

            if (bRetVal)
            {
                try
                {
                    // The value is written only when propertyNameOnly is empty or equals
                    // propertyName. Otherwise nothing changes, yet the method still returns true.
                    if (propertyNameOnly == propertyName || string.IsNullOrEmpty(propertyNameOnly))
                    {
                        // null is stored as DBNull.Value. With bEmptyMeansNull, only an exact ""
                        // is then overwritten with DBNull; whitespace is kept.
                        rowRef[dataColumnName] = propertyValue == null ? DBNull.Value : propertyValue;
                        if (bEmptyMeansNull)
                            if (propertyValue is string)
                                if (propertyValue.ToString() == "")
                                    rowRef[dataColumnName] = DBNull.Value;
                    }
                }
                catch
                {
                    // An unknown column, a type the column rejects, or any other DataRow exception
                    // yields false instead of throwing.
                    bRetVal = false;
                }
            }

            return bRetVal;
        }

        public static string DBObjectToString(object objString)
        {
            // Only a boxed string passes. Other types such as int return null rather than being
            // converted.
            if (objString == DBNull.Value || objString as string == null)
                return null;

            return (string)objString;
        }

        public static DateTime? DBObjectToNullableDateTime(object objDate)
        {
            // Only a boxed DateTime passes. Anything else, like a string date, returns null.
            if (objDate == DBNull.Value || objDate as DateTime? == null)
                return null;

            return (DateTime)objDate;
        }
        public static DateTime DBObjectToDateTime(object objDate)
        {
            // DBNull, null and non-DateTime values all become DateTime.MinValue.
            if (objDate == DBNull.Value || objDate as DateTime? == null)
                return DateTime.MinValue;

            return (DateTime)objDate;
        }

        public static byte[] DBObjectToByteArray(object objBytes)
        {
            // Anything that is not a byte[], DBNull included, gives null.
            return objBytes as byte[];
        }

        public static int DBObjectToInt(object objInt)
        {
            // Only a boxed int passes, so short, long or decimal values return 0 rather than being
            // converted.
            if (objInt == DBNull.Value || objInt as int? == null)
                return 0;

            return (int)objInt;
        }
        public static decimal? DBObjectToNullableDDecimal(object objRef)
        {
            // Only a boxed decimal passes. A double from the database returns null.
            if (objRef == DBNull.Value || objRef as decimal? == null)
                return null;

            return (decimal)objRef;
        }

        /// <summary>
        /// Transforma un tipo .net nel tipo SqlDbType
        /// </summary>
        /// <param name="type">il tipo .net</param>
        public static SqlDbType TypeToSqlDbType(Type type)
        {
            SqlDbType sqlDbType = SqlDbType.VarChar;

            // Names are compared lowercased after Nullable<T> is unwrapped to T, and anything not
            // matched falls back to VarChar. bool maps to SmallInt, so flags travel as 0/1 (see BoolToInt).
            switch ((Nullable.GetUnderlyingType(type) ?? type).Name.ToLower())
            {
                case "int32":
                case "int": // Solo int
                    sqlDbType = SqlDbType.Int;
                    break;
                case "int?": // int nullable
                    sqlDbType = SqlDbType.Int;
                    break;
                case "string":
                    sqlDbType = SqlDbType.VarChar;
                    break;
                case "datetime":
                    sqlDbType = SqlDbType.DateTime;
                    break;
                case "datetime?":
                    sqlDbType = SqlDbType.DateTime;
                    break;
                case "boolean":
                case "bool":
                    sqlDbType = SqlDbType.SmallInt;
                    break;
                case "bool?":
                    sqlDbType = SqlDbType.SmallInt;
                    break;
                case "int16":
                    sqlDbType = SqlDbType.SmallInt;
                    break;
                case "int16?":
                    sqlDbType = SqlDbType.SmallInt;
                    break;
                case "decimal":
                    sqlDbType = SqlDbType.Decimal;
                    break;
                case "decimal?":
                    sqlDbType = SqlDbType.Decimal;
                    break;
                case "double":
                    sqlDbType = SqlDbType.Float;
                    break;
                case "double?":
                    sqlDbType = SqlDbType.Float;
                    break;
                case "guid":
                    sqlDbType = SqlDbType.UniqueIdentifier;
                    break;
                case "guid?":
                    sqlDbType = SqlDbType.UniqueIdentifier;
                    break;
            }

            return sqlDbType;
        }

        /// <summary>
        /// Trasforma una stringa in uno Stream (utilizzato per i test)
        /// </summary>
        /// <param name="s">La stringa da trasformare</param>
        /// <returns>Il MemoryStream con dentro la stringa.</returns>
        public static Stream StringToStream(String s)
        {
            MemoryStream ms = new MemoryStream();
            // The writer is flushed but not disposed, since disposing it would also close ms. It
            // writes UTF-8 without a BOM, and Position is reset so readers start at the first
            // byte.
            StreamWriter writer = new StreamWriter(ms);
            writer.Write(s);
            writer.Flush();
            ms.Position = 0;

            return ms;
        }

        //  questa funzione legge da uno Stream e carica su un Byte Array
        public static byte[] StreamToByteArray(Stream stream)
        {
            Int64 storePosition = 0;

            //Save current position and reset to start to make sure that we capture the complete stream.
            if (stream.CanSeek)
            {
                storePosition = stream.Position;
                stream.Position = 0;
            }
            try
            {
                byte[] buffer = new byte[4096];

                int read = 0, chunk;
                // Reading starts at offset read, so partial reads keep filling the same buffer.
                // When the buffer is full, ReadByte probes for more data before doubling. For
                // example, a 5000-byte stream grows 4096 to 8192 and is then trimmed to 5000.
                while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
                {
                    read += chunk;

                    // If we've reached the end of our buffer, check to see if there's
                    // any more information
                    if (read == buffer.Length)
                    {
                        int nextByte = stream.ReadByte();

                        // End of stream? If so, we're done
                        if (nextByte == -1)
                        {
                            // A stream of exactly buffer.Length bytes returns the buffer itself,
                            // with no trim copy.
                            return buffer;
                        }

                        // Nope. Resize the buffer, put in the byte we've just
                        // read, and continue
                        byte[] newBuffer = new byte[buffer.Length * 2];
                        Buffer.BlockCopy(buffer, 0, newBuffer, 0, buffer.Length);
                        Buffer.SetByte(newBuffer, read, (byte)nextByte);
                        buffer = newBuffer;
                        read++;
                    }
                }
                var ret = buffer;

                // Buffer is now too big. Shrink it.
                if (buffer.Length != read)
                {
                    ret = new byte[read];
                    Buffer.BlockCopy(buffer, 0, ret, 0, read);
                }

                return ret;
            }
            finally
            {
                // go back to the position of stream where you started with
                if (stream.CanSeek) stream.Position = storePosition;
            }
        }
        /// <summary>
        /// Operazioni sui nullable
        /// </summary>
        /// <param name="uId">oggetto Guid da annullare</param>
        /// <returns>Guid valido</returns>
        public static Guid NullableGuidToGuid(Guid? uId)
        {
            return uId ?? Guid.Empty;
        }
        /// <summary>
        /// Operazioni sui nullable
        /// </summary>
        /// <param name="uId">oggetto Guid da controllare</param>
        /// <returns>true se vuoto</returns>
        public static bool GuidIsNullOrEmpty(Guid? uId)
        {
            // Both null and Guid.Empty count as empty.
            if (uId.HasValue)
                return (uId == Guid.Empty);

            return true;
        }
        /// <summary>
        /// Operazioni sui nullable
        /// </summary>
        /// <param name="uId">oggetto Guid da controllare</param>
        /// <returns>true se vuoto</returns>
        public static bool GuidIsNullOrEmpty(Guid uId)
        {
            return (uId == Guid.Empty);
        }
        /// <summary>
        /// Operazioni sui nullable
        /// </summary>
        /// <param name="b">oggetto Boolean da annullare</param>
        /// <returns>Boolean valido</returns>
        public static bool NullableBoolToBool(bool? b)
        {
            return b ?? false;
        }

        public static int BoolToInt(bool b)
        {
            int iRetVal = b ? 1 : 0;
            return iRetVal;
        }
        public static int BoolToInt(bool? b)
        {
            int iRetVal = BoolToInt(NullableBoolToBool(b));
            return iRetVal;
        }

        public static bool IntToBool(int i)
        {
            // Any nonzero value is true, for example -1 or 2.
            return Convert.ToBoolean(i);
        }
        public static bool IntToBool(int? i)
        {
            int iRif = i ?? 0;
            return IntToBool(iRif);
        }

        /// <summary>
        /// Trasforma un booleano in stringa
        /// </summary>
        /// <param name="bInput">il booleano iniziale</param>
        /// <param name="bSuppressFalse">se vero non transforma nella stringa "false"</param>
        /// <returns>la stringa corrispondente al booleano</returns>
        public static string BoolToString(bool bInput, bool bSuppressFalse = false)
        {
            string sRetVal = "false";

            if (bInput)
                sRetVal = "true";
            else if (bSuppressFalse)
                sRetVal = "";   // si può usare per transformare il FALSE di un booleano nullable nella stringa vuota

            return sRetVal;
        }
        /// <summary>
        /// Transforma la rappresentazione stringa di un booleano (true/false o 1/0) in booleano, in senso "tollerante"
        /// </summary>
        /// <param name="sValue">la stringa da trasformare</param>
        /// <returns>il booleano corrispondente</returns>
        public static bool? StringToNullableBool(string sValue)
        {
            bool? bRetValue = null;

            if (!string.IsNullOrWhiteSpace(sValue))
            {
                // Only "true", "1", "false" and "0" are recognised, ignoring case but not
                // surrounding spaces. " 1" or "yes" gives null, like blank input.
                switch (sValue.ToLower())
                {
                    case "true":
                        bRetValue = true;
                        break;
                    case "1":
                        bRetValue = true;
                        break;
                    case "false":
                        bRetValue = false;
                        break;
                    case "0":
                        bRetValue = false;
                        break;
                }
            }

            return bRetValue;
        }
        /// <summary>
        /// Trasforma un numero in una stringa con il formato della lingua italiana. E.G. 12346.76543 => 12.346,77
        /// </summary>
        /// <param name="nToConvert">Il numero da convertire (double)</param>
        /// <param name="nPrecision">la precisione da usare</param>
        /// <returns>La stringa formattata col numero</returns>
        public static String NumberToFormattedString(double nToConvert, int nPrecision = 2)
        {
            // A new CultureInfo is writable, so setting NumberDecimalDigits does not affect any
            // shared culture. With nPrecision 0, 12346.76543 becomes "12.347".
            CultureInfo culture = new CultureInfo("it-IT");
            NumberFormatInfo numFormat = culture.NumberFormat;
            numFormat.NumberDecimalDigits = nPrecision;

            return nToConvert.ToString("N", numFormat);
        }

        public static String FileToString(String sFilePath)
        {
            return File.ReadAllText(sFilePath);
        }

        public static String StrigListToString(IEnumerable<String> sList, String separator)
        {
            String sOut = "";
            if (sList != null)
            {
                if (separator == null)
                    separator = "";
                foreach (String s in sList)
                {
                    // A separator is added only once text has accumulated, so leading empty items
                    // vanish: ["", "a", "b"] with "," gives "a,b", while ["a", "", "b"] gives
                    // "a,,b".
                    if (!String.IsNullOrEmpty(sOut))
                        sOut += separator;
                    sOut += s;
                }
            }

            return sOut;
        }
        public static List<String> StringToStringList(String sIn, String separator)
        {
            List<String> lOut = new List<String>();
            // Null or empty input gives an empty list, not a list holding one empty string. Empty
            // entries between separators are kept.
            if (!String.IsNullOrEmpty(sIn))
                lOut = sIn.Split(new String[] { separator }, StringSplitOptions.None).ToList();

            return lOut;
        }

        public static QDataStateType DataRowStateToDataStateType(DataRowState dataRowState)
        {
            // Detached and any unlisted state map to Undefined.
            QDataStateType qDataStateType = QDataStateType.Undefined;

            switch (dataRowState)
            {
                case DataRowState.Added:
                    qDataStateType = QDataStateType.New;
                    break;
                case DataRowState.Deleted:
                    qDataStateType = QDataStateType.MarkDeleted;
                    break;
                case DataRowState.Detached:
                    qDataStateType = QDataStateType.Undefined;
                    break;
                case DataRowState.Modified:
                    qDataStateType = QDataStateType.Modified;
                    break;
                case DataRowState.Unchanged:
                    qDataStateType = QDataStateType.Unchanged;
                    break;
            }

            return qDataStateType;
        }
        /// <summary>
        /// Assegna il DataState (Unchanged, Modified, Deleted, ecc.) alla DataRow usando le proprietà della DataRow
        /// </summary>
        /// <param name="rowRef">la DataRow</param>
        /// <param name="dataState">il DataState scelto</param>
        /// <returns>true se tutto ok</returns>
        public static bool AssignDataRowStateFromDataStateType(DataRow rowRef, QDataStateType dataState)
        {
            bool bRetValue = true;

            try
            {
                QDataStateType currentDataState = GlobalTools.DataRowStateToDataStateType(rowRef.RowState);

                // A zero dataState, or one equal to the current state, leaves the row untouched.
                // Any DataRow exception, including a null rowRef, makes the method return false.
                if (dataState != 0 && dataState != currentDataState)
                {
                    /* Processo, non so perché, ogni stato dei dati in modo molto pilatesco
                     * 
                     * REGOLE PER LE TRANSIZIONI
                     * 1. Dal DataRowState.Deleted dichiaro direttamente il RejectChanges
                     * 2. Dal DataRowState.Added o DataRowState.Modified dichiaro direttamente l'AcceptChanges
                     * 3. A questo uso la regola che è possibile passare da DataRowState.Added a DataRowState.Unchanged
                     *          e allo stesso modo, da un DataRowState.Modified, poi fare le stesse operazioni del DataRowState.Unchanged
                    */
                    if (rowRef.RowState == DataRowState.Deleted)
                        rowRef.RejectChanges();

                    // Order matters: RejectChanges first brings a Deleted row back to Unchanged,
                    // and AcceptChanges brings Added or Modified rows to Unchanged. SetAdded and
                    // SetModified only work on Unchanged rows, and AcceptChanges makes the current
                    // values the new originals.
                    if (rowRef.RowState == DataRowState.Added || rowRef.RowState == DataRowState.Modified)
                        rowRef.AcceptChanges();

                    if (rowRef.RowState == DataRowState.Unchanged)
                    {
                        // dataState is tested as bit flags, with precedence MarkDeleted, then New,
                        // then Modified. A target of Unchanged needs no further call once the row
                        // is Unchanged.
                        if ((dataState & QDataStateType.MarkDeleted) == QDataStateType.MarkDeleted)
                            rowRef.Delete();
                        else if ((dataState & QDataStateType.New) == QDataStateType.New)
                            rowRef.SetAdded();
                        else if ((dataState & QDataStateType.Modified) == QDataStateType.Modified)
                            rowRef.SetModified();
                    }
                }
            }
            catch { bRetValue = false; }

            return bRetValue;
        }

        public static T GenericConvert<T>(object objToConvert)
        {
            T toReturn;
            try
            {
                // Any failed conversion, including null to a value type, returns default(T). A
                // real 0 or null is indistinguishable from a failure: GenericConvert<int>("12")
                // gives 12, "abc" gives 0.
                object changed = System.Convert.ChangeType(objToConvert, typeof(T));
                toReturn = (T)changed;
            }
            catch { toReturn = default(T); }
            return toReturn;
        }

        public static object GetDefaultValue(System.Type t)
        {
            if (t.IsValueType)
            {
                // A value type gets its zero value, for example 0, false or Guid.Empty.
                return Activator.CreateInstance(t);
            }
            return null;
        }

        /// <summary> Calcola il risultato di una qualsiasi espressione matematica, del tipo "A+1*(Numero+123.45)/56.6743*3-12.3" </summary>
        public static double EvalExpression(string sExpression)
        {
            // Evaluated by the DataColumn expression engine on a one-row table. Identifiers
            // resolve as columns of this table, where only "expression" exists. The string-typed
            // column returns the result as text, which is then parsed back.
            DataTable fakeTable = new DataTable();
            fakeTable.Columns.Add("expression", string.Empty.GetType(), sExpression);
            var fakeRow = fakeTable.NewRow();
            fakeTable.Rows.Add(fakeRow);
            return double.Parse((string)fakeRow["expression"]);
        }

        /// <summary>
        /// Rimuove un carattere specificato da una stringa. Funzione usata in RichDataAdapter e creata per superare il lavoro fatto da QuantoXmlReplaceCharacter
        /// </summary>
        public static string RemoveCharacter(string str, char cToRemove)
        {
            string sOut = null;
            if (string.IsNullOrEmpty(str))
                sOut = str;
            else
            {
                // Splitting and rejoining drops every occurrence: "a-b-c" with '-' gives "abc". A
                // string made only of that character gives "".
                string[] parts = str.Split(cToRemove);
                foreach (string s in parts)
                    sOut += s;
            }
            return sOut;
        }
        /// <summary>
        /// Restituisce uns tringa ma estratta dall'array passato.
        /// </summary>
        /// <param name="sArrayIn">Array di stringhe da cui estrarre la stringa</param>
        /// <param name="nElementIndex">Indice della stringa</param>
        /// <param name="nStartIndex">Indice dove iniziare l'estrazione nella stringa</param>
        /// <param name="nLength">quanti caratteri estrarre</param>
        /// <returns></returns>
        public static string SubstringInArray(string[] sArrayIn, int nElementIndex, int nStartIndex, int nLength)
        {
            string sRetVal = "";
            // Only the element index is guarded, and only from above. A negative index, a null
            // element, or a range past the element's length throws.
            if (sArrayIn != null && sArrayIn.Length > 0 && sArrayIn.Length > nElementIndex)
                sRetVal = sArrayIn[nElementIndex].Substring(nStartIndex, nLength);
            //
            return sRetVal;
        }

        public static string CreateStringConnection(string sServer, bool bIsIntegrSec, string sUser, string sPass, string sDatabase)
        {
            SqlConnectionStringBuilder strBuilder = new SqlConnectionStringBuilder();

            try
            {
                strBuilder["Data Source"] = sServer;
                // The registry value name doubles as the connection-string keyword. If any
                // assignment throws, keys set before it are kept, later ones are skipped, and no
                // error surfaces.
                strBuilder[GlobalTools.REGISTRY_VALUE_NAME_ConnIsIntegrSec] = bIsIntegrSec;
                strBuilder["User ID"] = sUser;
                strBuilder["Password"] = sPass;
                strBuilder["Initial Catalog"] = sDatabase;
            }
            catch { }

            return strBuilder.ConnectionString;
        }
        /// <summary>
        /// Null or whitespace gives the default. A malformed string makes the builder constructor
        /// throw ArgumentException, which is not caught, and csb is never null after construction.
        /// The same holds for the four getters below.
        /// </summary>
        public static string GetServerNameFromStringConnection(string sConnection)
        {
            string sServerName = "";
            if (!string.IsNullOrWhiteSpace(sConnection))
            {
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(sConnection);
                if (csb != null)
                    sServerName = csb.DataSource;
            }
            return sServerName;
        }
        public static bool GetIntegrSecFromStringConnection(string sConnection)
        {
            bool bIsIntegrSec = false;
            if (!string.IsNullOrWhiteSpace(sConnection))
            {
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(sConnection);
                if (csb != null)
                    bIsIntegrSec = csb.IntegratedSecurity;
            }
            return bIsIntegrSec;
        }
        public static string GetUserNameFromStringConnection(string sConnection)
        {
            string sUserName = "";
            if (!string.IsNullOrWhiteSpace(sConnection))
            {
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(sConnection);
                if (csb != null)
                    sUserName = csb.UserID;
            }
            return sUserName;
        }
        public static string GetPasswordFromStringConnection(string sConnection)
        {
            string sPass = "";
            if (!string.IsNullOrWhiteSpace(sConnection))
            {
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(sConnection);
                if (csb != null)
                    sPass = csb.Password;
            }
            return sPass;
        }
        public static string GetDatabaseNameFromStringConnection(string sConnection)
        {
            string sDatabase = "";
            if (!string.IsNullOrWhiteSpace(sConnection))
            {
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(sConnection);
                if (csb != null)
                    sDatabase = csb.InitialCatalog;
            }
            return sDatabase;
        }
        /// <summary>
        /// Fa una copia di un oggetto per valore e non per riferimento, in pratica esegue la DeepCopy
        /// </summary>
        /// <param name="objectSource">l'oggetto che voglio copiare per valore</param>
        /// <returns>una copia clone di un oggetto</returns>
        public static object CopyObjectByValue(object objectSource)
        {
            StructWithObject oStruct;

            // 1. faccio una copia per valore (basta per i tipi valore)
            oStruct.obj = objectSource;
            // 2. ora lo metto sulla variabile di tipo Object
            object obj = oStruct.obj;
            // 3. un tipo riferimento (Serializable) lo serializzo e lo rileggo, così la copia non condivide nulla
            if (obj != null && !obj.GetType().IsValueType)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(ms, obj);
                    ms.Position = 0;
                    obj = formatter.Deserialize(ms);
                }
            }
            // 4. ritorno il risultato
            return obj;
        }

        /// <summary>
        /// Aggiunge un programma ai disponibili
        /// </summary>
        /// <param name="sClassName">nome della classe</param>
        /// <param name="sDescription">la descrizione</param>
        /// <param name="funcCreate">la funzione di istanza della classe</param>
        /// <param name="requiredPreliminaryData">i dati preliminari necessari</param>
        /// <returns>true se tutto ok</returns>
        public static bool AddAvailableProgram(string sClassName, string sDescription, Func<object> funcCreate, QPreliminaryDataTypes requiredPreliminaryData)
        {
            // Registration is by exact, case-sensitive class name, and the first registration
            // wins. A null name throws ArgumentNullException from the dictionary.
            if (dictionaryAvailablePrograms.ContainsKey(sClassName))
                return false;

            QProgramConfigData qProgram = new QProgramConfigData();
            qProgram.ClassName = sClassName;
            qProgram.Description = sDescription;
            qProgram.FuncCreate = funcCreate;
            qProgram.RequiredPreliminaryData = requiredPreliminaryData;

            dictionaryAvailablePrograms.Add(sClassName, qProgram);
            return true;
        }

        /// <summary>
        /// Crea un progetto a partire dalla classe
        /// </summary>
        /// <param name="sClassName">il nome della classe</param>
        /// <returns>null se non trova nulla, altrimento il tipo richiesto</returns>
        public static object CreateAvailableProgramInstance(string sClassName)
        {
            // A null name throws here. A registered entry with a null FuncCreate throws when
            // invoked.
            if (!dictionaryAvailablePrograms.ContainsKey(sClassName))
                return null;

            return dictionaryAvailablePrograms[sClassName].FuncCreate();
        }

        /// <summary>
        /// Restituisce il programma configurato
        /// </summary>
        /// <param name="sClassName">il nome del programma</param>
        /// <returns>il programma se lo trova, null se non lo trova</returns>
        public static QProgramConfigData GetAvailableProgramConfigData(string sClassName)
        {
            QProgramConfigData retVal = null;
            try
            {
                // TryGetValue throws for a null name. That is swallowed, so both null and unknown
                // names give null.
                dictionaryAvailablePrograms.TryGetValue(sClassName, out retVal);
            }
            catch {}

            return retVal;
        }
        #region --------------------------------------------------- SEZIONE GESTIONE DEGLI INTERVALLI -----------------------------------------
        /// <summary>
        /// Restituisce tutti i mesi contenuti in un periodo, inclusi i mesi di inizio e fine
        /// </summary>
        /// <param name="dStart">la data di inizio</param>
        /// <param name="dEnd">la data di fine</param>
        /// <returns>La lista dei mesi nel periodo</returns>
        public static List<QMonth> GetDateIntervalMonths(DateTime dStart, DateTime dEnd)
        {
            List<QMonth> toRet = new List<QMonth>();

            if (dStart <= dEnd)
            {
                // Start is moved to the first of its month, so the end month is included even when
                // dEnd falls mid-month. For example, 15 Jan to 3 Mar yields Jan, Feb, Mar. dStart
                // after dEnd yields an empty list, and AccountingYearId is not filled.
                DateTime dIndex = new DateTime(dStart.Year, dStart.Month, 1);

                do
                {
                    toRet.Add(new QMonth { Month = dIndex.Month, Description = GetMonthIdDescription(dIndex.Month), ShortDescription = GetMonthIdShortDescription(dIndex.Month), Year = dIndex.Year });

                    dIndex = dIndex.AddMonths(1);
                } while (dIndex <= dEnd);
            }

            return toRet;
        }

        public static string GetMonthIdDescription(int nId)
        {
            string sRetVal = "";
            switch (nId)
            {
                case 1:
                    sRetVal = "Gennaio";
                    break;
                case 2:
                    sRetVal = "Febbraio";
                    break;
                case 3:
                    sRetVal = "Marzo";
                    break;
                case 4:
                    sRetVal = "Aprile";
                    break;
                case 5:
                    sRetVal = "Maggio";
                    break;
                case 6:
                    sRetVal = "Giugno";
                    break;
                case 7:
                    sRetVal = "Luglio";
                    break;
                case 8:
                    sRetVal = "Agosto";
                    break;
                case 9:
                    sRetVal = "Settembre";
                    break;
                case 10:
                    sRetVal = "Ottobre";
                    break;
                case 11:
                    sRetVal = "Novembre";
                    break;
                case 12:
                    sRetVal = "Dicembre";
                    break;
            }
            return sRetVal;
        }
        public static string GetMonthIdShortDescription(int nId)
        {
            // The first three letters of the Italian name, for example "Gen". An out-of-range id
            // gives "".
            string sRetVal = GetMonthIdDescription(nId);
            if (!string.IsNullOrEmpty(sRetVal))
                if (sRetVal.Length >= 3)
                    sRetVal = sRetVal.Substring(0, 3);
            //
            return sRetVal;
        }
        #endregion ----------------------------------------------------- FINE SEZIONE -------------------------------------------------------

        /// <summary>
        /// Serve a mettere il ' (apice) preceduto da ' (un altro apice) così da poterlo passare come sWhere di una Select
        /// </summary>
        /// <param name="sIn">La stringa che contiene l'apice</param>
        /// <returns>La stringa corretta</returns>
        public static string RaddoppiaApici(string sIn)
        {
            // Null or whitespace is returned unchanged. Only single quotes are doubled: "l'anno"
            // becomes "l''anno".
            string sOut = sIn;
            if (!string.IsNullOrWhiteSpace(sIn))
                sOut = sIn.Replace("'", "''");

            return sOut;
        }
        /// <summary>
        /// Serve per confrontare due stringhe di versione
        /// </summary>
        /// <param name="sStringVersion1">La prima stringa di versione</param>
        /// <param name="sStringVersion2">La seconda stringa di versione</param>
        /// <param name="charSeparator">il carattere che funge da separatore, in genere si usa la costante GlobalTools.VersionDefaultSeparator</param>
        /// <returns>-1 se la prima è minore, 0 se sono uguali, 1 se la prima è maggiore</returns>
        public static int VersionCompare(String sStringVersion1, String sStringVersion2, Char charSeparator)
        {
            int retVal = 0;

            bool b1IsNullOrWhiteSpace = String.IsNullOrWhiteSpace(sStringVersion1);
            bool b2IsNullOrWhiteSpace = String.IsNullOrWhiteSpace(sStringVersion2);

            if (b1IsNullOrWhiteSpace)
            {
                if (b2IsNullOrWhiteSpace)
                    retVal = 0;
                else
                    retVal = -1;
            }
            else
            {
                if (b2IsNullOrWhiteSpace)
                    retVal = 1;
                else
                {
                    // Segments that are both whole numbers are compared as numbers ("1.10" is greater
                    // than "1.9"), the others as text, ignoring case. If every shared segment is
                    // equal, the one with more segments is greater: "1.2" vs "1.2.0" gives -1. A
                    // blank version ranks below any non-blank one.
                    String[] sSplittedVer1 = sStringVersion1.Split(charSeparator);
                    String[] sSplittedVer2 = sStringVersion2.Split(charSeparator);

                    int nMin = sSplittedVer1.Length;
                    if (sSplittedVer2.Length < nMin)
                        nMin = sSplittedVer2.Length;

                    for (int i = 0; i < nMin; i++)
                    {
                        int n1, n2;
                        if (int.TryParse(sSplittedVer1[i], out n1) && int.TryParse(sSplittedVer2[i], out n2))
                            retVal = n1.CompareTo(n2);
                        else
                            retVal = String.Compare(sSplittedVer1[i], sSplittedVer2[i], true);
                        if (retVal != 0)
                            break;
                    }

                    if (retVal == 0)
                    {
                        // significa che sono uguali, li differenzio per la lunghezza
                        if (sSplittedVer1.Length > sSplittedVer2.Length)
                            retVal = 1;
                        else if (sSplittedVer1.Length < sSplittedVer2.Length)
                            retVal = -1;
                    }
                }
            }

            // trasformo nel risultato di ritorno atteso
            if (retVal < 0)
                retVal = -1;
            if (retVal > 0)
                retVal = 1;

            // Ritorno
            return retVal;
        }

        /// <summary>
        /// Sincronizza le colonne della DataTable con un certo tipo di dato, in pratica ne crea le colonne
        /// </summary>
        /// <param name="dtToSync">La DataTable</param>
        /// <param name="typeRef">Il tipo</param>
        public static void SyncDataTableColumnsToType(DataTable dtToSync, Type typeRef)
        {
            if (dtToSync != null && typeRef != null)
            {
                var properties = typeRef.GetProperties();
                // Existing columns are removed first, then one column is added per public
                // property. Nullable<T> is unwrapped because DataColumn does not accept Nullable
                // types, so nulls become DBNull. Column order follows GetProperties.
                dtToSync.Columns.Clear();

                foreach (var prop in properties)
                    dtToSync.Columns.Add(new DataColumn(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType));
            }
        }

        /// <summary>
        /// Crea una stringa che rappresenta una data e l'ora, escludendo i secondi. Grazie a questa si possono fare dei controlli per la validità di un documento.
        /// </summary>
        /// <param name="dateRef"></param>
        /// <returns></returns>
        public static string GetDateTimeId(DateTime dateRef)
        {
            string sRetVal = "";

            sRetVal = dateRef.Year.ToString("0000");
            sRetVal += "_";
            sRetVal += dateRef.Month.ToString("00");
            sRetVal += dateRef.Day.ToString("00");
            sRetVal += "_";

            // Each of the four digits of hour and minute adds its value to 65 and is appended as
            // decimal text, so a digit 7 appends "72".
            string sIDHourMinute = dateRef.Hour.ToString("00") + dateRef.Minute.ToString("00");
            foreach (char c in sIDHourMinute)
            {
                int iToAdd = 65;
                try { iToAdd += (int)Char.GetNumericValue(c); }
                catch { }
                sRetVal += iToAdd.ToString();
            }

            return sRetVal;
        }

    }

    public class QMonth
    {
        public int Month { get; set; }
        public int Year { get; set; }
        public string Description { get; set; }
        public string ShortDescription { get; set; }

        /// <summary>
        /// serve per poter gestire gli anni contabili non coincidenti
        /// </summary>
        public string AccountingYearId { get; set; }

        public DateTime? DateStart
        {
            get
            {
                // Month must be 1 to 12 and Year above 0; otherwise both DateStart and DateEnd are null.
                if (Year > 0 && Month > 0 && Month <= 12)
                    return new DateTime(Year, Month, 1);
                return null;
            }
        }
        public DateTime? DateEnd
        {
            get
            {
                if (Year > 0 && Month > 0 && Month <= 12)
                    return new DateTime(Year, Month, DateTime.DaysInMonth(Year, Month));
                return null;
            }
        }

        public QMonth NextMonth
        {
            get
            {
                QMonth qNextMonth = new QMonth();
                if (this.DateEnd.HasValue)
                {
                    DateTime dWorkWith = this.DateEnd.Value;
                    // Adding one day to the last day rolls December into January of the next year.
                    // Description and ShortDescription are not filled, and an invalid month yields
                    // a QMonth with Month and Year 0.
                    DateTime dEndPlusOne = dWorkWith.AddDays(1);        // questa è la data successiva, da questa ritiro i valori per passare al nuovo mese
                    qNextMonth.Month = dEndPlusOne.Month;
                    qNextMonth.Year = dEndPlusOne.Year;
                    qNextMonth.AccountingYearId = this.AccountingYearId;
                }

                return qNextMonth;
            }
        }

        public override string ToString()
        {
            // ShortDescription is null unless it was assigned, as GetDateIntervalMonths does.
            return this.ShortDescription;
        }
    }
    public class QProgramConfigData
    {
        private string sClassName;
        private string sDescription;
        private Func<object> funcCreate;
        private QPreliminaryDataTypes requiredPreliminaryData;

        public string ClassName { get { return sClassName; } set { sClassName = value; } }
        public string Description { get { return sDescription; } set { sDescription = value; } }
        public Func<object> FuncCreate { get { return funcCreate; } set { funcCreate = value; } }
        public QPreliminaryDataTypes RequiredPreliminaryData { get { return requiredPreliminaryData; } set { requiredPreliminaryData = value; } }
    }

    public class QStringWriterUtf8 : StringWriter
    {
        /// <summary>
        /// StringWriter normally reports UTF-16. Reporting UTF-8 makes an XmlWriter over it declare
        /// utf-8 in the XML header, while the text itself stays a .NET string.
        /// </summary>
        public override Encoding Encoding { get { return Encoding.UTF8; } }
    }

    /// <summary>Utilizzata per identificare l'asse temporale di un grafico trammite un Id e l'oggetto contenuto</summary>
    public class QTick
    {
        public double Order { get; set; }
        public int Id { get; set; }
        public object Content { get; set; }
    }

    public class QDescribedType
    {
        public QDescribedType(string description, Type type, object defaultValue)
        {
            this.Description = description;
            this.Type = type;
            this.DefaultValue = defaultValue;
        }
        public QDescribedType(string description, Type type)
            : this(description, type, null) { }
        public string Description { get; set; }
        public Type Type { get; set; }
        public object DefaultValue { get; set; }
        public override string ToString()
        {
            return Description;
        }
    }
}
