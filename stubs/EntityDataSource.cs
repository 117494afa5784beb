// Stand-in for System.Web.Entity's EntityDataSource, which Mono lacks: Mono loads the type of
// every field of the page class, so the type must exist. No markup uses it.
namespace System.Web.UI.WebControls
{
    public class EntityDataSource : DataSourceControl
    {
        /// <summary>
        /// This stub always gives null here, unlike System.Web.Entity's EntityDataSource, which
        /// returns a view.
        /// </summary>
        protected override DataSourceView GetView(string viewName) { return null; }
    }
}
