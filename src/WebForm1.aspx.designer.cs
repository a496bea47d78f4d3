namespace Weltaren.net
{
    public partial class WebForm1
    {
        /// <summary>
        /// form1 控件。
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
