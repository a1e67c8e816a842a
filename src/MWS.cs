/*
 * Defines the envelopes the web service returns. Each pairs a typed Value with a LastError string,
 * so one serializable object can carry a result, an error text, or both. SecurityInfo is a SOAP
 * header whose SecureKey field travels with a request. Every class has a public parameterless
 * constructor, which XML serialization needs in order to rebuild it. The other constructors only
 * fill Value and/or LastError.
 */
namespace FenmeRix
{
    using System.Security.Cryptography;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Derives from SoapHeader so a service method can receive it as a header rather than a
    /// parameter.
    /// </summary>
    public class SecurityInfo : System.Web.Services.Protocols.SoapHeader
    {
        public string SecureKey;
    }

    /// <summary>
    /// Carries a whole DataSet; Value may be null when only an error is reported.
    /// </summary>
    public class DataSetMws
    {
        public DataSetMws(System.Data.DataSet value)
        {
            this.Value = value;
        }
        public DataSetMws(System.Data.DataSet value, string lastError)
        {
            this.Value = value;
            this.LastError = lastError;
        }

        /// <summary>
        /// Empty constructor for serializers; Value and LastError both stay null.
        /// </summary>
        public DataSetMws()
        {
        }

        /// <summary>
        /// The public properties, not these private fields, are what XML serialization writes out.
        /// </summary>
        private System.Data.DataSet value;
        private string lastError;

        public System.Data.DataSet Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public string LastError
        {
            get
            {
                return this.lastError;
            }
            set
            {
                this.lastError = value;
            }
        }
    }

    /// <summary>
    /// Same shape as DataSetMws, but for a single DataTable.
    /// </summary>
    public class DataTableMws
    {
        public DataTableMws(System.Data.DataTable value)
        {
            this.Value = value;
        }
        public DataTableMws(System.Data.DataTable value, string lastError)
        {
            this.Value = value;
            this.LastError = lastError;
        }

        public DataTableMws()
        {
        }

        private System.Data.DataTable value;
        private string lastError;

        public System.Data.DataTable Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public string LastError
        {
            get
            {
                return this.lastError;
            }
            set
            {
                this.lastError = value;
            }
        }
    }

    /// <summary>
    /// Wraps a bool, which cannot be null, so Value is always present and reads false unless set.
    /// </summary>
    public class BooleanMws
    {
        public BooleanMws(bool value)
        {
            this.Value = value;
        }
        /// <summary>
        /// Error-only constructor: Value keeps its default false, so callers must check LastError
        /// to tell a failure from a genuine false.
        /// </summary>
        public BooleanMws(string lastError)
        {
            this.LastError = lastError;
        }
        public BooleanMws(bool value, string lastError)
        {
            this.Value = value;
            this.LastError = lastError;
        }

        /// <summary>
        /// Empty constructor for serializers; Value is false and LastError null.
        /// </summary>
        public BooleanMws()
        {
        }

        private bool value;
        private string lastError;

        public bool Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public string LastError
        {
            get
            {
                return this.lastError;
            }
            set
            {
                this.lastError = value;
            }
        }
    }

    /// <summary>
    /// Has no error-only constructor, since StringMws(string) already takes the value; pass a null
    /// value with the error instead.
    /// </summary>
    public class StringMws
    {
        public StringMws(string value)
        {
            this.Value = value;
        }
        /// <summary>
        /// Sets both the result and the error text.
        /// </summary>
        public StringMws(string value, string lastError)
        {
            this.Value = value;
            this.LastError = lastError;
        }

        public StringMws()
        {
        }

        private string value;
        private string lastError;

        public string Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public string LastError
        {
            get
            {
                return this.lastError;
            }
            set
            {
                this.lastError = value;
            }
        }
    }

    /// <summary>
    /// Wraps an int; Value is 0 unless set.
    /// </summary>
    public class Int32Mws
    {
        public Int32Mws(int value)
        {
            this.Value = value;
        }
        /// <summary>
        /// Error-only constructor; Value stays 0, which cannot be told apart from a real zero
        /// without LastError.
        /// </summary>
        public Int32Mws(string lastError)
        {
            this.LastError = lastError;
        }
        public Int32Mws(int value, string lastError)
        {
            this.Value = value;
            this.LastError = lastError;
        }

        public Int32Mws()
        {
        }

        private int value;
        private string lastError;

        public int Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public string LastError
        {
            get
            {
                return this.lastError;
            }
            set
            {
                this.lastError = value;
            }
        }
    }

    /// <summary>
    /// Same shape as Int32Mws, but for a 64-bit long.
    /// </summary>
    public class Int64Mws
    {
        public Int64Mws(long value)
        {
            this.Value = value;
        }
        /// <summary>
        /// Error-only constructor; Value stays 0L.
        /// </summary>
        public Int64Mws(string lastError)
        {
            this.LastError = lastError;
        }
        public Int64Mws(long value, string lastError)
        {
            this.Value = value;
            this.LastError = lastError;
        }

        public Int64Mws()
        {
        }

        private long value;
        private string lastError;

        public long Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public string LastError
        {
            get
            {
                return this.lastError;
            }
            set
            {
                this.lastError = value;
            }
        }
    }

    /// <summary>
    /// Used for operations with no result: only LastError is carried.
    /// </summary>
    public class VoidMws
    {
        /// <summary>
        /// Sets only the error text; the empty constructor leaves it null.
        /// </summary>
        public VoidMws(string lastError) 
        {
            this.LastError = lastError;
        }

        public VoidMws()
        {
        }

        private string lastError;

        public string LastError
        {
            get
            {
                return this.lastError;
            }
            set
            {
                this.lastError = value;
            }
        }
    }
}
