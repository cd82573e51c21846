/*
 * Declares a public class with no fields, properties or methods.
 */
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public class DataContract
    {     
    }
}
