namespace vSphereNodeManager
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using static Utility;
    using vSphereNodeManager.Properties;
   
    /// <summary>
    /// Design Class for the application
    /// </summary>
    internal class Design
    {
        #region private variables

        /// <summary>
        /// private variable for VM Tab Page
        /// </summary>
        private System.Windows.Forms.TabPage tabPg = null;

        /// <summary>
        /// for creating each Virtual Machine tab with labels and buttons having details. This variable holds the tab created
        /// </summary>
        private TabControl tabCtrl = null;

        /// <summary>
        /// variables for storing details of the virtual machine.
        /// when a method is created, the working and logic seemed complex. so creating variables on the heap for future usage
        /// </summary>
        private string vmName, vmStatus, vmGuestOs, vmLocation, vmVersion, vmMemory, vmProcessors;
        private object[] vmHD, vmVirtualNetwork;
        private string vmMemoryGuestUsage, vmMemoryHostUsage, vmProcessorsUsage, vmMaxProcessorsUsage, vmAnnotation;
        
        /// <summary>
        /// parameter adding padding between the list of labels and buttons indicating detailed information of each object eg: CPU, Memory, HD, etc.,
        /// </summary>
        private int device_xPos = 36;
        private int device_yPos = 65;

        /// <summary>
        /// reference for virtual machine object.
        /// </summary>
        private VM vmRef;

        /// <summary>
        /// reference to Main window because of delete tab feature.
        /// </summary>
        private Form_Main mainRef;
        
        #endregion private variables
        
        /// <summary>
        /// Constructor for design which initializes variables based on the style requested
        /// </summary>
        /// <param name="style">string with style name</param>
        public Design(string style)
        {
            // Only the field matching the style is created; the other stays null. createTabPage
            // therefore needs a Design built with "tabPage", and createTabControl needs one built
            // with "tabControl", or the first member access on the null field throws.
            switch (style)
            {
                case "tabPage":
                    this.tabPg = new System.Windows.Forms.TabPage();
                    break;
                case "tabControl":
                    this.tabCtrl = new System.Windows.Forms.TabControl();
                    break;
            }
        }
        
        /// <summary>
        /// Function for generating Tab Page with detailed information of the VM with buttons and labels. 
        /// </summary>
        /// <param name="tabName">name of the tab page</param>
        /// <param name="style">style of the window - intended to meet more generic requirements of different tabs</param>
        /// <param name="vm">VM object for the corresponding tab</param>
        /// <param name="main">Reference of the Main window (because of Delete tab feature)</param>
        /// <returns>returns TabPage Object for the corresponding VM</returns>
        public TabPage createTabPage(string tabName, string style, VM vm, Form_Main main)
        {
            SystemLog.printLog("Nome Tab : " + tabName);
            // Every create* helper below reads the vm* fields, so these fields must be set before
            // any control is built. Reusing one instance for a second VM overwrites them, and the
            // same tabPg gets more controls added to it.
            vmRef = vm;
            mainRef = main;
            // Initialize Tab and store VM info in tag
            tabPg.Name = tabName;
            tabPg.Tag = vm;
            // storing variables for easy usage in future functioning
            vmName = vm.Name;
            vmStatus = vm.Status;
            vmGuestOs = vm.GuestOs;
            vmLocation = vm.Location;
            vmVersion = vm.Version;
            vmMemory = vm.Memory;
            vmProcessors = vm.Processors;
            vmHD = vm.HD;
            vmVirtualNetwork = vm.VirtualNetwork;
            vmMemoryGuestUsage = vm.MemoryGuest_usage;
            vmMemoryHostUsage = vm.MemoryHost_usage;
            vmProcessorsUsage = vm.Processors_usage;
            vmMaxProcessorsUsage = vm.MaxProcessors_usage;
            vmAnnotation = vm.Annotation;
            // Any style other than "tabVM" or "TabDevices" returns the page with only Name and Tag
            // set and no child controls.
            if (style == "tabVM")
            {   // tab page creation
                this.tabPg.Text = vmName;
                 // Main Labels left side
                 tabPg.Controls.Add(createLabel("Name", vmName, "main"));
                 tabPg.Controls.Add(createLabel("State", "State:", "main"));
                 tabPg.Controls.Add(createLabel("StateValue", vmStatus, "main"));
                 tabPg.Controls.Add(createLabel("GuestOS", "Guest OS:", "main"));
                 tabPg.Controls.Add(createLabel("GuestOSValue", vmGuestOs, "main"));
                 tabPg.Controls.Add(createLabel("Location", "Location:", "main"));
                 tabPg.Controls.Add(createLabel("LocationValue", vmLocation, "main"));
                 tabPg.Controls.Add(createLabel("Version", "Version:", "main"));
                 tabPg.Controls.Add(createLabel("VersionValue", vmVersion, "main"));
                 tabPg.Controls.Add(createLabel("Annotation", "Annotation:", "main"));
                 tabPg.Controls.Add(createLabel("AnnotationValue", vmAnnotation, "main"));

                 // center panel for performance
                 tabPg.Controls.Add(createPanel("Performance"));

                 // center panel for commands
                 tabPg.Controls.Add(createPanel("Commands"));

                 // Tab Control for Overview and VM devices
                 Design design = new Design("tabControl");
                 string tabControlName = "Tab" + vmName + "Overview";
                TabControl tabOverview = design.createTabControl(tabControlName, "tabOverview", vm);
                tabPg.Controls.Add(tabOverview);


                // Tab Page attributes
                tabPg.Location = new System.Drawing.Point(4, 22);
                tabPg.Size = new System.Drawing.Size(841, 403);
                tabPg.UseVisualStyleBackColor = true;
                SystemLog.printLog("End TabVM If");
            }
            else if (style == "TabDevices")
            {
                // Tab Page for overview: brief VM details

                tabPg.Text = "Devices";
                // The device tab needs no Name here; the Name it was given by createTabPage is
                // kept.
                tabPg.Size = new System.Drawing.Size(600, 224);

                // labels and buttons showing details of Memory, Processors, Hard Disk and Virtual Network
                tabPg.Controls.Add(createButton("Memory", "icon"));
                tabPg.Controls.Add(createLabel("Memory", "Memory:", "devices"));
                tabPg.Controls.Add(createLabel("MemoryValue", vmMemory, "devices"));
                tabPg.Controls.Add(createButton("Processors", "icon"));
                tabPg.Controls.Add(createLabel("Processors", "Processors:", "devices"));
                tabPg.Controls.Add(createLabel("ProcessorsValue", vmProcessors, "devices"));

                // setting padding for objects based on the size of the objects
                Object[] labelHD = createLabels(vmHD, "Hard Disk");
                // This rewind must come after createLabels and before the loop; moving either step
                // breaks the alignment of icons and labels.
                device_yPos -= labelHD.Length * 27;
                for (int hd = 0; hd < labelHD.Length; hd++)
                {
                    // The icon reads device_yPos for both its position and its name suffix, so it
                    // must be created before the increment at the end of the loop body.
                    tabPg.Controls.Add(createButton("HD", "icon"));
                    tabPg.Controls.Add(((Label[])labelHD[hd])[0]);
                    tabPg.Controls.Add(((Label[])labelHD[hd])[1]);
                    device_yPos += 27;
                }

                // Network rows continue from wherever the disk rows left device_yPos, so disks
                // must be laid out first. With no disks they start at 65, the same row as the
                // first disk would have used.
                Object[] labelVN = createLabels(vmVirtualNetwork, "Virtual Network");
                device_yPos -= labelVN.Length * 27;
                for (int vn = 0; vn < labelVN.Length; vn++)
                {
                    tabPg.Controls.Add(createButton("VirtualNetwork", "icon"));
                    tabPg.Controls.Add(((Label[])labelVN[vn])[0]);
                    tabPg.Controls.Add(((Label[])labelVN[vn])[1]);
                    device_yPos += 27;
                }

                // attributes for Tab Page
                tabPg.Location = new System.Drawing.Point(4, 24);
                tabPg.Padding = new System.Windows.Forms.Padding(3);
                tabPg.UseVisualStyleBackColor = true;
                SystemLog.printLog("Tab Devices called" + tabPg.Name);
            }
            SystemLog.printLog("Return TAB: " + tabPg.Name);
            return tabPg;
            
        }
        
        /// <summary>
        /// method to create overview vtab showcasing each device info.
        /// </summary>
        /// <param name="tabName">name of the tab</param>
        /// <param name="style">Style of the tab</param>
        /// <param name="vm">virtual machine info</param>
        /// <returns>returns tab control created</returns>
        private TabControl createTabControl(string tabName, string style, VM vm)
        {
            SystemLog.printLog("Tab Control, Tab Name " + tabName);
            // When style is "tabOverview", this Name is replaced below with the lowercase "tab"
            // form.
            this.tabCtrl.Name = tabName;

            // These fields feed the names and texts of the controls built by this instance. The
            // memory, processor and device fields are not copied here; this instance passes vm on
            // to createTabPage, which copies them itself.
            vmName = vm.Name;
            vmStatus = vm.Status;
            vmGuestOs = vm.GuestOs;
            vmLocation = vm.Location;
            vmVersion = vm.Version;
            vmAnnotation = vm.Annotation;

            if (style == "tabOverview")
            {
                tabCtrl.Name = "tab" + vmName +"Overview";
                string tabPageName = "tab" + vmName + "Devices";
                Design design = new Design("tabPage");
                TabPage tabDevices = design.createTabPage(tabPageName, "TabDevices", vm, mainRef);

                // creating tab control (2 tabs devices and overview) - tab Overview does not created currently. only Devices tab
                tabCtrl.Controls.Add(tabDevices);
                // styling tab control
                tabCtrl.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                tabCtrl.Location = new System.Drawing.Point(14, 158);
                // There is one page at this point, so index 0 selects the Devices tab.
                tabCtrl.SelectedIndex = 0;
                tabCtrl.Size = new System.Drawing.Size(402, 199);
                
            }
            return tabCtrl;
        }

        /// <summary>
        /// function to create panels for designing tab page.
        /// </summary>
        /// <param name="pname">name of the panel http://msdn.microsoft.com/en-us/library/system.windows.forms.panel.aspx </param>
        /// <returns>returns panel with stylings that require</returns>
        private Panel createPanel(string pname)
        {
            // An unknown pname returns an empty, unstyled panel that still gets a name.
            Panel pnl = new Panel();
            switch(pname)
            {
                case "Performance":
                    pnl.BackColor = System.Drawing.Color.Transparent;
                    pnl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
                    pnl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                    pnl.Controls.Add(createButton("per_Processor", "icon"));
                    pnl.Controls.Add(createLabel("Processor", "Processor", "performance"));
                    pnl.Controls.Add(createLabel("maxProcessor", "", "performance"));
                    pnl.Controls.Add(createLabel("usageProcessor", "", "performance"));
                    pnl.Controls.Add(createButton("per_MemoryHost", "icon"));
                    pnl.Controls.Add(createLabel("MemoryHost", "Memory Host", "performance"));
                    pnl.Controls.Add(createLabel("usageMemoryHost", "", "performance"));
                    pnl.Controls.Add(createButton("per_MemoryGuest", "icon"));
                    pnl.Controls.Add(createLabel("MemoryGuest", "Memory Guest", "performance"));
                    pnl.Controls.Add(createLabel("maxMemoryGuest", "", "performance"));
                    pnl.Controls.Add(createLabel("usageMemoryGuest", "", "performance"));
                    // This header button has a non-"icon" style, so it falls into the default
                    // branch of createButton. That branch sizes it 217 wide at (-1,-1) so it spans
                    // the top edge of this 217-wide panel.
                    pnl.Controls.Add(createButton("Performance", "performance"));

                    pnl.ForeColor = System.Drawing.Color.Black;
                    pnl.Location = new System.Drawing.Point(433, 34);
                    pnl.Size = new System.Drawing.Size(217, 168);

                    break;
                case "Commands":
                    pnl.BackColor = System.Drawing.Color.Transparent;
                    pnl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
                    pnl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                    pnl.Controls.Add(createButton("Delete", "icon"));
                    pnl.Controls.Add(createLabel("Delete", "Delete", "commands"));
                    pnl.Controls.Add(createButton("Commands", "commands"));

                    pnl.ForeColor = System.Drawing.Color.Black;
                    pnl.Location = new System.Drawing.Point(433, 218);
                    pnl.Size = new System.Drawing.Size(217, 135);

                    break;

            }
            // The name is set after the switch so that it applies to every pname, including ones
            // the switch does not handle.
            pnl.Name = "pnl" + vmName + pname;
            return pnl;
        }

        /// <summary>
        /// function to creates labels with styling structure. This method takes style label to decide styles. 
        /// These labels are used on the panels created above. However, any method can use this function (labels function) to obtain attributes and stylings.
        /// </summary>
        /// <param name="lname">name of the label</param>
        /// <param name="ltext">	the text associated with this control.   http://msdn.microsoft.com/en-us/library/system.windows.forms.control.text.aspx</param>
        /// <param name="style">	string stating the style requested</param>
        /// <returns>returns label object with attributes</returns>
        private Label createLabel(string lname, string ltext, string style)
        {
            Label lbl = new Label();
            // The name combines vmName and lname. Two calls with the same lname, such as "Memory"
            // on the devices tab, give two labels the same name.
            lbl.Name = "lbl" + vmName + lname;
            lbl.Text = ltext;
            lbl.AutoSize = true;
            // An unknown style keeps the default font and a location of (0,0).
            switch (style)
            {
                case "main":
                    switch (lname)
                    {
                        case "Name":
                            lbl.Font = new System.Drawing.Font("Calibri", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                            lbl.Location = new System.Drawing.Point(9, 10);
                            break;
                        case "State":
                            lbl.Location = new System.Drawing.Point(9, 48);
                            break;
                        case "StateValue":
                            lbl.Location = new System.Drawing.Point(112, 48);
                            break;
                        case "GuestOS":
                            lbl.Location = new System.Drawing.Point(9, 69);
                            break;
                        case "GuestOSValue":
                            lbl.Location = new System.Drawing.Point(112, 69);
                            break;
                        case "Location":
                            lbl.Location = new System.Drawing.Point(9, 90);
                            break;
                        case "LocationValue":
                            lbl.Location = new System.Drawing.Point(112, 90);
                            break;
                        case "Version":
                            lbl.Location = new System.Drawing.Point(9, 111);
                            break;
                        case "VersionValue":
                            lbl.Location = new System.Drawing.Point(112, 111);
                            break;
                        case "Annotation":
                            lbl.Location = new System.Drawing.Point(9, 132);
                            break;
                        case "AnnotationValue":
                            lbl.Location = new System.Drawing.Point(112, 132);
                            break;
                    }
                    break;
                case "commands":
                    lbl.ForeColor = System.Drawing.Color.Blue;
                    lbl.Cursor = System.Windows.Forms.Cursors.Hand;
                    lbl.Font = new System.Drawing.Font("Calibri", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    switch (lname)
                    {
                        case "Delete":
                            lbl.Location = new System.Drawing.Point(41, 106);
                            lbl.Click += delegate { mainRef.deleteVM(vmRef); };
                            break;
                    }
                    break;
                case "performance":
                    switch (lname)
                    {
                        case "Processor":
                            lbl.Location = new System.Drawing.Point(34, 34);
                            break;
                        case "maxProcessor":
                            lbl.Location = new System.Drawing.Point(123, 34);
                            // Both int.Parse calls throw FormatException on empty or non-numeric
                            // text, and ArgumentNullException on null. A null vmProcessors is not
                            // equal to "", so it takes this branch and throws. The division is
                            // integer division: "4800" / "2" shows "2 X 2400MHz", and "5000" / "3"
                            // shows "3 X 1666MHz".
                            if (vmProcessors != "")
                            {
                                lbl.Text = vmProcessors.ToString() + " X " + (int.Parse(vmMaxProcessorsUsage) / int.Parse(vmProcessors)).ToString() + "MHz";
                            }
                            else
                            {
                                // vmMaxProcessorsUsage is still parsed here, so an empty value for
                                // it throws even when vmProcessors is empty.
                                lbl.Text = "0 X " + int.Parse(vmMaxProcessorsUsage).ToString();
                            }
                            break;
                        case "usageProcessor":
                            lbl.Location = new System.Drawing.Point(128, 55);
                            if (vmProcessorsUsage != "")
                            {
                                // The value is divided by 1000 before the GHz suffix, so "1500"
                                // shows "1.5 GHz". float.Parse and ToString use the current
                                // culture, so the decimal separator follows the machine's
                                // settings.
                                lbl.Text = (((float.Parse(vmProcessorsUsage) / 1000))).ToString() + " GHz";
                            }
                            else
                            {
                                lbl.Text = "0 GHz";
                            }
                            break;
                        case "MemoryHost":
                            lbl.Location = new System.Drawing.Point(34, 84);
                            break;
                        case "usageMemoryHost":
                            lbl.Location = new System.Drawing.Point(123, 84);
                            // The text is appended without parsing, so empty usage shows " MB" and
                            // nothing throws.
                            lbl.Text = vmMemoryHostUsage + " MB";
                            break;
                        case "MemoryGuest":
                            lbl.Location = new System.Drawing.Point(34, 114);
                            break;
                        case "maxMemoryGuest":
                            lbl.Location = new System.Drawing.Point(123, 114);
                            lbl.Text = vmMemory + " MB";
                            break;
                        case "usageMemoryGuest":
                            lbl.Location = new System.Drawing.Point(128, 136);
                            lbl.Text = vmMemoryGuestUsage + " MB";
                            break;
                    }
                    lbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    break;
                case "devices":
                    switch(lname)
                    {
                        case "Memory":
                            lbl.Location = new System.Drawing.Point(36, 11);
                            break;
                        case "MemoryValue":
                            lbl.Location = new System.Drawing.Point(181, 11);
                            // This appends to the text passed in by the caller, which is vmMemory,
                            // rather than replacing it.
                            lbl.Text += " MB";
                            break;
                        case "Processors":
                            lbl.Location = new System.Drawing.Point(36, 38);
                            break;
                        case "ProcessorsValue":
                            lbl.Location = new System.Drawing.Point(181, 38);
                            // Like the performance panel, the suffix is vmMaxProcessorsUsage divided by
                            // the processor count.
                            lbl.Text = lbl.Text + " x " + (lbl.Text != "" ? int.Parse(vmMaxProcessorsUsage) / int.Parse(lbl.Text) : 0) + "MHz";
                            break;
                    }
                    lbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    break;

            }
            return lbl;
        }

        /// <summary>
        ///  function to create an array of labels with specified texts and styles.
        /// </summary>
        /// <param name="ltext">array of 2 text values one for $<i>devicename</i> and another for the device $<i>value</i></param>
        /// <param name="style">style of the labels eg: "Hard Disk"</param>
        /// <returns>returns an array of array of labels asper the array of texts sent as parameter2 (& the padding the between the labels created)</returns>
        private object[] createLabels(object[] ltext, string style)
        {
            List<object> labels = new List<object>();
            for (int hd = 0; hd < ltext.Length; hd++)
            {
                string[] text = (string[])ltext[hd];
                Label[] hardLabels = new Label[2];

                hardLabels[0] = new Label();
                hardLabels[0].AutoSize = true;
                hardLabels[0].Text = text[0];

                hardLabels[1] = new Label();
                hardLabels[1].AutoSize = true;
                hardLabels[1].Text = text[1];
                // A style other than the two cases below builds labels but never adds them, so the
                // result is empty and device_yPos does not move. The caller then rewinds by zero,
                // so its layout stays consistent.
                switch (style)
                {
                    case "Hard Disk":
                        // The loop index suffix keeps label names unique within one VM.
                        hardLabels[0].Name = "lbl" + vmName + "HD" + hd;
                        hardLabels[0].Location = new System.Drawing.Point(device_xPos, (device_yPos));
                        hardLabels[1].Name = "lbl" + vmName + "HDValue" + hd;
                        // The value column sits 145 pixels right of the caption, so with
                        // device_xPos at 36 it lands at 181, the same column as the Memory and
                        // Processors values.
                        hardLabels[1].Location = new System.Drawing.Point(device_xPos + 145, (device_yPos));
                        device_yPos += 27;
                        labels.Add(hardLabels);
                        break;
                    case "Virtual Network":
                        hardLabels[0].Name = "lbl" + vmName + "VN" + hd;
                        hardLabels[0].Location = new System.Drawing.Point(device_xPos, (device_yPos));
                        hardLabels[1].Name = "lbl" + vmName + "VNValue" + hd;
                        hardLabels[1].Location = new System.Drawing.Point(device_xPos + 145, (device_yPos));
                        device_yPos += 27;
                        labels.Add(hardLabels);
                        break;
                }

            }
            return labels.ToArray();
        }

        /// <summary>
        /// function to create buttons with specified attributes.
        /// </summary>
        /// <param name="bname">name of the button, button function (use appropriate name from this function, if button is not inside a tab, set the name as per your wish).</param>
        /// <param name="style">style of the button. http://msdn.microsoft.com/en-us/library/system.windows.forms.button.aspx</param>
        /// <returns>returns a button attributed as per the function requested</returns>
        private Button createButton(string bname, string style)
        {
            Button btn = new Button();
            // The name is set before the switch because the HD and VirtualNetwork cases append
            // device_yPos to it.
            btn.Name = "btn" + vmName + bname;
            btn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;

            switch (style)
            {
                case "icon":
                    btn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
                    // Icon buttons are disabled and borderless, so they act as images. Only Delete
                    // stays enabled and shows the hand cursor.
                    btn.FlatAppearance.BorderSize = 0;
                    btn.Size = new System.Drawing.Size(23, 20);
                    btn.UseVisualStyleBackColor = true;
                    switch (bname)
                    {
                        case "Delete":
                            btn.BackgroundImage = Properties.Resources.virtualMachine_red;
                            btn.Location = new System.Drawing.Point(14, 103);
                            btn.Cursor = System.Windows.Forms.Cursors.Hand;
                            btn.Click += delegate { mainRef.deleteVM(vmRef); };
                            break;
                        case "per_Processor":
                            btn.BackgroundImage = Properties.Resources.CPU;
                            btn.Location = new System.Drawing.Point(13, 34);
                            btn.Enabled = false;
                            break;
                        case "per_MemoryHost":
                            btn.BackgroundImage = Properties.Resources.Memory;
                            btn.Location = new System.Drawing.Point(13, 84);
                            btn.Enabled = false;
                            break;
                        case "per_MemoryGuest":
                            btn.BackgroundImage = Properties.Resources.Memory;
                            btn.Location = new System.Drawing.Point(13, 114);
                            btn.Enabled = false;
                            break;

                        case "Memory":
                            btn.BackgroundImage = Properties.Resources.Memory;
                            btn.Enabled = false;
                            btn.Location = new System.Drawing.Point(12, 12);
                            break;
                        case "Processors":
                            btn.BackgroundImage = Properties.Resources.CPU;
                            btn.Enabled = false;
                            btn.Location = new System.Drawing.Point(12, 38);
                            break;
                        case "HD":
                            // Several disk or network icons share the same bname, so the current
                            // row position is appended to keep their names unique, for example
                            // "HD65" and "HD92".
                            btn.Name += device_yPos;
                            btn.BackgroundImage = Properties.Resources.drive;
                            btn.Enabled = false;
                            btn.Location = new System.Drawing.Point(12, (device_yPos));
                            break;
                        case "VirtualNetwork":
                            btn.Name += device_yPos;
                            btn.BackgroundImage = Properties.Resources.network;
                            btn.Enabled = false;
                            btn.Location = new System.Drawing.Point(12, (device_yPos));
                            break;
                    }
                    break;
                // Every non-"icon" style becomes a disabled, bold header bar whose text is bname.
                default:
                    btn.Enabled = false;
                    btn.Font = new System.Drawing.Font("Calibri", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    btn.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
                    btn.Location = new System.Drawing.Point(-1, -1);
                    btn.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
                    btn.Size = new System.Drawing.Size(217, 25);
                    btn.Text = bname;
                    btn.TextAlign = System.Drawing.ContentAlignment.TopLeft;
                    btn.UseVisualStyleBackColor = true;
                    break;
            }
            return btn;
        }
    }
}
