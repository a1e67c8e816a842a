/*
 * Exposes the MercatorUi document engines (action, booking, inventory, transfer and billing), a
 * set of global settings and raw SQL through ASMX web methods that an external client calls over
 * SOAP or script. A document session starts with a key-checked InitNew or InitExisting call, which
 * creates an engine and returns only its UniqueIdForExtApp string. Each later per-document call
 * passes that id back; it is looked up in MercatorUi.Globals.EnginesUsedByExtApp and cast to the
 * expected engine type. The client then reads flags and tables, edits header and line cells by
 * column name with string-to-type conversion, runs engine actions such as Save or TransformUp, and
 * ends with the matching Close, which closes and disposes the engine. Results travel in the *Mws
 * wrapper types, built either from a value or from an error text. VerifySecureKey checks a
 * day-based key from a SOAP header and counts failures per client address in a static dictionary
 * that outlives each request.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Configuration;
using Bootstrap;
#pragma warning disable ASMX2001

namespace FenmeRix
{
    /// <summary>
    /// ASMX creates a new instance of this class for each request, so instance fields such as
    /// SecurityCredentials last for one call only, while static fields such as SecureKeyTimes
    /// persist for the whole application. ScriptService also lets ASP.NET AJAX script call these
    /// methods, not only SOAP clients.
    /// </summary>
    [WebService(Namespace = "http://erp.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.ComponentModel.DesignerCategory("")]
    [System.Web.Script.Services.ScriptService]
    public class FenmeRix : System.Web.Services.WebService
    {
        /// <summary>
        /// The ASMX runtime fills this public field from the SOAP header of the same name, but only
        /// for methods marked [SoapHeader("SecurityCredentials")]; in other methods it stays null.
        /// VerifySecureKey reads SecureKey from it, so the key check only works inside methods that
        /// carry that attribute, which is the case for each method here that calls it.
        /// </summary>
        public SecurityInfo SecurityCredentials;

        #region ActionEngine

        /// <summary>
        /// Opens a new CRM action for the given module through ActionEngine.InitNew, passing id_sig
        /// and id_actempl unchanged. The caller gets back only the engine's UniqueIdForExtApp, and
        /// must pass that string to the ActionEngine* methods below and finally to
        /// ActionEngineClose.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws ActionEngineInitNew(MercatorUi.Sig._SigEnum module, string id_sig, string id_actempl)
        {
            // A rejected key returns before any engine is created; the returned StringMws has a
            // null value and the fixed text "Security error.".
            if (!VerifySecureKey(nameof(ActionEngineInitNew))) return new StringMws(null, "Security error.");
            // InitNew always hands back an engine object; success or failure is read from its
            // DataSet right after.
            MercatorUi.Engine.Crm.ActionEngine e = MercatorUi.Engine.Crm.ActionEngine.InitNew(module, id_sig, id_actempl);
            // A null DataSet is the only failure signal checked here. LastError is copied into the
            // response before Close runs, so the message describes the failed initialisation
            // rather than anything Close might change.
            if (e.DataSet == null)
            {
                StringMws reponseMws = new StringMws(null, e.LastError);
                e.Close();
                return reponseMws;
            }
            else
            {
                // The engine stays alive after this call returns; in this service it is reached
                // again only by looking up this id in MercatorUi.Globals.EnginesUsedByExtApp, and
                // it is closed here only by ActionEngineClose.
                return new StringMws(e.UniqueIdForExtApp);
            }
        }

        /// <summary>
        /// Same flow as ActionEngineInitNew, but loads an existing action identified by id within
        /// the given module and id_sig. Any failure that leaves DataSet null comes back as the
        /// engine's LastError, with the engine closed.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws ActionEngineInitExisting(string id, MercatorUi.Sig._SigEnum module, string id_sig)
        {
            // The key check uses this method's own name, so the log line written by
            // VerifySecureKey names ActionEngineInitExisting.
            if (!VerifySecureKey(nameof(ActionEngineInitExisting))) return new StringMws(null, "Security error.");
            MercatorUi.Engine.Crm.ActionEngine e = MercatorUi.Engine.Crm.ActionEngine.InitExisting(id, module, id_sig);
            if (e.DataSet == null)
            {
                StringMws reponseMws = new StringMws(null, e.LastError);
                e.Close();
                return reponseMws;
            }
            else
            {
                // On success the id returned is the same kind as from InitNew, so every accessor
                // below works identically for new and existing actions.
                return new StringMws(e.UniqueIdForExtApp);
            }
        }

        /// <summary>
        /// Turns a client id into a live ActionEngine. TryGetValue on the shared registry is
        /// followed by an "as" cast, so an unknown id and an id that belongs to a different engine
        /// kind (for example one returned by BookingEngineInitNew) both give null. Each
        /// ActionEngine* method below turns that null into the "Null object." error.
        /// </summary>
        private MercatorUi.Engine.Crm.ActionEngine ActionEngineObject(string uniqueId)
        {
            // The registry stores engines as IEngine; the cast narrows the entry to the action
            // engine or to null without throwing.
            if (MercatorUi.Globals.EnginesUsedByExtApp.TryGetValue(uniqueId, out MercatorUi.Interfaces.IEngine engine))
                return engine as MercatorUi.Engine.Crm.ActionEngine;
            return null;
        }

        /// <summary>
        /// The accessors from here on do not call VerifySecureKey; they only need a uniqueId from a
        /// successful init. ReadOnly is relayed from the engine unchanged.
        /// </summary>
        [WebMethod]
        public BooleanMws ActionEngineReadOnly(string uniqueId)
        {
            // Each accessor starts with this lookup-and-guard line. The BooleanMws constructor
            // that takes only a string is the error form, so a missing engine reaches the client
            // as text instead of a SOAP fault.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.ReadOnly);
        }

        [WebMethod]
        public BooleanMws ActionEngineMultiUserLocked(string uniqueId)
        {
            // Relays MultiUserLocked as read from the engine at the moment of the call; nothing
            // here caches it between calls.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.MultiUserLocked);
        }

        [WebMethod]
        public StringMws ActionEngineText(string uniqueId)
        {
            // StringMws(value) is the success form; the error form passes null as the value and
            // the message second, as in the guard on this line.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.Text);
        }

        [WebMethod]
        public StringMws ActionEngineDocLockIdent(string uniqueId)
        {
            // Relays the engine's DocLockIdent string as-is.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.DocLockIdent);
        }

        [WebMethod]
        public BooleanMws ActionEngineIsNew(string uniqueId)
        {
            // IsNew is read from the engine, so it reflects whether the session came from InitNew
            // or InitExisting as the engine records it.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IsNew);
        }

        [WebMethod]
        public BooleanMws ActionEngineGenAuto(string uniqueId)
        {
            // Relays the engine's GenAuto flag with no conversion.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.GenAuto);
        }

        [WebMethod]
        public BooleanMws ActionEngineIsModified(string uniqueId)
        {
            // IsModified is read live, so calling it after ActionEngineUpdateActions and before
            // ActionEngineSave shows the engine's own view of pending edits.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IsModified);
        }

        [WebMethod]
        public DataSetMws ActionEngineDataSet(string uniqueId)
        {
            // Returns the engine's whole DataSet inside DataSetMws for the web service serializer
            // to write; ActionEngineDataSetXml below returns the same data as one string.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new DataSetMws(null, "Null object.");
            return new DataSetMws(eng.DataSet);
        }

        [WebMethod]
        public StringMws ActionEngineDataSetXml(string uniqueId)
        {
            // Api.DataSetToXmlString turns the DataSet into a single string, which suits clients
            // that prefer a plain string over a typed DataSet in the response.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(MercatorApi.Api.DataSetToXmlString(eng.DataSet));
        }

        [WebMethod]
        public DataTableMws ActionEngineACTIONS(string uniqueId)
        {
            // ACTIONS is a wrapper whose Table property holds the DataTable. A null wrapper means
            // this module has no such table, and that case is reported as text instead of being
            // dereferenced.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.ACTIONS == null) return new DataTableMws(null, "No table ACTIONS for this module.");
            // Only the DataTable inside the wrapper is sent back, not the wrapper object.
            return new DataTableMws(eng.ACTIONS.Table);
        }

        [WebMethod]
        public DataTableMws ActionEngineACTTEMPL(string uniqueId)
        {
            // Same pattern as ActionEngineACTIONS: null ACTTEMPL wrapper becomes an error message,
            // otherwise its Table is returned.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.ACTTEMPL == null) return new DataTableMws(null, "No table ACTTEMPL for this module.");
            return new DataTableMws(eng.ACTTEMPL.Table);
        }

        [WebMethod]
        public DataTableMws ActionEngineSIG(string uniqueId)
        {
            // Same pattern for the SIG wrapper: a null wrapper is reported, otherwise its
            // DataTable is returned.
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.SIG == null) return new DataTableMws(null, "No table SIG for this module.");
            return new DataTableMws(eng.SIG.Table);
        }

        [WebMethod]
        public StringMws ActionEngineId(string uniqueId)
        {
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            // Relays the engine's Id string.
            return new StringMws(eng.Id);
        }

        [WebMethod]
        public StringMws ActionEngineModule(string uniqueId)
        {
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            // Module is an enum, so ToString gives the member name, or the number as text when the
            // value matches no defined member.
            return new StringMws(eng.Module.ToString());
        }

        [WebMethod]
        public StringMws ActionEngineIdSig(string uniqueId)
        {
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            // Relays the engine's IdSig string unchanged.
            return new StringMws(eng.IdSig);
        }

        /// <summary>
        /// Unlike its neighbours this method's name has no ActionEngine prefix, so clients call it
        /// as MarkAsDone. The engine's bool result is paired with LastError so that a false result
        /// arrives with the engine's reason.
        /// </summary>
        [WebMethod]
        public BooleanMws MarkAsDone(string uniqueId, bool done)
        {
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.MarkAsDone(done), eng.LastError);
        }

        /// <summary>
        /// Ends an action session. Close runs first and Dispose second on the same object; the
        /// failed-init paths above call only Close.
        /// </summary>
        [WebMethod]
        public VoidMws ActionEngineClose(string uniqueId)
        {
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new VoidMws("Null object.");
            eng.Close();
            eng.Dispose();
            // VoidMws() with no argument is the success form; the string form on the guard line is
            // the error.
            return new VoidMws();
        }

        /// <summary>
        /// Saves through the engine and returns its bool result together with LastError, which
        /// carries the reason when Save returns false.
        /// </summary>
        [WebMethod]
        public BooleanMws ActionEngineSave(string uniqueId)
        {
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.Save(), eng.LastError);
        }

        /// <summary>
        /// Sets one column of the ACTIONS record from a string value. The column must exist in the
        /// DataTable; DataColumnCollection matches names case-insensitively when there is no exact
        /// match. The string is then converted to the column's type and written through
        /// Api.SmartReplace on the ACTIONS wrapper.
        /// </summary>
        [WebMethod]
        public BooleanMws ActionEngineUpdateActions(string uniqueId, string columnName, string value)
        {
            MercatorUi.Engine.Crm.ActionEngine eng = ActionEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            // A missing ACTIONS wrapper is tested before its Table is touched, so a module without
            // the table gives text rather than a NullReferenceException.
            if (eng.ACTIONS == null) return new BooleanMws("No table ACTIONS for this module.");
            // The message quotes the rejected name: columnName FOO with no such column gives
            // Column «FOO» does not exist in table ACTIONS.
            if (!eng.ACTIONS.Table.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table ACTIONS.", columnName));
            // Conversion and write share one try, so a bad value, such as "abc" for an Int32
            // column (FormatException) or an empty string for a Double column, comes back as the
            // exception message in a BooleanMws.
            try
            {
                // DateTime columns go through Api.ConvertToDateTime. Every other type goes through
                // Convert.ChangeType(object, Type), which parses with the server thread's current
                // culture, so whether "1,5" or "1.5" reads as one and a half depends on that
                // culture. Types that are not reached by IConvertible, such as Guid, throw
                // InvalidCastException and land in the catch.
                if (eng.ACTIONS.Table.Columns[columnName].DataType == typeof(DateTime))
                    MercatorApi.Api.SmartReplace(eng.ACTIONS, columnName, MercatorApi.Api.ConvertToDateTime(value));
                else
                    MercatorApi.Api.SmartReplace(eng.ACTIONS, columnName, Convert.ChangeType(value, eng.ACTIONS.Table.Columns[columnName].DataType));
            }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            // Success only means that conversion and SmartReplace threw nothing; this method does
            // not call Save, so ActionEngineSave is a separate step.
            return new BooleanMws(true);
        }

        #endregion ActionEngine

        #region BookingEngine

        /// <summary>
        /// Opens a new accounting booking for an int type and a journal code through
        /// BookingEngine.InitNew after the key check. The flow matches ActionEngineInitNew: a null
        /// DataSet returns LastError and closes the engine, otherwise UniqueIdForExtApp is returned
        /// for the BookingEngine* calls.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws BookingEngineInitNew(int type, string journal)
        {
            if (!VerifySecureKey(nameof(BookingEngineInitNew))) return new StringMws(null, "Security error.");
            MercatorUi.Engine.Cpta.BookingEngine e = MercatorUi.Engine.Cpta.BookingEngine.InitNew(type, journal);
            if (e.DataSet == null)
            {
                // The error text is taken before Close for the same reason as in the action init:
                // Close must not influence the reported message.
                StringMws reponseMws = new StringMws(null, e.LastError);
                e.Close();
                return reponseMws;
            }
            else
            {
                // From here the booking is reached only through this id; BookingEngineClose ends
                // it.
                return new StringMws(e.UniqueIdForExtApp);
            }
        }

        /// <summary>
        /// Loads an existing booking identified by four values together: type, num_ex, journal and
        /// the long piece number. All four are passed unchanged to BookingEngine.InitExisting.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws BookingEngineInitExisting(int type, int num_ex, string journal, long piece)
        {
            if (!VerifySecureKey(nameof(BookingEngineInitExisting))) return new StringMws(null, "Security error.");
            MercatorUi.Engine.Cpta.BookingEngine e = MercatorUi.Engine.Cpta.BookingEngine.InitExisting(type, num_ex, journal, piece);
            // As with the other inits, the DataSet is the single test of whether loading worked.
            if (e.DataSet == null)
            {
                StringMws reponseMws = new StringMws(null, e.LastError);
                e.Close();
                return reponseMws;
            }
            else
            {
                return new StringMws(e.UniqueIdForExtApp);
            }
        }

        /// <summary>
        /// Same lookup as ActionEngineObject narrowed to BookingEngine, so an id from another
        /// engine kind returns null and becomes "Null object." in the callers.
        /// </summary>
        private MercatorUi.Engine.Cpta.BookingEngine BookingEngineObject(string uniqueId)
        {
            if (MercatorUi.Globals.EnginesUsedByExtApp.TryGetValue(uniqueId, out MercatorUi.Interfaces.IEngine engine))
                return engine as MercatorUi.Engine.Cpta.BookingEngine;
            return null;
        }

        /// <summary>
        /// Relays ReadOnly from the booking engine; like all booking accessors it needs no key,
        /// only the id.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineReadOnly(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.ReadOnly);
        }

        /// <summary>
        /// Relays MultiUserLocked for the open booking.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineMultiUserLocked(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.MultiUserLocked);
        }

        /// <summary>
        /// Relays the IsAnaSimpl flag; BookingEngineInsertAnaSimpl and BookingEngineInsertAnaFull
        /// below are the two matching insert calls.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineIsAnaSimpl(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IsAnaSimpl);
        }

        /// <summary>
        /// Relays the engine's Credit flag unchanged.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineCredit(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.Credit);
        }

        /// <summary>
        /// Relays the engine's UserName string.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineUserName(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.UserName);
        }

        /// <summary>
        /// NumEx is an int and travels in Int32Mws; its error form takes only the message string.
        /// </summary>
        [WebMethod]
        public Int32Mws BookingEngineNumEx(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.NumEx);
        }

        /// <summary>
        /// Relays the journal code, which for an existing booking is the one passed to InitExisting
        /// as the engine keeps it.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineJournal(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.Journal);
        }

        /// <summary>
        /// Piece is a long and travels in Int64Mws, matching the long piece parameter of
        /// BookingEngineInitExisting.
        /// </summary>
        [WebMethod]
        public Int64Mws BookingEnginePiece(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.Piece);
        }

        /// <summary>
        /// Relays the int type the engine holds.
        /// </summary>
        [WebMethod]
        public Int32Mws BookingEngineType(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.Type);
        }

        /// <summary>
        /// Relays the engine's Text string.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineText(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.Text);
        }

        /// <summary>
        /// Relays the engine's DocLockIdent string.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineDocLockIdent(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.DocLockIdent);
        }

        /// <summary>
        /// Relays the engine's DisplayFormat string with no formatting applied here.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineDisplayFormat(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.DisplayFormat);
        }

        /// <summary>
        /// ForcedNumber is exposed as a Get/Set pair of methods because a web method cannot be a
        /// property.
        /// </summary>
        [WebMethod]
        public Int64Mws BookingEngineForcedNumberGet(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.ForcedNumber);
        }

        /// <summary>
        /// Assigns ForcedNumber and reports true whenever the engine is found. The value is not
        /// validated here, and an exception thrown by the setter is not caught, so it would reach
        /// the client as a SOAP fault rather than as a BooleanMws message.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineForcedNumberSet(string uniqueId, long forcedNumber)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            eng.ForcedNumber = forcedNumber;
            return new BooleanMws(true);
        }

        /// <summary>
        /// Relays SavedNumber as the engine holds it at the time of the call; reading it after
        /// BookingEngineSave gives the engine's value after saving.
        /// </summary>
        [WebMethod]
        public Int64Mws BookingEngineSavedNumber(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.SavedNumber);
        }

        /// <summary>
        /// Relays IsNew for the booking.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineIsNew(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IsNew);
        }

        /// <summary>
        /// Relays CreatedForExistingBooking, a separate flag from IsNew that the engine keeps.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineCreatedForExistingBooking(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.CreatedForExistingBooking);
        }

        /// <summary>
        /// Relays IsModified as the engine reports it at call time.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineIsModified(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IsModified);
        }

        /// <summary>
        /// Relays the engine's ConverInv flag unchanged.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineConverInv(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.ConverInv);
        }

        /// <summary>
        /// Returns the booking's complete DataSet; the per-table methods below return single tables
        /// from the same engine.
        /// </summary>
        [WebMethod]
        public DataSetMws BookingEngineDataSet(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new DataSetMws(null, "Null object.");
            return new DataSetMws(eng.DataSet);
        }

        /// <summary>
        /// Same data as BookingEngineDataSet, written into one string by Api.DataSetToXmlString.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineDataSetXml(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(MercatorApi.Api.DataSetToXmlString(eng.DataSet));
        }

        /// <summary>
        /// CLI, FOU, PIEDS_C and SEQUENC are wrappers read through .Table, each tested for null
        /// first; LIGNES_C, LIGNES_C_ANA, LIGNES_ISTAT and TVACODES are DataTable objects handed
        /// over directly.
        /// </summary>
        [WebMethod]
        public DataTableMws BookingEngineCLI(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.CLI == null) return new DataTableMws(null, "No table CLI for this journal.");
            return new DataTableMws(eng.CLI.Table);
        }

        /// <summary>
        /// A null FOU wrapper is reported with a message naming the journal as the reason.
        /// </summary>
        [WebMethod]
        public DataTableMws BookingEngineFOU(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.FOU == null) return new DataTableMws(null, "No table FOU for this journal.");
            return new DataTableMws(eng.FOU.Table);
        }

        /// <summary>
        /// Returns the DataTable inside the PIEDS_C wrapper, or the message when the wrapper is
        /// null.
        /// </summary>
        [WebMethod]
        public DataTableMws BookingEnginePIEDS_C(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.PIEDS_C == null) return new DataTableMws(null, "No table PIEDS_C for this journal.");
            return new DataTableMws(eng.PIEDS_C.Table);
        }

        /// <summary>
        /// LIGNES_C is itself a DataTable and is handed to DataTableMws without a null test, so the
        /// wrapper receives whatever the engine holds.
        /// </summary>
        [WebMethod]
        public DataTableMws BookingEngineLIGNES_C(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            return new DataTableMws(eng.LIGNES_C);
        }

        /// <summary>
        /// LIGNES_C_ANA is a plain DataTable that may be null for a journal; that case is turned
        /// into a message.
        /// </summary>
        [WebMethod]
        public DataTableMws BookingEngineLIGNES_C_ANA(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.LIGNES_C_ANA == null) return new DataTableMws(null, "No table LIGNES_C_ANA for this journal.");
            return new DataTableMws(eng.LIGNES_C_ANA);
        }

        /// <summary>
        /// Same null handling for the LIGNES_ISTAT DataTable.
        /// </summary>
        [WebMethod]
        public DataTableMws BookingEngineLIGNES_ISTAT(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.LIGNES_ISTAT == null) return new DataTableMws(null, "No table LIGNES_ISTAT for this journal.");
            return new DataTableMws(eng.LIGNES_ISTAT);
        }

        /// <summary>
        /// Returns the DataTable inside the SEQUENC wrapper, or the message when the wrapper is
        /// null.
        /// </summary>
        [WebMethod]
        public DataTableMws BookingEngineSEQUENC(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.SEQUENC == null) return new DataTableMws(null, "No table SEQUENC for this journal.");
            return new DataTableMws(eng.SEQUENC.Table);
        }

        /// <summary>
        /// TVACODES is a plain DataTable; a null value is reported instead of sent.
        /// </summary>
        [WebMethod]
        public DataTableMws BookingEngineTVACODES(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.TVACODES == null) return new DataTableMws(null, "No table TVACODES for this journal.");
            return new DataTableMws(eng.TVACODES);
        }

        /// <summary>
        /// The *Default accessors from here relay engine strings and flags without change; each
        /// returns a fresh wrapper and keeps no state in this service.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineAccountIdDefault(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.AccountIdDefault);
        }

        /// <summary>
        /// Relays AccountLibDefault.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineAccountLibDefault(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.AccountLibDefault);
        }

        /// <summary>
        /// Relays AccountSigDefault.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineAccountSigDefault(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.AccountSigDefault);
        }

        /// <summary>
        /// Relays VatIdDefault.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineVatIdDefault(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.VatIdDefault);
        }

        /// <summary>
        /// Relays IstatCodeDefault.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineIstatCodeDefault(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.IstatCodeDefault);
        }

        /// <summary>
        /// Relays IstatLibDefault.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineIstatLibDefault(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.IstatLibDefault);
        }

        /// <summary>
        /// IstatQDefault is a bool, so it travels in BooleanMws unlike the string defaults around
        /// it.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineIstatQDefault(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IstatQDefault);
        }

        /// <summary>
        /// Relays DlIdHeader.
        /// </summary>
        [WebMethod]
        public StringMws BookingEngineDlIdHeader(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.DlIdHeader);
        }

        /// <summary>
        /// Relays BlockModifHeaderMatching.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineBlockModifHeaderMatching(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.BlockModifHeaderMatching);
        }

        /// <summary>
        /// Relays BlockVatCash.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineBlockVatCash(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.BlockVatCash);
        }

        /// <summary>
        /// Relays the int that AppendLine returns, paired with LastError so that a failing append
        /// carries its reason.
        /// </summary>
        [WebMethod]
        public Int32Mws BookingEngineAppendLine(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.AppendLine(), eng.LastError);
        }

        /// <summary>
        /// Forwards plan and dl_id to AppendLineAna and relays its int result with LastError.
        /// </summary>
        [WebMethod]
        public Int32Mws BookingEngineAppendLineAna(string uniqueId, int plan, string dl_id)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.AppendLineAna(plan, dl_id), eng.LastError);
        }

        /// <summary>
        /// Forwards id_cli_or_fou to ApplyCustomerSupplier; the single id parameter serves both
        /// customers and suppliers, and the engine's bool result comes back with LastError.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineApplyCustomerSupplier(string uniqueId, string id_cli_or_fou)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.ApplyCustomerSupplier(id_cli_or_fou), eng.LastError);
        }

        /// <summary>
        /// Ends a booking session with Close and then Dispose, the same order as the other Close
        /// methods.
        /// </summary>
        [WebMethod]
        public VoidMws BookingEngineClose(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new VoidMws("Null object.");
            eng.Close();
            eng.Dispose();
            return new VoidMws();
        }

        /// <summary>
        /// sigModule, idAccount and rowIndexLigne go to InsertAccount unchanged; the range of
        /// rowIndexLigne is left to the engine, since only the update and delete methods test it in
        /// this service.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineInsertAccount(string uniqueId, MercatorUi.Sig._SigEnum sigModule, string idAccount, int rowIndexLigne)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.InsertAccount(sigModule, idAccount, rowIndexLigne), eng.LastError);
        }

        /// <summary>
        /// Forwards id_ana, rowIndexLigne and plan to InsertAnaFull and relays its bool with
        /// LastError.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineInsertAnaFull(string uniqueId, string id_ana, int rowIndexLigne, int plan)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.InsertAnaFull(id_ana, rowIndexLigne, plan), eng.LastError);
        }

        /// <summary>
        /// Same arguments as BookingEngineInsertAnaFull, sent to InsertAnaSimpl instead.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineInsertAnaSimpl(string uniqueId, string id_ana, int rowIndexLigne, int plan)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.InsertAnaSimpl(id_ana, rowIndexLigne, plan), eng.LastError);
        }

        /// <summary>
        /// Calls the one-argument PeriodFromDate overload. ASMX does not accept two web methods
        /// with the same name unless each is given its own message name, so the two other overloads
        /// are published as PeriodFromDate2 and PeriodFromDate3.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEnginePeriodFromDate(string uniqueId, DateTime date)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.PeriodFromDate(date), eng.LastError);
        }

        /// <summary>
        /// Adds forcedPeriod and calls the two-argument PeriodFromDate overload.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEnginePeriodFromDate2(string uniqueId, DateTime date, string forcedPeriod)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.PeriodFromDate(date, forcedPeriod), eng.LastError);
        }

        /// <summary>
        /// Adds doNoReturnLastPerIfNotFound and calls the three-argument overload; all three
        /// variants return the engine's bool with LastError.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEnginePeriodFromDate3(string uniqueId, DateTime date, string forcedPeriod, bool doNoReturnLastPerIfNotFound)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.PeriodFromDate(date, forcedPeriod, doNoReturnLastPerIfNotFound), eng.LastError);
        }

        /// <summary>
        /// Saves the booking and returns the engine's bool with LastError; edits made with the
        /// Update* methods below reach storage only through this call or the engine's own logic.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineSave(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.Save(), eng.LastError);
        }

        /// <summary>
        /// Relays UpdateAmounts' bool result and LastError; it is a separate call from the cell
        /// updates, so amounts are recomputed only when a client asks for it.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineUpdateAmounts(string uniqueId)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.UpdateAmounts(), eng.LastError);
        }

        /// <summary>
        /// Sets one column of the single PIEDS_C record from a string, using the same path as
        /// ActionEngineUpdateActions: column name test, DateTime parsing through
        /// Api.ConvertToDateTime, Convert.ChangeType for the rest, then Api.SmartReplace.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineUpdatePied(string uniqueId, string columnName, string value)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (!eng.PIEDS_C.Table.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table PIEDS_C.", columnName));
            try
            {
                // The column's DataType decides the conversion; for example a Decimal column with
                // "12.50" goes through Convert.ChangeType with the current culture, while a
                // DateTime column never does.
                if (eng.PIEDS_C.Table.Columns[columnName].DataType == typeof(DateTime))
                    MercatorApi.Api.SmartReplace(eng.PIEDS_C, columnName, MercatorApi.Api.ConvertToDateTime(value));
                else
                    MercatorApi.Api.SmartReplace(eng.PIEDS_C, columnName, Convert.ChangeType(value, eng.PIEDS_C.Table.Columns[columnName].DataType));
            }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            // True only means the conversion and write raised no exception.
            return new BooleanMws(true);
        }

        /// <summary>
        /// Sets one cell of line rowIndexLigne in LIGNES_C. The column test runs before the index
        /// test, so a call with both an unknown column and a bad index reports the column.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineUpdateLigne(string uniqueId, int rowIndexLigne, string columnName, string value)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (!eng.LIGNES_C.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table LIGNES_C.", columnName));
            // Valid indexes satisfy 0 <= index < Rows.Count; with 3 lines only 0, 1 and 2 pass,
            // and index 3 is answered with Bad index 3 for line to update.
            if (rowIndexLigne < 0 || rowIndexLigne >= eng.LIGNES_C.Rows.Count) return new BooleanMws(String.Format("Bad index {0} for line to update.", rowIndexLigne));
            try
            {
                // Here SmartReplace receives the DataRow itself rather than a wrapper, using the
                // same type-based conversion choice as the header updates.
                if (eng.LIGNES_C.Columns[columnName].DataType == typeof(DateTime))
                    MercatorApi.Api.SmartReplace(eng.LIGNES_C.Rows[rowIndexLigne], columnName, MercatorApi.Api.ConvertToDateTime(value));
                else
                    MercatorApi.Api.SmartReplace(eng.LIGNES_C.Rows[rowIndexLigne], columnName, Convert.ChangeType(value, eng.LIGNES_C.Columns[columnName].DataType));
            }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        /// <summary>
        /// Removes line rowIndexLigne from LIGNES_C after the same bounds test as
        /// BookingEngineUpdateLigne.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineDeleteLigne(string uniqueId, int rowIndexLigne)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (rowIndexLigne < 0 || rowIndexLigne >= eng.LIGNES_C.Rows.Count) return new BooleanMws(String.Format("Bad index {0} for line to delete.", rowIndexLigne));
            // RemoveAt takes the row out of the collection instead of marking it Deleted as
            // DataRow.Delete would, and every later line shifts down: deleting index 1 of 3 lines
            // makes the former index 2 become index 1, so clients must re-read indexes before
            // further line calls.
            try { eng.LIGNES_C.Rows.RemoveAt(rowIndexLigne); }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        /// <summary>
        /// Unlike the string-based updates, value is an object and is written with no
        /// Convert.ChangeType or DateTime parsing, so its runtime type is whatever the web service
        /// deserializer produced from the request. The table null test, column test and bounds test
        /// run in that order.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineUpdateLigneAna(string uniqueId, int rowIndexLigne, string columnName, object value)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (eng.LIGNES_C_ANA == null) return new BooleanMws("No table LIGNES_C_ANA for this journal.");
            if (!eng.LIGNES_C_ANA.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table LIGNES_C_ANA.", columnName));
            if (rowIndexLigne < 0 || rowIndexLigne >= eng.LIGNES_C_ANA.Rows.Count) return new BooleanMws(String.Format("Bad index {0} for line to update.", rowIndexLigne));
            // SmartReplace receives the row of LIGNES_C_ANA at the checked index; any exception it
            // throws becomes the message.
            try { MercatorApi.Api.SmartReplace(eng.LIGNES_C_ANA.Rows[rowIndexLigne], columnName, value); }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        /// <summary>
        /// Same checks and untyped write as BookingEngineUpdateLigneAna, applied to LIGNES_ISTAT.
        /// </summary>
        [WebMethod]
        public BooleanMws BookingEngineUpdateLigneIstat(string uniqueId, int rowIndexLigne, string columnName, object value)
        {
            MercatorUi.Engine.Cpta.BookingEngine eng = BookingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (eng.LIGNES_ISTAT == null) return new BooleanMws("No table LIGNES_ISTAT for this journal.");
            if (!eng.LIGNES_ISTAT.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table LIGNES_ISTAT.", columnName));
            if (rowIndexLigne < 0 || rowIndexLigne >= eng.LIGNES_ISTAT.Rows.Count) return new BooleanMws(String.Format("Bad index {0} for line to update.", rowIndexLigne));
            try
            { MercatorApi.Api.SmartReplace(eng.LIGNES_ISTAT.Rows[rowIndexLigne], columnName, value); }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        #endregion BookingEngine

        #region InventoryEngine

        /// <summary>
        /// Opens a new stock inventory document for an int type; the only argument is the type. The
        /// flow matches the other inits: a null DataSet returns LastError and closes the engine,
        /// otherwise the id for the InventoryEngine* calls is returned.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws InventoryEngineInitNew(int type)
        {
            if (!VerifySecureKey(nameof(InventoryEngineInitNew))) return new StringMws(null, "Security error.");
            MercatorUi.Engine.Gescom.InventoryEngine e = MercatorUi.Engine.Gescom.InventoryEngine.InitNew(type);
            if (e.DataSet == null)
            {
                StringMws reponseMws = new StringMws(null, e.LastError);
                e.Close();
                return reponseMws;
            }
            else
            {
                return new StringMws(e.UniqueIdForExtApp);
            }
        }

        /// <summary>
        /// Loads an existing inventory document identified by type, id_doc and the long piece
        /// number, all passed unchanged to InventoryEngine.InitExisting.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws InventoryEngineInitExisting(int type, string id_doc, long piece)
        {
            if (!VerifySecureKey(nameof(InventoryEngineInitExisting))) return new StringMws(null, "Security error.");
            MercatorUi.Engine.Gescom.InventoryEngine e = MercatorUi.Engine.Gescom.InventoryEngine.InitExisting(type, id_doc, piece);
            if (e.DataSet == null)
            {
                StringMws reponseMws = new StringMws(null, e.LastError);
                e.Close();
                return reponseMws;
            }
            else
            {
                return new StringMws(e.UniqueIdForExtApp);
            }
        }

        /// <summary>
        /// Same registry lookup narrowed to InventoryEngine; ids of other engine kinds, including a
        /// TransferEngine id, return null here.
        /// </summary>
        private MercatorUi.Engine.Gescom.InventoryEngine InventoryEngineObject(string uniqueId)
        {
            if (MercatorUi.Globals.EnginesUsedByExtApp.TryGetValue(uniqueId, out MercatorUi.Interfaces.IEngine engine))
                return engine as MercatorUi.Engine.Gescom.InventoryEngine;
            return null;
        }

        /// <summary>
        /// Relays ReadOnly for the inventory; like the other accessors it needs only the id.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineReadOnly(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.ReadOnly);
        }

        /// <summary>
        /// Relays MultiUserLocked for the inventory.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineMultiUserLocked(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.MultiUserLocked);
        }

        /// <summary>
        /// Relays UserName.
        /// </summary>
        [WebMethod]
        public StringMws InventoryEngineUserName(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.UserName);
        }

        /// <summary>
        /// Relays IdDoc, the same field that InventoryEngineInitExisting takes as id_doc as the
        /// engine keeps it.
        /// </summary>
        [WebMethod]
        public StringMws InventoryEngineIdDoc(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.IdDoc);
        }

        /// <summary>
        /// Relays the Nature string.
        /// </summary>
        [WebMethod]
        public StringMws InventoryEngineNature(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.Nature);
        }

        /// <summary>
        /// Piece is a long and travels in Int64Mws.
        /// </summary>
        [WebMethod]
        public Int64Mws InventoryEnginePiece(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.Piece);
        }

        /// <summary>
        /// Type is an int and travels in Int32Mws.
        /// </summary>
        [WebMethod]
        public Int32Mws InventoryEngineType(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.Type);
        }

        /// <summary>
        /// Relays the engine's Text string.
        /// </summary>
        [WebMethod]
        public StringMws InventoryEngineText(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.Text);
        }

        /// <summary>
        /// Relays DocLockIdent.
        /// </summary>
        [WebMethod]
        public StringMws InventoryEngineDocLockIdent(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.DocLockIdent);
        }

        /// <summary>
        /// Read half of the ForcedNumber pair, as with the booking engine.
        /// </summary>
        [WebMethod]
        public Int64Mws InventoryEngineForcedNumberGet(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.ForcedNumber);
        }

        /// <summary>
        /// Assigns ForcedNumber and returns true whenever the engine is found; setter exceptions
        /// are not caught here and would reach the client as a SOAP fault.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineForcedNumberSet(string uniqueId, long forcedNumber)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            eng.ForcedNumber = forcedNumber;
            return new BooleanMws(true);
        }

        /// <summary>
        /// Relays SavedNumber as held by the engine at call time.
        /// </summary>
        [WebMethod]
        public Int64Mws InventoryEngineSavedNumber(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.SavedNumber);
        }

        /// <summary>
        /// Relays IsNew.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineIsNew(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IsNew);
        }

        /// <summary>
        /// Relays CreatedForExistingInventory.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineCreatedForExistingInventory(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.CreatedForExistingInventory);
        }

        /// <summary>
        /// Relays IsModified at call time.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineIsModified(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IsModified);
        }

        /// <summary>
        /// Returns the whole inventory DataSet.
        /// </summary>
        [WebMethod]
        public DataSetMws InventoryEngineDataSet(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new DataSetMws(null, "Null object.");
            return new DataSetMws(eng.DataSet);
        }

        /// <summary>
        /// Same data as InventoryEngineDataSet, written as one string by Api.DataSetToXmlString.
        /// </summary>
        [WebMethod]
        public StringMws InventoryEngineDataSetXml(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(MercatorApi.Api.DataSetToXmlString(eng.DataSet));
        }

        /// <summary>
        /// PIEDS_D and SEQUENC are wrappers read through .Table after a null test; LIGNES_D and
        /// MAGASINS are DataTable objects returned directly.
        /// </summary>
        [WebMethod]
        public DataTableMws InventoryEnginePIEDS_D(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.PIEDS_D == null) return new DataTableMws(null, "No table PIEDS_D for this type.");
            return new DataTableMws(eng.PIEDS_D.Table);
        }

        /// <summary>
        /// LIGNES_D is a DataTable handed over without a null test.
        /// </summary>
        [WebMethod]
        public DataTableMws InventoryEngineLIGNES_D(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            return new DataTableMws(eng.LIGNES_D);
        }

        /// <summary>
        /// Returns the SEQUENC wrapper's DataTable or the message when the wrapper is null.
        /// </summary>
        [WebMethod]
        public DataTableMws InventoryEngineSEQUENC(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.SEQUENC == null) return new DataTableMws(null, "No table SEQUENC for this type.");
            return new DataTableMws(eng.SEQUENC.Table);
        }

        /// <summary>
        /// MAGASINS is a plain DataTable; a null value is reported as text.
        /// </summary>
        [WebMethod]
        public DataTableMws InventoryEngineMAGASINS(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.MAGASINS == null) return new DataTableMws(null, "No table MAGASINS for this type.");
            return new DataTableMws(eng.MAGASINS);
        }

        /// <summary>
        /// Relays AppendLine's int result with LastError.
        /// </summary>
        [WebMethod]
        public Int32Mws InventoryEngineAppendLine(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.AppendLine(), eng.LastError);
        }

        /// <summary>
        /// Forwards ifLastLineIsNotBlank to the AppendLine overload; the 2 suffix keeps the web
        /// method name apart from InventoryEngineAppendLine.
        /// </summary>
        [WebMethod]
        public Int32Mws InventoryEngineAppendLine2(string uniqueId, bool ifLastLineIsNotBlank)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.AppendLine(ifLastLineIsNotBlank), eng.LastError);
        }

        /// <summary>
        /// Ends an inventory session with Close followed by Dispose.
        /// </summary>
        [WebMethod]
        public VoidMws InventoryEngineClose(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new VoidMws("Null object.");
            eng.Close();
            eng.Dispose();
            return new VoidMws();
        }

        /// <summary>
        /// Group returns a nullable bool for this engine; ?? false maps a null result to false, so
        /// the client sees null and false alike and must read the message to tell them apart.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineGroup(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.Group() ?? false, eng.LastError);
        }

        /// <summary>
        /// Forwards idItem and rowIndexLigne to InsertItem; the index range is left to the engine.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineInsertItem(string uniqueId, string idItem, int rowIndexLigne)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.InsertItem(idItem, rowIndexLigne), eng.LastError);
        }

        /// <summary>
        /// Same as InventoryEngineInsertItem with a defaultQ quantity, calling the three-argument
        /// InsertItem overload.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineInsertItem2(string uniqueId, string idItem, int rowIndexLigne, double defaultQ)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.InsertItem(idItem, rowIndexLigne, defaultQ), eng.LastError);
        }

        /// <summary>
        /// Saves the inventory and returns the bool with LastError.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineSave(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.Save(), eng.LastError);
        }

        /// <summary>
        /// Forwards the int newType to TransformDown and relays its bool with LastError.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineTransformDown(string uniqueId, int newType)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.TransformDown(newType), eng.LastError);
        }

        /// <summary>
        /// Forwards the int newType to TransformUp; the billing engine's transforms take a journal
        /// string instead.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineTransformUp(string uniqueId, int newType)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.TransformUp(newType), eng.LastError);
        }

        /// <summary>
        /// Relays UpdateAmounts' result and LastError.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineUpdateAmounts(string uniqueId)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.UpdateAmounts(), eng.LastError);
        }

        /// <summary>
        /// Sets one column of the single PIEDS_D record from a string through the shared conversion
        /// path: column test, Api.ConvertToDateTime for DateTime columns, Convert.ChangeType for
        /// the rest, then SmartReplace.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineUpdatePied(string uniqueId, string columnName, string value)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (!eng.PIEDS_D.Table.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table PIEDS_D.", columnName));
            try
            {
                // Convert.ChangeType uses the server's current culture for numbers, so decimal
                // separators sent by the client must match it.
                if (eng.PIEDS_D.Table.Columns[columnName].DataType == typeof(DateTime))
                    MercatorApi.Api.SmartReplace(eng.PIEDS_D, columnName, MercatorApi.Api.ConvertToDateTime(value));
                else
                    MercatorApi.Api.SmartReplace(eng.PIEDS_D, columnName, Convert.ChangeType(value, eng.PIEDS_D.Table.Columns[columnName].DataType));
            }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            // True means only that nothing threw during conversion and write.
            return new BooleanMws(true);
        }

        /// <summary>
        /// Sets one cell of line rowIndexLigne in LIGNES_D; the column is tested first and then 0
        /// &lt;= rowIndexLigne &lt; Rows.Count.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineUpdateLigne(string uniqueId, int rowIndexLigne, string columnName, string value)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (!eng.LIGNES_D.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table LIGNES_D.", columnName));
            if (rowIndexLigne < 0 || rowIndexLigne >= eng.LIGNES_D.Rows.Count) return new BooleanMws(String.Format("Bad index {0} for line to update.", rowIndexLigne));
            try
            {
                // The target here is the DataRow at the checked index, with the same
                // DateTime-or-ChangeType choice as the header updates.
                if (eng.LIGNES_D.Columns[columnName].DataType == typeof(DateTime))
                    MercatorApi.Api.SmartReplace(eng.LIGNES_D.Rows[rowIndexLigne], columnName, MercatorApi.Api.ConvertToDateTime(value));
                else
                    MercatorApi.Api.SmartReplace(eng.LIGNES_D.Rows[rowIndexLigne], columnName, Convert.ChangeType(value, eng.LIGNES_D.Columns[columnName].DataType));
            }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        /// <summary>
        /// Removes line rowIndexLigne from LIGNES_D after the bounds test; later lines shift down
        /// by one, as with the booking lines.
        /// </summary>
        [WebMethod]
        public BooleanMws InventoryEngineDeleteLigne(string uniqueId, int rowIndexLigne)
        {
            MercatorUi.Engine.Gescom.InventoryEngine eng = InventoryEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (rowIndexLigne < 0 || rowIndexLigne >= eng.LIGNES_D.Rows.Count) return new BooleanMws(String.Format("Bad index {0} for line to delete.", rowIndexLigne));
            // RemoveAt takes the row out of the table instead of marking it Deleted.
            try { eng.LIGNES_D.Rows.RemoveAt(rowIndexLigne); }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        #endregion InventoryEngine

        #region TransferEngine

        /// <summary>
        /// Opens a new stock transfer for an int type. This region mirrors the inventory region
        /// method for method, with TransferEngine in place of InventoryEngine and no Group call.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws TransferEngineInitNew(int type)
        {
            // The key check names this method, so log entries distinguish transfer inits from
            // inventory inits.
            if (!VerifySecureKey(nameof(TransferEngineInitNew))) return new StringMws(null, "Security error.");
            MercatorUi.Engine.Gescom.TransferEngine e = MercatorUi.Engine.Gescom.TransferEngine.InitNew(type);
            if (e.DataSet == null)
            {
                StringMws reponseMws = new StringMws(null, e.LastError);
                e.Close();
                return reponseMws;
            }
            else
            {
                return new StringMws(e.UniqueIdForExtApp);
            }
        }

        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws TransferEngineInitExisting(int type, string id_doc, long piece)
        {
            // Loads an existing transfer by type, id_doc and piece; a null DataSet returns
            // LastError and closes the engine.
            if (!VerifySecureKey(nameof(TransferEngineInitExisting))) return new StringMws(null, "Security error.");
            MercatorUi.Engine.Gescom.TransferEngine e = MercatorUi.Engine.Gescom.TransferEngine.InitExisting(type, id_doc, piece);
            if (e.DataSet == null)
            {
                StringMws reponseMws = new StringMws(null, e.LastError);
                e.Close();
                return reponseMws;
            }
            else
            {
                return new StringMws(e.UniqueIdForExtApp);
            }
        }

        /// <summary>
        /// Same lookup narrowed to TransferEngine; an inventory id yields null here even though
        /// both engines come from the same namespace.
        /// </summary>
        private MercatorUi.Engine.Gescom.TransferEngine TransferEngineObject(string uniqueId)
        {
            if (MercatorUi.Globals.EnginesUsedByExtApp.TryGetValue(uniqueId, out MercatorUi.Interfaces.IEngine engine))
                return engine as MercatorUi.Engine.Gescom.TransferEngine;
            return null;
        }

        /// <summary>
        /// Relays ReadOnly for the transfer.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineReadOnly(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.ReadOnly);
        }

        /// <summary>
        /// Relays MultiUserLocked.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineMultiUserLocked(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.MultiUserLocked);
        }

        /// <summary>
        /// Relays UserName.
        /// </summary>
        [WebMethod]
        public StringMws TransferEngineUserName(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.UserName);
        }

        /// <summary>
        /// Relays IdDoc.
        /// </summary>
        [WebMethod]
        public StringMws TransferEngineIdDoc(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.IdDoc);
        }

        /// <summary>
        /// Relays Nature.
        /// </summary>
        [WebMethod]
        public StringMws TransferEngineNature(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.Nature);
        }

        /// <summary>
        /// Piece travels as a long in Int64Mws.
        /// </summary>
        [WebMethod]
        public Int64Mws TransferEnginePiece(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.Piece);
        }

        /// <summary>
        /// Type travels as an int in Int32Mws.
        /// </summary>
        [WebMethod]
        public Int32Mws TransferEngineType(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.Type);
        }

        /// <summary>
        /// Relays Text.
        /// </summary>
        [WebMethod]
        public StringMws TransferEngineText(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.Text);
        }

        /// <summary>
        /// Relays DocLockIdent.
        /// </summary>
        [WebMethod]
        public StringMws TransferEngineDocLockIdent(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.DocLockIdent);
        }

        /// <summary>
        /// Read half of the ForcedNumber pair for transfers.
        /// </summary>
        [WebMethod]
        public Int64Mws TransferEngineForcedNumberGet(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.ForcedNumber);
        }

        /// <summary>
        /// Sets ForcedNumber and returns true whenever the engine is found; the value is not
        /// validated here.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineForcedNumberSet(string uniqueId, long forcedNumber)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            eng.ForcedNumber = forcedNumber;
            return new BooleanMws(true);
        }

        /// <summary>
        /// Relays SavedNumber.
        /// </summary>
        [WebMethod]
        public Int64Mws TransferEngineSavedNumber(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.SavedNumber);
        }

        /// <summary>
        /// Relays IsNew.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineIsNew(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IsNew);
        }

        /// <summary>
        /// Relays CreatedForExistingTransfer.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineCreatedForExistingTransfer(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.CreatedForExistingTransfer);
        }

        /// <summary>
        /// Relays IsModified.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineIsModified(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IsModified);
        }

        /// <summary>
        /// Returns the whole transfer DataSet.
        /// </summary>
        [WebMethod]
        public DataSetMws TransferEngineDataSet(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new DataSetMws(null, "Null object.");
            return new DataSetMws(eng.DataSet);
        }

        /// <summary>
        /// Same DataSet as one string from Api.DataSetToXmlString.
        /// </summary>
        [WebMethod]
        public StringMws TransferEngineDataSetXml(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(MercatorApi.Api.DataSetToXmlString(eng.DataSet));
        }

        /// <summary>
        /// Returns the PIEDS_D wrapper's DataTable, or the message when the wrapper is null.
        /// </summary>
        [WebMethod]
        public DataTableMws TransferEnginePIEDS_D(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.PIEDS_D == null) return new DataTableMws(null, "No table PIEDS_D for this type.");
            return new DataTableMws(eng.PIEDS_D.Table);
        }

        /// <summary>
        /// LIGNES_D is a DataTable handed over without a null test.
        /// </summary>
        [WebMethod]
        public DataTableMws TransferEngineLIGNES_D(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            return new DataTableMws(eng.LIGNES_D);
        }

        /// <summary>
        /// Returns the SEQUENC wrapper's DataTable or the message.
        /// </summary>
        [WebMethod]
        public DataTableMws TransferEngineSEQUENC(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.SEQUENC == null) return new DataTableMws(null, "No table SEQUENC for this type.");
            return new DataTableMws(eng.SEQUENC.Table);
        }

        /// <summary>
        /// MAGASINS is a plain DataTable; null is reported as text.
        /// </summary>
        [WebMethod]
        public DataTableMws TransferEngineMAGASINS(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.MAGASINS == null) return new DataTableMws(null, "No table MAGASINS for this type.");
            return new DataTableMws(eng.MAGASINS);
        }

        /// <summary>
        /// Relays AppendLine's int with LastError.
        /// </summary>
        [WebMethod]
        public Int32Mws TransferEngineAppendLine(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.AppendLine(), eng.LastError);
        }

        /// <summary>
        /// Forwards ifLastLineIsNotBlank to the AppendLine overload.
        /// </summary>
        [WebMethod]
        public Int32Mws TransferEngineAppendLine2(string uniqueId, bool ifLastLineIsNotBlank)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.AppendLine(ifLastLineIsNotBlank), eng.LastError);
        }

        /// <summary>
        /// Ends a transfer session with Close then Dispose.
        /// </summary>
        [WebMethod]
        public VoidMws TransferEngineClose(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new VoidMws("Null object.");
            eng.Close();
            eng.Dispose();
            return new VoidMws();
        }

        /// <summary>
        /// Forwards idItem and rowIndexLigne to InsertItem.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineInsertItem(string uniqueId, string idItem, int rowIndexLigne)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.InsertItem(idItem, rowIndexLigne), eng.LastError);
        }

        /// <summary>
        /// Adds defaultQ and calls the three-argument InsertItem overload.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineInsertItem2(string uniqueId, string idItem, int rowIndexLigne, double defaultQ)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.InsertItem(idItem, rowIndexLigne, defaultQ), eng.LastError);
        }

        /// <summary>
        /// Saves the transfer and returns the bool with LastError.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineSave(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.Save(), eng.LastError);
        }

        /// <summary>
        /// Forwards the int newType to TransformDown.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineTransformDown(string uniqueId, int newType)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.TransformDown(newType), eng.LastError);
        }

        /// <summary>
        /// Forwards the int newType to TransformUp.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineTransformUp(string uniqueId, int newType)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.TransformUp(newType), eng.LastError);
        }

        /// <summary>
        /// Relays UpdateAmounts' bool with LastError.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineUpdateAmounts(string uniqueId)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.UpdateAmounts(), eng.LastError);
        }

        /// <summary>
        /// Sets one PIEDS_D column from a string through the shared conversion path used by every
        /// string-based update.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineUpdatePied(string uniqueId, string columnName, string value)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (!eng.PIEDS_D.Table.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table PIEDS_D.", columnName));
            try
            {
                if (eng.PIEDS_D.Table.Columns[columnName].DataType == typeof(DateTime))
                    MercatorApi.Api.SmartReplace(eng.PIEDS_D, columnName, MercatorApi.Api.ConvertToDateTime(value));
                else
                    MercatorApi.Api.SmartReplace(eng.PIEDS_D, columnName, Convert.ChangeType(value, eng.PIEDS_D.Table.Columns[columnName].DataType));
            }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        /// <summary>
        /// Sets one cell of LIGNES_D at rowIndexLigne after the column test and then the bounds
        /// test.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineUpdateLigne(string uniqueId, int rowIndexLigne, string columnName, string value)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (!eng.LIGNES_D.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table LIGNES_D.", columnName));
            if (rowIndexLigne < 0 || rowIndexLigne >= eng.LIGNES_D.Rows.Count) return new BooleanMws(String.Format("Bad index {0} for line to update.", rowIndexLigne));
            try
            {
                if (eng.LIGNES_D.Columns[columnName].DataType == typeof(DateTime))
                    MercatorApi.Api.SmartReplace(eng.LIGNES_D.Rows[rowIndexLigne], columnName, MercatorApi.Api.ConvertToDateTime(value));
                else
                    MercatorApi.Api.SmartReplace(eng.LIGNES_D.Rows[rowIndexLigne], columnName, Convert.ChangeType(value, eng.LIGNES_D.Columns[columnName].DataType));
            }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        /// <summary>
        /// Removes a transfer line after the bounds test; indexes of later lines drop by one.
        /// </summary>
        [WebMethod]
        public BooleanMws TransferEngineDeleteLigne(string uniqueId, int rowIndexLigne)
        {
            MercatorUi.Engine.Gescom.TransferEngine eng = TransferEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (rowIndexLigne < 0 || rowIndexLigne >= eng.LIGNES_D.Rows.Count) return new BooleanMws(String.Format("Bad index {0} for line to delete.", rowIndexLigne));
            try { eng.LIGNES_D.Rows.RemoveAt(rowIndexLigne); }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        #endregion TransferEngine

        #region SimpleTools

        /// <summary>
        /// Failure records keyed by client address and shared by all requests because the field is
        /// static; ConcurrentDictionary lets parallel requests read and write it. Each RecordInfo
        /// is added with ClientAddress equal to its key, which the purge in VerifySecureKey relies
        /// on when it removes entries by ClientAddress.
        /// </summary>
        private static ConcurrentDictionary<string, RecordInfo> SecureKeyTimes = new ConcurrentDictionary<string, RecordInfo>();

        /// <summary>
        /// Decides whether the current caller may run methodName. It first drops failure records
        /// older than 15 minutes, refuses outright any address with more than 10 recorded failures,
        /// then compares the SOAP header key with the value expected for today (and for the
        /// neighbouring day near midnight). A match clears the address's record; a mismatch adds or
        /// bumps it. Every outcome is logged with the client address.
        /// </summary>
        private bool VerifySecureKey(string methodName)
        {
            // Purge old entries
            SecureKeyTimes.Values.Where(sk => DateTime.Now.Subtract(sk.Timestamp) > new TimeSpan(0, 15, 0)).
                ToList().ForEach(sk => SecureKeyTimes.TryRemove(sk.ClientAddress, out sk));

            // IP caller
            string ip = Globals.GetClientAddress(Context.Request);

            // Wrong key block mechanism
            SecureKeyTimes.TryGetValue(ip, out RecordInfo ipSecureTime);
            // The block test runs before the key is even computed. A first failure stores
            // ErrorCount 1 and each later failure adds one, so after 11 failures the count is 11,
            // which is more than 10, and from the 12th call on even a correct key is refused.
            if (ipSecureTime != null && ipSecureTime.ErrorCount > 10)
            {
                // The count is logged with the address so repeated blocked calls show a growing
                // number.
                Globals.LogMessage(String.Format("Too many security errors, emptying key record for connection {0}.", ipSecureTime.ErrorCount), ip);
                // Blocked calls increase the count but do not refresh Timestamp, so the record
                // still expires 15 minutes after its last checked failure and the purge at the top
                // of this method then lifts the block.
                ipSecureTime.ErrorCount++;
                return false;
            }

            // Calcul securekey and delta days
            string appSecureKey = System.Configuration.ConfigurationManager.AppSettings["Mercator_App_Secure_Key"];
            // The expected key is Api.Xsha1 of the configured app key, an underscore and the
            // server's local date written as yyyyMMdd with the invariant culture, so the value
            // changes each day at the server's midnight.
            string secureKey0 = MercatorApi.Api.Xsha1(appSecureKey + "_" + DateTime.Today.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
            // Stays null outside the two hours around midnight, and then only the current day's
            // key matches.
            string secureKeyOtherDay = null;
            // Between 00:00 and 00:59 the previous day's key is also accepted, and between 23:00
            // and 23:59 the next day's, so a client whose clock or date differs from the server's
            // near midnight still passes; at 00:30 both today's and yesterday's keys work.
            if (DateTime.Now.Hour < 1)
                secureKeyOtherDay = MercatorApi.Api.Xsha1(appSecureKey + "_" + DateTime.Today.AddDays(-1).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
            else if (DateTime.Now.Hour >= 23)
                secureKeyOtherDay = MercatorApi.Api.Xsha1(appSecureKey + "_" + DateTime.Today.AddDays(1).ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));

            // Key of caller
            string secureKeyUser = null;
            // The header may be absent or carry no key; both leave secureKeyUser null, which never
            // matches. The received key is upper-cased and then compared with == (ordinal), so a
            // match needs the Xsha1 result to equal it after upper-casing.
            if (SecurityCredentials != null && SecurityCredentials.SecureKey != null)
                secureKeyUser = SecurityCredentials.SecureKey.ToUpper();

            // Keys verification
            if (secureKeyUser != null && (secureKeyUser == secureKey0 || (secureKeyOtherDay != null && secureKeyUser == secureKeyOtherDay)))
            {
                // A success removes the address's failure record, so a caller below the block
                // limit starts again from zero; a blocked caller never reaches this line.
                if (ipSecureTime != null) SecureKeyTimes.TryRemove(ip, out ipSecureTime);
                // Successful calls are logged too, giving one log line per keyed method call.
                Globals.LogMessage(String.Format("Method {0} called.", methodName), ip);
                return true;
            }

            // Security error
            if (ipSecureTime != null)
            {
                // An existing record gets one more failure and a fresh Timestamp, which pushes its
                // 15-minute expiry forward from this failure.
                ipSecureTime.ErrorCount++;
                ipSecureTime.Timestamp = DateTime.Now;
            }
            else
                SecureKeyTimes.TryAdd(ip, new RecordInfo() { ClientAddress = ip, Timestamp = DateTime.Now, ErrorCount = 1 });
            // The failure log includes the method name and the key as received, with Null passed
            // to Api.IsNull as the text for a missing key.
            Globals.LogMessage(String.Format("Security error, calling method {0}, key received {1}.",
                methodName,
                MercatorApi.Api.IsNull(secureKeyUser, "Null")),
                ip);
            // The callers turn false into their own "Security error." result and create nothing.
            return false;
        }

        /// <summary>
        /// Returns the server's local date in the same yyyyMMdd invariant format as the day part
        /// hashed in VerifySecureKey. It needs no key.
        /// </summary>
        [WebMethod]
        public string ServerCurrentDate()
        {
            return DateTime.Today.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
        }

        #endregion SimpleTools

        #region BillingEngine

        /// <summary>
        /// Opens a new sales or purchase document through BillingEngine.InitNew with typeVA, an int
        /// type and a journal code, after the key check. The flow matches the other inits: a null
        /// DataSet returns LastError and closes the engine, otherwise the id for the BillingEngine*
        /// calls is returned.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws BillingEngineInitNew(MercatorUi.Engine.Gescom.Billing.TypeVAEnum typeVA, int type, string journal)
        {
            if (!VerifySecureKey(nameof(BillingEngineInitNew))) return new StringMws(null, "Security error.");
            MercatorUi.Engine.Gescom.BillingEngine e = MercatorUi.Engine.Gescom.BillingEngine.InitNew(typeVA, type, journal);
            if (e.DataSet == null)
            {
                // The message is taken before Close, as in every init here.
                StringMws reponseMws = new StringMws(null, e.LastError);
                e.Close();
                return reponseMws;
            }
            else
            {
                return new StringMws(e.UniqueIdForExtApp);
            }
        }

        /// <summary>
        /// Loads an existing billing document from typeVA, type, id, journal and the long piece,
        /// passed unchanged to BillingEngine.InitExisting.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws BillingEngineInitExisting(MercatorUi.Engine.Gescom.Billing.TypeVAEnum typeVA, int type, string id, string journal, long piece)
        {
            if (!VerifySecureKey(nameof(BillingEngineInitExisting))) return new StringMws(null, "Security error.");
            MercatorUi.Engine.Gescom.BillingEngine e = MercatorUi.Engine.Gescom.BillingEngine.InitExisting(typeVA, type, id, journal, piece);
            if (e.DataSet == null)
            {
                StringMws reponseMws = new StringMws(null, e.LastError);
                e.Close();
                return reponseMws;
            }
            else
            {
                return new StringMws(e.UniqueIdForExtApp);
            }
        }

        /// <summary>
        /// Same registry lookup narrowed to BillingEngine; ids from other engine kinds give null
        /// and then "Null object.".
        /// </summary>
        private MercatorUi.Engine.Gescom.BillingEngine BillingEngineObject(string uniqueId)
        {
            if (MercatorUi.Globals.EnginesUsedByExtApp.TryGetValue(uniqueId, out MercatorUi.Interfaces.IEngine engine))
                return engine as MercatorUi.Engine.Gescom.BillingEngine;
            return null;
        }

        /// <summary>
        /// Relays ReadOnly for the billing document.
        /// </summary>
        [WebMethod]
        public BooleanMws BillingEngineReadOnly(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.ReadOnly);
        }

        /// <summary>
        /// Relays MultiUserLocked.
        /// </summary>
        [WebMethod]
        public BooleanMws BillingEngineMultiUserLocked(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.MultiUserLocked);
        }

        /// <summary>
        /// Relays LibDev as a string.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineLibDev(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.LibDev);
        }

        /// <summary>
        /// Relays UserName.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineUserName(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.UserName);
        }

        /// <summary>
        /// Relays VarQ as a string.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineVarQ(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.VarQ);
        }

        /// <summary>
        /// NDec travels as an int in Int32Mws; NDecPu below is a separate value.
        /// </summary>
        [WebMethod]
        public Int32Mws BillingEngineNDec(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.NDec);
        }

        /// <summary>
        /// Relays NDecPu as an int.
        /// </summary>
        [WebMethod]
        public Int32Mws BillingEngineNDecPu(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.NDecPu);
        }

        /// <summary>
        /// Relays NiveauBO as an int.
        /// </summary>
        [WebMethod]
        public Int32Mws BillingEngineNiveauBO(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.NiveauBO);
        }

        /// <summary>
        /// Relays Tiroir as an int.
        /// </summary>
        [WebMethod]
        public Int32Mws BillingEngineTiroir(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.Tiroir);
        }

        /// <summary>
        /// Relays the engine's Id string, the same field passed as id to BillingEngineInitExisting
        /// as the engine keeps it.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineId(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.Id);
        }

        /// <summary>
        /// Relays the journal code.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineJournal(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.Journal);
        }

        /// <summary>
        /// Piece travels as a long in Int64Mws.
        /// </summary>
        [WebMethod]
        public Int64Mws BillingEnginePiece(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.Piece);
        }

        /// <summary>
        /// Relays the int type.
        /// </summary>
        [WebMethod]
        public Int32Mws BillingEngineType(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.Type);
        }

        /// <summary>
        /// Relays Text.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineText(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.Text);
        }

        /// <summary>
        /// Relays DocLockIdent.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineDocLockIdent(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.DocLockIdent);
        }

        /// <summary>
        /// Relays DisplayFormat; DisplayFormatPu below is a separate string.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineDisplayFormat(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.DisplayFormat);
        }

        /// <summary>
        /// Relays DisplayFormatPu.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineDisplayFormatPu(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.DisplayFormatPu);
        }

        /// <summary>
        /// Read half of the ForcedNumber pair for billing documents.
        /// </summary>
        [WebMethod]
        public Int64Mws BillingEngineForcedNumberGet(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.ForcedNumber);
        }

        /// <summary>
        /// Sets ForcedNumber and returns true whenever the engine is found; setter exceptions are
        /// not caught here.
        /// </summary>
        [WebMethod]
        public BooleanMws BillingEngineForcedNumberSet(string uniqueId, long forcedNumber)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            eng.ForcedNumber = forcedNumber;
            return new BooleanMws(true);
        }

        /// <summary>
        /// Relays SavedNumber at call time.
        /// </summary>
        [WebMethod]
        public Int64Mws BillingEngineSavedNumber(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new Int64Mws("Null object.");
            return new Int64Mws(eng.SavedNumber);
        }

        /// <summary>
        /// TypeVA is an enum; ToString gives its member name, or the number for an undefined value.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineTypeVA(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.TypeVA.ToString());
        }

        /// <summary>
        /// TypeVAP is converted the same way, so clients receive names rather than enum values.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineTypeVAP(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(eng.TypeVAP.ToString());
        }

        /// <summary>
        /// Relays IsNew.
        /// </summary>
        [WebMethod]
        public BooleanMws BillingEngineIsNew(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IsNew);
        }

        /// <summary>
        /// Relays CreatedForExistingBilling.
        /// </summary>
        [WebMethod]
        public BooleanMws BillingEngineCreatedForExistingBilling(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.CreatedForExistingBilling);
        }

        /// <summary>
        /// Relays IsModified.
        /// </summary>
        [WebMethod]
        public BooleanMws BillingEngineIsModified(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.IsModified);
        }

        /// <summary>
        /// Relays ConverInv.
        /// </summary>
        [WebMethod]
        public BooleanMws BillingEngineConverInv(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.ConverInv);
        }

        /// <summary>
        /// Returns the whole billing DataSet.
        /// </summary>
        [WebMethod]
        public DataSetMws BillingEngineDataSet(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataSetMws(null, "Null object.");
            return new DataSetMws(eng.DataSet);
        }

        /// <summary>
        /// Same DataSet as one string from Api.DataSetToXmlString.
        /// </summary>
        [WebMethod]
        public StringMws BillingEngineDataSetXml(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new StringMws(null, "Null object.");
            return new StringMws(MercatorApi.Api.DataSetToXmlString(eng.DataSet));
        }

        /// <summary>
        /// CLI, CLI_LIV, FOU, TIERS, PIEDS and SEQUENC are wrappers read through .Table after a
        /// null test; LIGNES, COD_TVA, PAIEM, MAGASINS and TARIFS are DataTable objects returned
        /// directly.
        /// </summary>
        [WebMethod]
        public DataTableMws BillingEngineCLI(string uniqueId)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.CLI == null) return new DataTableMws(null, "No table CLI for this journal.");
            return new DataTableMws(eng.CLI.Table);
        }

        [WebMethod]
        public DataTableMws BillingEngineCLI_LIV(string uniqueId)
        {
            // A null CLI_LIV wrapper is reported with its own message instead of the journal-based
            // one used for CLI.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.CLI_LIV == null) return new DataTableMws(null, "No table CLI_LIV for items status.");
            return new DataTableMws(eng.CLI_LIV.Table);
        }

        [WebMethod]
        public DataTableMws BillingEngineFOU(string uniqueId)
        {
            // Returns the FOU wrapper's DataTable or the message when the wrapper is null.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.FOU == null) return new DataTableMws(null, "No table FOU for operation type.");
            return new DataTableMws(eng.FOU.Table);
        }

        [WebMethod]
        public DataTableMws BillingEngineTIERS(string uniqueId)
        {
            // A null TIERS wrapper is reported as Undefined third.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.TIERS == null) return new DataTableMws(null, "Undefined third.");
            return new DataTableMws(eng.TIERS.Table);
        }

        [WebMethod]
        public DataTableMws BillingEnginePIEDS(string uniqueId)
        {
            // Returns the PIEDS wrapper's DataTable or the message.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.PIEDS == null) return new DataTableMws(null, "No table PIEDS for this type.");
            return new DataTableMws(eng.PIEDS.Table);
        }

        [WebMethod]
        public DataTableMws BillingEngineLIGNES(string uniqueId)
        {
            // LIGNES is a DataTable handed over without a null test.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            return new DataTableMws(eng.LIGNES);
        }

        [WebMethod]
        public DataTableMws BillingEngineSEQUENC(string uniqueId)
        {
            // Returns the SEQUENC wrapper's DataTable or the message.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.SEQUENC == null) return new DataTableMws(null, "No table SEQUENC for this type.");
            return new DataTableMws(eng.SEQUENC.Table);
        }

        [WebMethod]
        public DataTableMws BillingEngineCOD_TVA(string uniqueId)
        {
            // COD_TVA is a plain DataTable; null is reported as text.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.COD_TVA == null) return new DataTableMws(null, "No table TYP_TVA.");
            return new DataTableMws(eng.COD_TVA);
        }

        [WebMethod]
        public DataTableMws BillingEnginePAIEM(string uniqueId)
        {
            // PAIEM is a plain DataTable; null is reported as text.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.PAIEM == null) return new DataTableMws(null, "No table PAIEM.");
            return new DataTableMws(eng.PAIEM);
        }

        [WebMethod]
        public DataTableMws BillingEngineMAGASINS(string uniqueId)
        {
            // MAGASINS is a plain DataTable; null is reported as text.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.MAGASINS == null) return new DataTableMws(null, "No table MAGASINS for this type.");
            return new DataTableMws(eng.MAGASINS);
        }

        [WebMethod]
        public DataTableMws BillingEngineTARIFS(string uniqueId)
        {
            // TARIFS is a plain DataTable; null is reported as text.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new DataTableMws(null, "Null object.");
            if (eng.TARIFS == null) return new DataTableMws(null, "No table TARIFS for this type.");
            return new DataTableMws(eng.TARIFS);
        }

        [WebMethod]
        public Int32Mws BillingEngineAppendLine(string uniqueId)
        {
            // Relays AppendLine's int with LastError.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.AppendLine(), eng.LastError);
        }

        [WebMethod]
        public Int32Mws BillingEngineAppendLine2(string uniqueId, bool ifLastLineIsNotBlank)
        {
            // Forwards ifLastLineIsNotBlank to the AppendLine overload.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new Int32Mws("Null object.");
            return new Int32Mws(eng.AppendLine(ifLastLineIsNotBlank), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineApplyCliLiv(string uniqueId, string id_cli_liv)
        {
            // Forwards id_cli_liv to ApplyCliLiv and relays its bool with LastError.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.ApplyCliLiv(id_cli_liv), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineApplyCustomerSupplier(string uniqueId, string id_cli_or_fou)
        {
            // Forwards id_cli_or_fou to ApplyCustomerSupplier, one id parameter for either side of
            // the document.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.ApplyCustomerSupplier(id_cli_or_fou), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineChangeCurrency(string uniqueId, string id_dev)
        {
            // Forwards id_dev to ChangeCurrency and relays its bool with LastError.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.ChangeCurrency(id_dev), eng.LastError);
        }

        [WebMethod]
        public VoidMws BillingEngineClose(string uniqueId)
        {
            // Ends a billing session with Close then Dispose.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new VoidMws("Null object.");
            eng.Close();
            eng.Dispose();
            return new VoidMws();
        }

        [WebMethod]
        public BooleanMws BillingEngineGroup(string uniqueId)
        {
            // Unlike InventoryEngineGroup, the result is passed on without a null mapping, so this
            // engine's Group result goes to BooleanMws directly.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.Group(), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineInsertItem(string uniqueId, string idItem, int rowIndexLigne)
        {
            // Forwards idItem and rowIndexLigne to InsertItem; the index range is left to the
            // engine.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.InsertItem(idItem, rowIndexLigne), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineInsertItem2(string uniqueId, string idItem, int rowIndexLigne, double defaultQ)
        {
            // Adds defaultQ and calls the three-argument InsertItem overload.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.InsertItem(idItem, rowIndexLigne, defaultQ), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineSave(string uniqueId)
        {
            // Saves the billing document and returns the bool with LastError.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.Save(), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineSort(string uniqueId, string criteria)
        {
            // Passes the criteria string to Sort unchanged; its format is defined by the engine.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.Sort(criteria), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineTransformDown(string uniqueId, string newJournal)
        {
            // The billing transforms take a target journal string, unlike the inventory and
            // transfer transforms, which take an int type.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.TransformDown(newJournal), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineTransformEqual(string uniqueId, string newJournal)
        {
            // Forwards newJournal to TransformEqual, which sits between the Down and Up variants.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.TransformEqual(newJournal), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineTransformUp(string uniqueId, string newJournal)
        {
            // Forwards newJournal to TransformUp and relays its bool with LastError.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.TransformUp(newJournal), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineUpdateAmounts(string uniqueId)
        {
            // Relays UpdateAmounts' bool with LastError.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            return new BooleanMws(eng.UpdateAmounts(), eng.LastError);
        }

        [WebMethod]
        public BooleanMws BillingEngineUpdateCli(string uniqueId, string columnName, string value)
        {
            // Sets one column of the CLI record from a string. The wrapper null test comes first,
            // then the column test, then the shared DateTime-or-ChangeType conversion and
            // SmartReplace.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (eng.CLI == null) return new BooleanMws("No table CLI for this journal.");
            if (!eng.CLI.Table.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table CLI.", columnName));
            try
            {
                // DateTime columns use Api.ConvertToDateTime; all others use Convert.ChangeType
                // with the server's current culture.
                if (eng.CLI.Table.Columns[columnName].DataType == typeof(DateTime))
                    MercatorApi.Api.SmartReplace(eng.CLI, columnName, MercatorApi.Api.ConvertToDateTime(value));
                else
                    MercatorApi.Api.SmartReplace(eng.CLI, columnName, Convert.ChangeType(value, eng.CLI.Table.Columns[columnName].DataType));
            }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        [WebMethod]
        public BooleanMws BillingEngineUpdateFou(string uniqueId, string columnName, string value)
        {
            // Same checks and conversion as BillingEngineUpdateCli, applied to the FOU record.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (eng.FOU == null) return new BooleanMws("No table FOU for operation type.");
            if (!eng.FOU.Table.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table FOU.", columnName));
            try
            {
                if (eng.FOU.Table.Columns[columnName].DataType == typeof(DateTime))
                    MercatorApi.Api.SmartReplace(eng.FOU, columnName, MercatorApi.Api.ConvertToDateTime(value));
                else
                    MercatorApi.Api.SmartReplace(eng.FOU, columnName, Convert.ChangeType(value, eng.FOU.Table.Columns[columnName].DataType));
            }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        [WebMethod]
        public BooleanMws BillingEngineUpdatePied(string uniqueId, string columnName, string value)
        {
            // Sets one column of the PIEDS record through the shared conversion path.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (!eng.PIEDS.Table.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table PIEDS.", columnName));
            try
            {
                if (eng.PIEDS.Table.Columns[columnName].DataType == typeof(DateTime))
                    MercatorApi.Api.SmartReplace(eng.PIEDS, columnName, MercatorApi.Api.ConvertToDateTime(value));
                else
                    MercatorApi.Api.SmartReplace(eng.PIEDS, columnName, Convert.ChangeType(value, eng.PIEDS.Table.Columns[columnName].DataType));
            }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        [WebMethod]
        public BooleanMws BillingEngineUpdateLigne(string uniqueId, int rowIndexLigne, string columnName, string value)
        {
            // Sets one cell of LIGNES at rowIndexLigne; the column test runs before the 0 <= index
            // < Rows.Count test.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (!eng.LIGNES.Columns.Contains(columnName)) return new BooleanMws(String.Format("Column «{0}» does not exist in table LIGNES.", columnName));
            if (rowIndexLigne < 0 || rowIndexLigne >= eng.LIGNES.Rows.Count) return new BooleanMws(String.Format("Bad index {0} for line to update.", rowIndexLigne));
            try
            {
                // The DataRow at the checked index is written through SmartReplace after
                // type-based conversion.
                if (eng.LIGNES.Columns[columnName].DataType == typeof(DateTime))
                    MercatorApi.Api.SmartReplace(eng.LIGNES.Rows[rowIndexLigne], columnName, MercatorApi.Api.ConvertToDateTime(value));
                else
                    MercatorApi.Api.SmartReplace(eng.LIGNES.Rows[rowIndexLigne], columnName, Convert.ChangeType(value, eng.LIGNES.Columns[columnName].DataType));
            }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        [WebMethod]
        public BooleanMws BillingEngineDeleteLigne(string uniqueId, int rowIndexLigne)
        {
            // Removes a billing line after the bounds test; later lines shift down by one index.
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (rowIndexLigne < 0 || rowIndexLigne >= eng.LIGNES.Rows.Count) return new BooleanMws(String.Format("Bad index {0} for line to delete.", rowIndexLigne));
            try { eng.LIGNES.Rows.RemoveAt(rowIndexLigne); }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        /// <summary>
        /// Changes the linked quantities of one line: after the bounds test the DataRow itself,
        /// changePrix, qNew and qPrevious go to ChangeQLiens. For example qNew 5 and qPrevious 3
        /// are passed as given; the engine works from both values.
        /// </summary>
        [WebMethod]
        public BooleanMws BillingEngineChangeQLien(string uniqueId, int rowIndexLigne, bool changePrix, double qNew, double qPrevious)
        {
            MercatorUi.Engine.Gescom.BillingEngine eng = BillingEngineObject(uniqueId); if (eng == null) return new BooleanMws("Null object.");
            if (rowIndexLigne < 0 || rowIndexLigne >= eng.LIGNES.Rows.Count) return new BooleanMws(String.Format("Bad index {0} for line to change quantity.", rowIndexLigne));
            // True means only that ChangeQLiens threw nothing; no result value from it is read
            // here.
            try { eng.ChangeQLiens(eng.LIGNES.Rows[rowIndexLigne], changePrix, qNew, qPrevious); }
            catch (Exception exc) { return new BooleanMws(exc.Message); }
            return new BooleanMws(true);
        }

        #endregion BillingEngine

        #region Globals

        /// <summary>
        /// The Globals methods relay static settings from MercatorUi.Globals. Those without a
        /// SoapHeader attribute return raw values rather than *Mws wrappers and have no error form;
        /// this one returns the Langue enum.
        /// </summary>
        [WebMethod]
        public MercatorApi.ApiLangues GlobalsLangueGet()
        {
            return MercatorUi.Globals.Langue;
        }

        /// <summary>
        /// Assigns the static Langue setting; the method returns nothing and performs no key check.
        /// </summary>
        [WebMethod]
        public void GlobalsLangueSet(MercatorApi.ApiLangues langue)
        {
            MercatorUi.Globals.Langue = langue;
        }

        /// <summary>
        /// Relays the DateMDY flag.
        /// </summary>
        [WebMethod]
        public Boolean GlobalsDateMDY()
        {
            return MercatorUi.Globals.DateMDY;
        }

        /// <summary>
        /// Keyed string getter: on a failed key the string "Security error." is returned in place
        /// of the value, so the client can only tell the two apart by content.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public string GlobalsRepData()
        {
            if (!VerifySecureKey(nameof(GlobalsRepData))) return "Security error.";
            return MercatorUi.Globals.RepData;
        }

        /// <summary>
        /// Relays DepotDef.
        /// </summary>
        [WebMethod]
        public String GlobalsDepotDef()
        {
            return MercatorUi.Globals.DepotDef;
        }

        /// <summary>
        /// Relays DepotDefNom.
        /// </summary>
        [WebMethod]
        public String GlobalsDepotDefNom()
        {
            return MercatorUi.Globals.DepotDefNom;
        }

        /// <summary>
        /// Keyed, wrapped getter: the key check runs first, then a null CurrentUser gives Not
        /// initialized., otherwise the DataTable behind CurrentUser is returned.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public DataTableMws GlobalsCurrentUser()
        {
            if (!VerifySecureKey(nameof(GlobalsCurrentUser))) return new DataTableMws(null, "Security error.");
            if (MercatorUi.Globals.CurrentUser == null) return new DataTableMws(null, "Not initialized.");
            return new DataTableMws(MercatorUi.Globals.CurrentUser.Table);
        }

        /// <summary>
        /// Relays CurrentSessionId.
        /// </summary>
        [WebMethod]
        public String GlobalsCurrentSessionId()
        {
            return MercatorUi.Globals.CurrentSessionId;
        }

        /// <summary>
        /// Relays CurrentSpId as an int.
        /// </summary>
        [WebMethod]
        public int GlobalsCurrentSpId()
        {
            return MercatorUi.Globals.CurrentSpId;
        }

        /// <summary>
        /// Keyed string getter; a failed check returns "Security error." as the string value.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public String GlobalsDatabaseName()
        {
            if (!VerifySecureKey(nameof(GlobalsDatabaseName))) return "Security error.";
            return MercatorUi.Globals.DatabaseName;
        }

        /// <summary>
        /// Keyed string getter for SqlServer with the same failure string.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public String GlobalsSqlServer()
        {
            if (!VerifySecureKey(nameof(GlobalsSqlServer))) return "Security error.";
            return MercatorUi.Globals.SqlServer;
        }

        /// <summary>
        /// Keyed string getter for ComplSqlPwdDb with the same failure string.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public String GlobalsComplSqlPwdDb()
        {
            if (!VerifySecureKey(nameof(GlobalsComplSqlPwdDb))) return "Security error.";
            return MercatorUi.Globals.ComplSqlPwdDb;
        }

        /// <summary>
        /// Keyed string getter for MainDir with the same failure string.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public String GlobalsMainDir()
        {
            if (!VerifySecureKey(nameof(GlobalsMainDir))) return "Security error.";
            return MercatorUi.Globals.MainDir;
        }

        /// <summary>
        /// Relays MercatorVersion as an int.
        /// </summary>
        [WebMethod]
        public Int32 GlobalsMercatorVersion()
        {
            return MercatorUi.Globals.MercatorVersion;
        }

        /// <summary>
        /// Keyed string getter for MercatorNomUtil.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public String GlobalsMercatorNomUtil()
        {
            if (!VerifySecureKey(nameof(GlobalsMercatorNomUtil))) return "Security error.";
            return MercatorUi.Globals.MercatorNomUtil;
        }

        /// <summary>
        /// Keyed string getter; the web method name repeats Mercator but returns MercatorNomSite.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public String GlobalsMercatorMercatorNomSite()
        {
            if (!VerifySecureKey(nameof(GlobalsMercatorMercatorNomSite))) return "Security error.";
            return MercatorUi.Globals.MercatorNomSite;
        }

        /// <summary>
        /// Keyed string getter returning MercatorOptions.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public String GlobalsMercatorMercatorOptions()
        {
            if (!VerifySecureKey(nameof(GlobalsMercatorMercatorOptions))) return "Security error.";
            return MercatorUi.Globals.MercatorOptions;
        }

        /// <summary>
        /// Returns the MercatorAppl object as-is for the serializer.
        /// </summary>
        [WebMethod]
        public MercatorUi.MercatorAppl GlobalsMercatorAppl()
        {
            return MercatorUi.Globals.MercatorAppl;
        }

        /// <summary>
        /// Relays MercatorComptaAvailable.
        /// </summary>
        [WebMethod]
        public Boolean GlobalsMercatorComptaAvailable()
        {
            return MercatorUi.Globals.MercatorComptaAvailable;
        }

        /// <summary>
        /// Relays AnyComptaAvailable.
        /// </summary>
        [WebMethod]
        public Boolean GlobalsAnyComptaAvailable()
        {
            return MercatorUi.Globals.AnyComptaAvailable;
        }

        /// <summary>
        /// Relays SqlServerMajorVersion as an int.
        /// </summary>
        [WebMethod]
        public Int32 GlobalsSqlServerMajorVersion()
        {
            return MercatorUi.Globals.SqlServerMajorVersion;
        }

        /// <summary>
        /// Keyed lookup in Params: after the key check, ContainsKey guards the indexer, so a
        /// missing key gives a message instead of an exception; key X absent gives Parameter «X»
        /// not found.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws GlobalsParams(String key)
        {
            if (!VerifySecureKey(nameof(GlobalsParams))) return new StringMws(null, "Security error.");
            if (!MercatorUi.Globals.Params.ContainsKey(key)) return new StringMws(null, String.Format("Parameter «{0}» not found.", key));
            return new StringMws(MercatorUi.Globals.Params[key]);
        }

        /// <summary>
        /// Same keyed, guarded lookup in ParamIdentif.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws GlobalsParamIdentif(String key)
        {
            if (!VerifySecureKey(nameof(GlobalsParamIdentif))) return new StringMws(null, "Security error.");
            if (!MercatorUi.Globals.ParamIdentif.ContainsKey(key)) return new StringMws(null, String.Format("Identification value «{0}» not found.", key));
            return new StringMws(MercatorUi.Globals.ParamIdentif[key]);
        }

        /// <summary>
        /// Same keyed, guarded lookup in ParamPos.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public StringMws GlobalsParamPos(String key)
        {
            if (!VerifySecureKey(nameof(GlobalsParamPos))) return new StringMws(null, "Security error.");
            if (!MercatorUi.Globals.ParamPos.ContainsKey(key)) return new StringMws(null, String.Format("POS identification value «{0}» not found.", key));
            return new StringMws(MercatorUi.Globals.ParamPos[key]);
        }

        /// <summary>
        /// Relays PictQ; the Pict* getters below relay their strings the same way.
        /// </summary>
        [WebMethod]
        public String GlobalsPictQ()
        {
            return MercatorUi.Globals.PictQ;
        }

        /// <summary>
        /// Relays PictP.
        /// </summary>
        [WebMethod]
        public String GlobalsPictP()
        {
            return MercatorUi.Globals.PictP;
        }

        /// <summary>
        /// Relays PictBase.
        /// </summary>
        [WebMethod]
        public String GlobalsPictBase()
        {
            return MercatorUi.Globals.PictBase;
        }

        /// <summary>
        /// Relays PictCpta.
        /// </summary>
        [WebMethod]
        public String GlobalsPictCpta()
        {
            return MercatorUi.Globals.PictCpta;
        }

        /// <summary>
        /// Relays PictCptaDC.
        /// </summary>
        [WebMethod]
        public String GlobalsPictCptaDC()
        {
            return MercatorUi.Globals.PictCptaDC;
        }

        /// <summary>
        /// Relays DebitSign.
        /// </summary>
        [WebMethod]
        public String GlobalsDebitSign()
        {
            return MercatorUi.Globals.DebitSign;
        }

        /// <summary>
        /// Relays CreditSign.
        /// </summary>
        [WebMethod]
        public String GlobalsCreditSign()
        {
            return MercatorUi.Globals.CreditSign;
        }

        /// <summary>
        /// Relays DEC_DEV_B as an int.
        /// </summary>
        [WebMethod]
        public Int32 GlobalsDEC_DEV_B()
        {
            return MercatorUi.Globals.DEC_DEV_B;
        }

        /// <summary>
        /// Relays DEC_DEV_C as an int.
        /// </summary>
        [WebMethod]
        public Int32 GlobalsDEC_DEV_C()
        {
            return MercatorUi.Globals.DEC_DEV_C;
        }

        /// <summary>
        /// Relays N_DEC_Q as an int.
        /// </summary>
        [WebMethod]
        public Int32 GlobalsN_DEC_Q()
        {
            return MercatorUi.Globals.N_DEC_Q;
        }

        /// <summary>
        /// Relays N_DEC_P as an int.
        /// </summary>
        [WebMethod]
        public Int32 GlobalsN_DEC_P()
        {
            return MercatorUi.Globals.N_DEC_P;
        }

        /// <summary>
        /// Relays DEC_EURO as an int.
        /// </summary>
        [WebMethod]
        public Int32 GlobalsDEC_EURO()
        {
            return MercatorUi.Globals.DEC_EURO;
        }

        /// <summary>
        /// Relays TAUX_EUR as a double.
        /// </summary>
        [WebMethod]
        public Double GlobalsTAUX_EUR()
        {
            return MercatorUi.Globals.TAUX_EUR;
        }

        /// <summary>
        /// Relays OffsetFiscalYear as an int.
        /// </summary>
        [WebMethod]
        public Int32 GlobalsOffsetFiscalYear()
        {
            return MercatorUi.Globals.OffsetFiscalYear;
        }

        /// <summary>
        /// Returns the PeridocityImm enum value as-is.
        /// </summary>
        [WebMethod]
        public MercatorUi.PeriodicityEnum GlobalsPeridocityImm()
        {
            return MercatorUi.Globals.PeridocityImm;
        }

        /// <summary>
        /// Returns the PeridocityCpta enum value as-is.
        /// </summary>
        [WebMethod]
        public MercatorUi.PeriodicityEnum GlobalsPeridocityCpta()
        {
            return MercatorUi.Globals.PeridocityCpta;
        }

        #endregion Globals

        #region MercatorApi

        /// <summary>
        /// After the key check, runs reqSql through Api.Zselect with MercatorUi.Globals.RepData and
        /// returns the DataSet paired with Api.LastError, so a failed query can come back as a null
        /// DataSet with its message. The SQL text is passed on unchanged.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public DataSetMws Zselect(string reqSql)
        {
            if (!VerifySecureKey(nameof(Zselect))) return new DataSetMws(null, "Security error.");
            DataSet ds = MercatorApi.Api.Zselect(MercatorUi.Globals.RepData, reqSql);
            return new DataSetMws(ds, MercatorApi.Api.LastError);
        }

        /// <summary>
        /// After the key check, wraps reqSql in a SqlCommand with no connection set and hands it to
        /// Api.SqlExec with RepData. A false result returns Api.LastError; otherwise true.
        /// </summary>
        [WebMethod]
        [SoapHeader("SecurityCredentials")]
        public BooleanMws SqlExec(string reqSql)
        {
            if (!VerifySecureKey(nameof(SqlExec))) return new BooleanMws("Security error.");
            // The using block disposes the command on both return paths.
            using (SqlCommand cmd = new SqlCommand(reqSql))
            {
                if (!MercatorApi.Api.SqlExec(MercatorUi.Globals.RepData, cmd)) return new BooleanMws(MercatorApi.Api.LastError);
                return new BooleanMws(true);
            }
        }

        #endregion MercatorApi
    }
}
