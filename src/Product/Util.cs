using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace SoldeVex.ZentaRa.Product.HR.WebComponent.Util
{
    /// <summary> Conversions between DateTime and the database's date strings. </summary>
    public static class Converter
    {
        public static DateTime DateStrDB8ToDatetime(string date)
        {
            return DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static string DatetimeToDateStrDB8(DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static string DatetimeToDateStrDB14(DateTime date)
        {
            return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }

    public static class SQLUtil
    {
        /// <summary>
        /// Safe decrypt: the text of value decrypted with key (AES, base64 of IV and ciphertext), or value
        /// unchanged when it is not ciphertext under that key.
        /// </summary>
        public static string SDE(string value, string key)
        {
            try
            {
                var data = Convert.FromBase64String(value);
                using (var aes = Aes.Create())
                using (var sha = SHA256.Create())
                {
                    aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                    aes.IV = data.Take(16).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                    }
                }
            }
            catch (Exception)
            {
                return value;
            }
        }
    }

    public static class SystUtility
    {
        public enum InfotypeMode { Create, Change, Delete, Display }

        /// <summary> The key fields of a master data record, taken from its entered data. </summary>
        public static Dictionary<string, object> ExtractKeyFromDataMType(string md_type, Dictionary<string, object> data)
        {
            var keys = new Dictionary<string, object>();
            foreach (var name in new[] { "landscape", "emp_id", "start_date", "end_date", "wage_type" })
            {
                keys[name] = data.ContainsKey(name) ? data[name] : null;
            }
            return keys;
        }
    }

    public static class Utilities
    {
        /// <summary> A deep copy of source, made through XML serialization. </summary>
        public static T CreateDuplication<T>(T source)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }
    }

    /// <summary> Equality of objects on the values of the named properties or public fields. </summary>
    public class ObjectDistinct<T> : IEqualityComparer<T>
    {
        private readonly Func<T, object>[] properties;

        public ObjectDistinct(string[] props)
        {
            properties = props.Select(p => typeof(T).GetProperty(p) != null ? (Func<T, object>)(o => typeof(T).GetProperty(p).GetValue(o, null)) : o => typeof(T).GetField(p).GetValue(o)).ToArray();
        }

        public bool Equals(T x, T y)
        {
            return properties.All(p => object.Equals(p(x), p(y)));
        }

        public int GetHashCode(T obj)
        {
            return properties.Aggregate(17, (hash, p) => hash * 31 + (p(obj) ?? "").GetHashCode());
        }
    }
}

namespace SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration
{
    public static class Config
    {
        /// <summary> The application's SQL Server connection string (connection string "applicationSt"). </summary>
        public static string applicationSt
        {
            get { return ConfigurationManager.ConnectionStrings["applicationSt"].ConnectionString; }
        }
    }
}

namespace SoldeVex.ZentaRa.Product.HR.WebComponent.WebState
{
    public class WebStateControl
    {
    }
}

namespace SoldeVex.Core.Util
{
    public static class Util
    {
        /// <summary>
        /// Loads dllName from the application's bin folder, creates className and calls its methodName
        /// that takes argCount arguments; arguments the method replaces come back through args.
        /// </summary>
        public static void InvokeMethod(string dllName, string className, string methodName, int argCount, ref object[] args)
        {
            var bin = AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory;
            var type = Assembly.LoadFrom(Path.Combine(bin, dllName)).GetType(className, true);
            var method = type.GetMethods().First(m => m.Name == methodName && m.GetParameters().Length == argCount);
            method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), args);
        }
    }
}
