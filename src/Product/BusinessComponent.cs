/*
 * Business-layer helpers: a base type that gives each component its own object context, XML
 * serialization helpers, and a service that reads one value from a stored procedure named at run
 * time. GetDynamicParameter opens a new SqlConnection for each call and turns a "name:value;..."
 * string into command parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SoldeVex.ZentaRa.Product.Core.DataComponent;

namespace SoldeVex.ZentaRa.Product.Core.BusinessComponent
{
    /// <summary> Base of the business components: holds their object context. </summary>
    public class Base
    {
        /// <summary>
        /// Settable, so a caller can swap in another context after construction.
        /// </summary>
        public ZentaRaEntities Db { get; set; }

        public Base()
        {
            // Each Base instance creates its own context, so entities loaded by two components are
            // tracked separately.
            Db = new ZentaRaEntities();
        }
    }

    /// <summary> Reads and writes objects as XML with cached serializers. </summary>
    public class ReflectionUtil
    {
        /// <summary>
        /// Shared by every caller through a static field; the helper methods below take their
        /// serializer as an argument.
        /// </summary>
        public static IDictionary<Type, XmlSerializer> CacheXmlSerializer = new Dictionary<Type, XmlSerializer>();
        public static ReflectionUtil Instance = new ReflectionUtil();

        /// <summary>
        /// Casts the deserialized object to T, so a serializer built for another type throws
        /// InvalidCastException here.
        /// </summary>
        public T GetObjectListFromXMLFile<T>(XmlSerializer serializer, string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)serializer.Deserialize(stream);
            }
        }

        public void SaveObjectListToXMLFile<T>(XmlSerializer serializer, T data, string path)
        {
            // File.Create overwrites any existing file at the given path.
            using (var stream = File.Create(path))
            {
                serializer.Serialize(stream, data);
            }
        }

        /// <summary>
        /// Serializes into memory and returns the buffer, without touching the file system.
        /// </summary>
        public byte[] SaveObjectListToXMLFileBinary<T>(XmlSerializer serializer, T data)
        {
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, data);
                return stream.ToArray();
            }
        }
    }
}

namespace SoldeVex.ZentaRa.Product.Core.BusinessComponent.ServiceContract
{
    /// <summary> Values of dynamic queries for the payroll. </summary>
    public interface IUserControl
    {
        T GetDynamicParameter<T>(string landscape, string queryParam, string keydate, string args);
    }
}

namespace SoldeVex.ZentaRa.Product.Core.BusinessComponent.Implementation
{
    using System.Data;
    using System.Data.SqlClient;
    using SoldeVex.ZentaRa.Product.Core.BusinessComponent.ServiceContract;
    using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;

    /// <summary>
    /// Every GetDynamicParameter call opens and closes its own connection, using the connection
    /// string from Config.applicationSt.
    /// </summary>
    public class UserControlImplementation : IUserControl
    {
        /// <summary>
        /// Runs the stored query queryParam with @landscape, @keydate and each "name:value" pair of args
        /// (separated by ';') as parameters, and returns the first value of its result as T.
        /// </summary>
        public T GetDynamicParameter<T>(string landscape, string queryParam, string keydate, string args)
        {
            using (var connection = new SqlConnection(Config.applicationSt))
            using (var command = new SqlCommand(queryParam, connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@landscape", landscape);
                command.Parameters.AddWithValue("@keydate", keydate);
                // For args "emp:E1;wt:1000", the empty entries are dropped and the call adds
                // @emp="E1" and @wt="1000".
                foreach (var pair in (args ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // The limit of 2 keeps further colons in the value: "t:10:30" gives the name t
                    // and the value "10:30", and an entry without a colon gets an empty string.
                    var nameValue = pair.Split(new[] { ':' }, 2);
                    command.Parameters.AddWithValue("@" + nameValue[0], nameValue.Length > 1 ? nameValue[1] : "");
                }
                connection.Open();
                var value = command.ExecuteScalar();
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows; both null and DBNull yield default(T). Otherwise Convert.ChangeType
                // converts the value, so an int result can be read as decimal.
                return value == null || value == DBNull.Value ? default(T) : (T)Convert.ChangeType(value, typeof(T));
            }
        }
    }
}
