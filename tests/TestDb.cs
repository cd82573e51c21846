using System.Data.SqlClient;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests
{
    /// <summary> Seeds rows for the tests through the EF model, or by plain SQL where the model has no set. </summary>
    public static class TestDb
    {
        public static void Add(params object[] rows)
        {
            using (var db = new ZentaRaEntities())
            {
                foreach (var row in rows)
                {
                    db.AddObject(row.GetType().Name, row);
                }
                db.SaveChanges();
            }
        }

        public static void Sql(string sql, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(Config.applicationSt))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
