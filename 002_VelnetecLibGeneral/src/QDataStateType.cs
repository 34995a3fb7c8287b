using System;

namespace Velnetec.Lib.General
{
    /// <summary>
    /// Stato dei dati di una riga; usato come insieme di bit, Undefined vale zero
    /// </summary>
    [Flags]
    public enum QDataStateType
    {
        Undefined = 0,
        New = 1,
        MarkDeleted = 2,
        Modified = 4,
        Unchanged = 8
    }

    /// <summary>
    /// Dati preliminari richiesti da un programma registrato
    /// </summary>
    public enum QPreliminaryDataTypes
    {
    }

    /// <summary>
    /// Funzione per la notifica dei messaggi
    /// </summary>
    public delegate void QShowMessageDelegate(string sMessage);

    /// <summary>
    /// Struttura con un oggetto, per la copia per valore
    /// </summary>
    public struct StructWithObject
    {
        public object obj;
    }
}

namespace Velnetec.Lib.General.XSD
{
}
