/*
 * Shows the application's about dialog. The constructors fill the designer-built labels from the
 * application's product name, version and company, put the given icon in the picture box, and
 * build the license text by formatting the given string with the parameters. The Link property
 * enables the company label only for a non-empty link, and a click on that label starts the stored
 * link as a process.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace alleNor.Common.Forms {
    public partial class AboutBox : Dialog {
        private string _link = null;

        public AboutBox(Image icon) : this(icon, UIResources.LicensePostcardWare, "") { }
        public AboutBox(Image icon, string additionalLicenseText) : this(icon, UIResources.LicensePostcardWare, additionalLicenseText) { }
        public AboutBox(Image icon, string license, params object[] formatParameters) {
            InitializeComponent();
            lblProgram.Text = Application.ProductName;
            lblVersion.Text = Application.ProductVersion;
            lblCompany.Text = Application.CompanyName;
            
            imgIcon.Image = icon;

            this.Text = UIResources.About + " " + lblProgram.Text;
            btnOK.Text = UIResources.Btn_OK;
            gbLicense.Text = " " + UIResources.License + " ";
            tbLicense.Text = String.Format(license, formatParameters);
            tbLicense.SelectionLength = 0;
            // This assigns the field rather than going through Link, so the company label keeps
            // the enabled state the designer gave it.
            _link = "http://software.vendor.example";
        }

        public string Link {
            get {
                return _link;
            }
            set {
                _link = value;
                lblCompany.Enabled = !String.IsNullOrEmpty(value);
            }
        }

        private void lblCompany_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            if(!String.IsNullOrEmpty(_link))
                Process.Start(_link);
        }
    }
}
