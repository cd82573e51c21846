/*
 * Adds one public integer field to the partial class, starting at zero and writable by any code
 * holding an instance.
 */
#region Using Directives

using SoldeVex.Core.Util;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.SysData;
using System.Web;
using System.Data.Entity;
using System.Security.Cryptography;
using log4net;

#endregion

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Not readonly or static, so each instance keeps its own value, which stays zero until
        /// something assigns it.
        /// </summary>
        public int HR_PY_TAX_ROUNDING_DECIMAL = 0;
    }
}
