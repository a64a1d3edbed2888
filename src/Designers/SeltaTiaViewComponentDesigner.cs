/*
 * Designer for SeltaTiaView components. Beyond its base class it only overrides the about box,
 * which shows provider information for the component.
 */
using System;
using System.Windows.Forms;

namespace C1.Data.Express.Designers {
    public class SeltaTiaViewComponentDesigner : BaseFormAwareDesigner {
        public SeltaTiaViewComponentDesigner()
        {                
        }

        protected override void AboutBox(object sender, EventArgs e)
        {
            C1.Win.ProviderInfo.ShowAboutBox(this.Component);
        }
    }
}
