/*
 * Lists USB printers found through WMI, offers a model-dependent list of resource paths, and sends
 * GET or PUT requests through a UnifiedIODotNET Address built from the chosen printer's port name.
 * The constructor fills the printer box and the path box. Choosing a printer stores its port in
 * the shared static PortName, which every button handler later turns into an Address. Radio
 * buttons set printerSelected and rerun PopulateTreeList. The GET buttons set Get_on_Selected just
 * before calling TestGetResponse, which appends one status line per request to a log file, and SET
 * goes through TestPutResponse.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Management;
using System.Xml;
using System.IO;
using UnifiedIODotNET;

namespace UIOTest
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Mirrors the HTTPS checkbox. When true, every GET and PUT request carries the user name
        /// "admin" and whatever the password box holds at the moment of the call.
        /// </summary>
        static Boolean isHTTPS = false;
        /// <summary>
        /// Maps each listed printer name to its WMI port name. It is filled once at construction,
        /// and Dictionary.Add throws if WMI reports two printers with the same name.
        /// </summary>
        static Dictionary<string, string> USBPrinterPortList = new Dictionary<string, string>();
        /// <summary>
        /// Holds the port of the printer chosen in the combo box. It stays String.Empty until a
        /// printer is selected, and it is read by every button handler.
        /// </summary>
        static string PortName = String.Empty;
        /// <summary>
        /// Chooses the branch in TestGetResponse: true sends one request for the path in the path
        /// box, false sends one request per listed path.
        /// </summary>
        bool Get_on_Selected =false ;
        

        /// <summary>
        /// Holds the model name set by the radio buttons, compared case-sensitively in
        /// PopulateTreeList and written to the log header. It is empty at startup, so the
        /// constructor's PopulateTreeList call adds only the common paths.
        /// </summary>
        string printerSelected = String.Empty;
        public Form1()
        {
            // This must run first, because the populate calls and the visibility settings below
            // touch controls it creates.
            InitializeComponent();
            PopulateUSBList();
            PopulateTreeList();
            Password_label.Visible = false;
            Password_textBox.Visible = false;
            HTTPS_checkBox.Enabled = true;
            Get_button.Enabled = true;
            Get_On_A_Selected_Tree_button.Enabled = true;
        }
        
        private void PopulateUSBList()
        {
            // Only printers whose WMI port name contains "USB" come back from this call.
            List<Win32_Printer> printerList = Win32_Printer.GetUSBPrinterList();
            foreach (Win32_Printer pl in printerList)
            {
                // The case-sensitive match drops any printer whose name contains "Universal", so
                // such printers never reach the combo box or the port map.
                if (!pl.Name.Contains("Universal"))
                {
                    USB_Deviced_List_comboBox.Items.Add(pl.Name);
                    USBPrinterPortList.Add(pl.Name, pl.PortName);
                }
            }
            

           }

        /// <summary>
        /// Fills the box anew with the paths for the current printerSelected, then the common
        /// paths every model gets, so checking a model radio button replaces the list.
        /// </summary>
        private void PopulateTreeList()
        {
            LEDM_Tree_comboBox.Items.Clear();
            if(printerSelected=="JayBird")
            {
                LEDM_Tree_comboBox.Items.Add(@"/IoMgmt/IoMgmtManifest.xml");
            }

            if (printerSelected == "LonePine")
            {
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/CopyConfigDyn.xml");
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/FaxPhoneBookDyn.xml");
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/FaxActivityLogDyn.xml");
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/FaxBlockListDyn.xml");
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/FaxConfigDyn.xml");
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/FaxUploadDyn.xml");
            }

            if (printerSelected == "Cougar")
                
            {

            }

            // These four models share one identical path list.
            if (printerSelected == "Lorentz" || printerSelected=="Coulumb" || printerSelected=="Thomson" || printerSelected=="Cheetah")

            {

                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/CallerIdList.xml");
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/FaxPhoneBookDyn.xml");
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/FaxActivityLogDyn.xml");
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/FaxBlockListDyn.xml");
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/FaxConfigDyn.xml");
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/FaxUploadDyn.xml");
                LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/SysLogConfigDyn.xml");
                LEDM_Tree_comboBox.Items.Add(@"/Copy/CopyManifest.xml");
                LEDM_Tree_comboBox.Items.Add(@"/Copy/CopyConfigDyn.xml"); 
                LEDM_Tree_comboBox.Items.Add(@"/Print/PrintManifest.xml");
                LEDM_Tree_comboBox.Items.Add(@"/IoMgmt/IoMgmtManifest.xml");
            }




            // These common paths are added on every call, whatever printerSelected holds,
            // including the empty value at startup.
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/DiscoveryTree.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/ConsumableConfigDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/InternalPrintDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/MediaDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/MediaHandlingDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/PrintConfigDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/ProductStatusDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/ProductConfigDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/ProductUsageDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/ProductLogsDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/SecurityDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/IOConfigDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/DevMgmt/NetAppsDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/ePrint/ePrintManifest.xml");
            LEDM_Tree_comboBox.Items.Add(@"/ePrint/ePrintConfigDyn.xml");
            LEDM_Tree_comboBox.Items.Add(@"/IoMgmt/Adapters");
            
               

            Get_button.Enabled = true;
        }
        private void TestPutResponse(Address address)
        {
            // Construct the header
            string xmlHeader = "<?xml version=\"1.0\"?>\n";
            
            // Make the TSTModel payload we are simulating
            // Using the namespace attribute simplifies elements to all be part of a single
            // namespace without the tedous process of using namespace qualifiers with colons
            string tstModel = "<ProductConfigDyn xmlns=\"http://schemas.example/imaging/con/ledm/productconfigdyn/2009/03/16\">" +
                "<ProductSettings>\n";

            string tstModelEnd = "</ProductSettings></ProductConfigDyn>\n";
            string AssetNumber = "<AssetNumber xmlns=\"http://schemas.example/imaging/con/dictionaries/1.0/\">200</AssetNumber>\n";
            
            // Concat string fields
            string tstPayload = xmlHeader + tstModel + AssetNumber + tstModelEnd;
            // Builds one PUT request. Credentials are added only when HTTPS is checked, the path
            // comes from the selected item of the path box, and the body is the raw text of the
            // payload box.
            HTTPRequest httpRequest = address.CreateHTTPRequest();
            if(isHTTPS)
            {
                httpRequest.SetUserName("admin");
                httpRequest.SetPassword(Password_textBox.Text);
            }
            // SET is enabled only from the path box's selection handler, so an item is normally
            // selected. If none is, SelectedItem is null and ToString throws.
            httpRequest.SetURI(LEDM_Tree_comboBox.SelectedItem.ToString());
            httpRequest.SetMethod("put");
            httpRequest.SetContent(PutPauload_TextBox.Text);
            HTTPResponse httpResponse = httpRequest.GetResponse();
            if (httpResponse != null)
            {
                httpResponse.GetStatusCode();
                // Only status 200 produces feedback. Any other status code passes without a
                // message.
                if (httpResponse.GetStatusCode() == (int)HttpStatusCode.OK)
                    MessageBox.Show("Successfully Set");
                httpResponse.GetStatusCode();
            }            
            else
            {
                // A null response is the one failure reported here. Exceptions raised by
                // GetResponse are not caught in this method.
                MessageBox.Show("Response is null");
                
            }
        }

        private void TestGetResponse(Address address)
        {
            // Sends GET requests and appends one line per request to c:\Temp\UIOLog.txt.
            // Makes sure the folder and the log file exist before the writer below opens the file
            // in append mode.
            if(!Directory.Exists(@"c:\Temp"))
            {
                Directory.CreateDirectory(@"c:\Temp");
                File.Create(@"c:\Temp\UIOLog.txt").Close();
            }
            else
            {
                if(!File.Exists(@"c:\Temp\UIOLog.txt"))
                    File.Create(@"c:\Temp\UIOLog.txt").Close();
            }
            
            // Append mode keeps the lines from earlier runs. All requests below share this one
            // writer, which is closed only after the last request.
            StreamWriter s = new StreamWriter(@"c:\Temp\UIOLog.txt", true);

            // A blank line plus the model name marks the start of each run in the log.
            s.WriteLine();
            s.WriteLine("The printer is :" + printerSelected);

            
            

            if (Get_on_Selected)
            {


                HTTPRequest httpRequest = address.CreateHTTPRequest();
                httpRequest.SetMethod("get");
                if (isHTTPS)
                {
                    httpRequest.SetUserName("admin");
                    httpRequest.SetPassword(Password_textBox.Text);
                }

                
                // This reads Text rather than SelectedItem, so a path typed into the path box is
                // requested as well.
                httpRequest.SetURI(LEDM_Tree_comboBox.Text);





                HTTPResponse httpResponse = httpRequest.GetResponse();

                if (httpResponse != null)
                {
                    // One line is written per request, for example "Time:<now>,  The tree
                    // is:/DevMgmt/MediaDyn.xml  And The Response Status Code is :200".
                    String responseString = "Time:" + DateTime.Now.ToString() + ",  The tree is:" + LEDM_Tree_comboBox.Text + "  And The Response Status Code is :" + httpResponse.GetStatusCode();

                    s.WriteLine(responseString);
                    

                }
                else
                {
                    String responseString = "Time:" + DateTime.Now.ToString() + ",  The tree is:" + LEDM_Tree_comboBox.Text + "  And The Response is null " ;

                    s.WriteLine(responseString);

                }
            }
            else
            {
                // Walks every path currently in the box, one fresh request each and one after
                // another, on the UI thread. The form stays unresponsive until the whole loop
                // ends.
                foreach (String strTree in LEDM_Tree_comboBox.Items)
                {
                    HTTPRequest httpRequest = address.CreateHTTPRequest();
                    httpRequest.SetMethod("get");
                    if (isHTTPS)
                    {
                        httpRequest.SetUserName("admin");
                        httpRequest.SetPassword(Password_textBox.Text);
                    }

                    httpRequest.SetURI(strTree);





                    HTTPResponse httpResponse = httpRequest.GetResponse();

                    if (httpResponse != null)
                    {
                        String responseString = "Time:" + DateTime.Now.ToString() + ",  The tree is:" + strTree + "  And The Response Status Code is :" + httpResponse.GetStatusCode();

                        s.WriteLine(responseString);

                    }
                    else
                    {
                        String responseString = "Time:" + DateTime.Now.ToString() + ",  The tree is:" + strTree + "  And The Response is null ";

                        s.WriteLine(responseString);

                    }

                }
            }
            s.Close();
            // Shown only after the writer is closed, so the log is complete once this box appears.
            MessageBox.Show("Get Completed");

        }

        private void button3_Click(object sender, EventArgs e)
        {
            GetXmlDocumentFromUri(new Uri("http://203.0.113.3:8080/?wsdl"));
        }

        /// <summary>
        /// Sends a plain WebRequest to the URI and writes the HTTP status description to the
        /// console. The cast to HttpWebResponse assumes an http or https URI. Any exception,
        /// including that cast failing, is shown in a message box instead of being thrown.
        /// </summary>
        public static XmlDocument GetXmlDocumentFromUri(Uri theResourceUri)
        {
            try
            {

                WebRequest webRequest = WebRequest.Create(theResourceUri);
                WebResponse webResponse = webRequest.GetResponse();
                Console.WriteLine(((HttpWebResponse)webResponse).StatusDescription);
                webResponse.Close();
            }
            
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
            return null;
        }

        private void HTTPS_checkBox_CheckedChanged(object sender, EventArgs e)
        {
            // The password controls are visible exactly while HTTPS is checked, and isHTTPS
            // follows the same state.
            if (HTTPS_checkBox.Checked)
            {
                Password_label.Visible = true;
                Password_textBox.Visible = true;
                isHTTPS = true;
            }

            else
            {
                Password_label.Visible = false;
                Password_textBox.Visible = false;
                isHTTPS = false;
            }
        }

        private void USB_Deviced_List_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            HTTPS_checkBox.Enabled = true;

            // Items in this box come only from USBPrinterPortList, so the lookup finds the name
            // and PortName takes that printer's port.
            USBPrinterPortList.TryGetValue(USB_Deviced_List_comboBox.SelectedItem.ToString(), out PortName);
           

            if (USB_Deviced_List_comboBox.SelectedItem.ToString() != string.Empty)
            {
                usbid_label.Visible = true;
                usbid_textBox.Visible = true;
                usbid_textBox.Text = PortName;
                // GET is re-enabled only when a path is also selected. Otherwise it keeps the
                // state it had before.
                if (LEDM_Tree_comboBox.SelectedItem != null)
                    Get_button.Enabled = true;
            }
            else
            {
                Get_button.Enabled = false;
            }
        }

        private void Get_button_Click(object sender, EventArgs e)
        {
            Get_on_Selected = false;
            // Clearing the flag first sends TestGetResponse down the loop over every listed path.
            TestGetResponse(Address.CreateAddressFromPortName(PortName));
        }

        private void Set_button_Click(object sender, EventArgs e)
        {
            TestPutResponse(Address.CreateAddressFromPortName(PortName));
        }

        private void LEDM_Tree_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With a printer chosen, any path except DiscoveryTree.xml enables both SET and GET.
            // DiscoveryTree.xml enables GET only and leaves SET in whatever state it had. With no
            // printer chosen, both are disabled.
            if ((USB_Deviced_List_comboBox.SelectedItem != null) && !(LEDM_Tree_comboBox.SelectedItem.ToString().Contains(@"/DevMgmt/DiscoveryTree.xml")))
            {
                Set_button.Enabled = true;
                Get_button.Enabled = true;
            }

            else if((USB_Deviced_List_comboBox.SelectedItem != null)&& LEDM_Tree_comboBox.SelectedItem.ToString().Contains(@"/DevMgmt/DiscoveryTree.xml"))
            {
                Get_button.Enabled = true;
            }

            else
            {
                Set_button.Enabled = false;
                Get_button.Enabled = false;
            }

        }

        private void PutPauload_TextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged also fires on the button being unchecked, so switching models runs
            // the previous model's handler as well. Each run fills the path list anew, and the
            // same holds for all the model handlers below.
            printerSelected = "JayBird";
            PopulateTreeList();
        }

        private void LonepineButton_CheckedChanged(object sender, EventArgs e)
        {
            printerSelected = "LonePine";
            PopulateTreeList();
        }

        private void CougarButton_CheckedChanged(object sender, EventArgs e)
        {
            printerSelected = "Cougar";
            PopulateTreeList();

        }

        private void LorentzButton_CheckedChanged(object sender, EventArgs e)
        {
            printerSelected = "Lorentz";
            PopulateTreeList();

        }

        private void CoulumbButton_CheckedChanged(object sender, EventArgs e)
        {
            printerSelected = "Coulumb";
            PopulateTreeList();

        }

        private void ThomsonButton_CheckedChanged(object sender, EventArgs e)
        {
            printerSelected = "Thomson";
            PopulateTreeList();

        }

        private void Get_On_A_Selected_Tree_button_Click(object sender, EventArgs e)
        {
            // Setting the flag sends TestGetResponse to the single path shown in the path box.
            Get_on_Selected = true;
            TestGetResponse(Address.CreateAddressFromPortName(PortName));
        }

        private void CheetahButton_CheckedChanged(object sender, EventArgs e)
        {
            printerSelected = "Cheetah";
            PopulateTreeList();

        }

        
    }

    namespace Properties
    {
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
        internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
        {

            /// <summary>
            /// A single shared instance, wrapped by ApplicationSettingsBase.Synchronized, is
            /// created once and returned by Default.
            /// </summary>
            private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

            public static Settings Default
            {
                get
                {
                    return defaultInstance;
                }
            }
        }
    }
}
