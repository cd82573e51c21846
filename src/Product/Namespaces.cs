// Namespaces of the framework that the component's files import without using anything from them.
namespace EFExtensions { }
namespace SoldeVex.ZentaRa.Product.Core.BusinessComponent.Data { }
namespace SoldeVex.ZentaRa.Product.Core.BusinessComponent.HelperComponent { }
namespace SoldeVex.ZentaRa.Product.Core.BusinessComponent.RuleEngine { }
namespace SoldeVex.ZentaRa.Product.Core.BusinessComponent.Security.user { }
namespace SoldeVex.ZentaRa.Product.Core.DataComponent.Access { }
namespace SoldeVex.ZentaRa.Product.HR.DataComponentUtil { }
namespace SoldeVex.ZentaRa.Product.HR.HRSysData { }
namespace SoldeVex.ZentaRa.Product.HR.SQLUtil { }
namespace SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil { }
namespace SoldeVex.ZentaRa.Product.HR.SysData { }
namespace SoldeVex.ZentaRa.Product.HR.WebComponent.SrcUtil.ERPUtil { }
namespace SoldeVex.ZentaRa.Product.HR.WebComponent.Util.Workflow { }
namespace SoldeVex.ZentaRa.Sysdata.Product.Logger { }
namespace SoldeVex.ZentaRa.Common.BusinessComponent.Log { }
namespace MonthlyClosing.BusinessComponent { }
