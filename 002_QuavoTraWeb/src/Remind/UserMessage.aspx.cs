/*
 * Code-behind page with an empty load handler; the page renders only its markup and adds no
 * server-side behaviour.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace QuavoTra.Web.Remind
{
    public partial class UserMessage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
