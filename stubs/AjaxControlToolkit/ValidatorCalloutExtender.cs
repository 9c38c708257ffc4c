// Stand-in for AjaxControlToolkit's ValidatorCalloutExtender (the toolkit is not served here): it takes the
// TargetControlID that the markup sets and renders nothing, so the validator shows its own message.
using System.Web.UI;

namespace AjaxControlToolkit
{
    public class ValidatorCalloutExtender : Control
    {
        public string TargetControlID { get; set; }
    }
}
