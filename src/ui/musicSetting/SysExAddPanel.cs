using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Object=System.Object;
using Scorerol.dataStore.settingDto;
using Scorerol.io.file;
using Scorerol.service.generalStatus;

namespace Scorerol.ui.musicSetting {
  internal partial class SysExAddPanel:Form {
    /// <summary>
    /// Initializes a new instance of the <see cref="SysExAddPanel"/> class.
    /// </summary>
    public SysExAddPanel() {
      InitializeComponent();
      this.Text=TextLoader.GetText("openSysexRegistryLabel");
      okButton.Text=TextLoader.GetText("okLabel");
      cancelButton.Text=TextLoader.GetText("cancelLabel");
      // The combo box binds straight to the stored catalog and shows each entry's NameTag.
      sysExList.DataSource=GeneralStatusService.GetSysExCatalog();
      sysExList.DisplayMember="NameTag";
    }

    #region Assembly Attribute Accessors

    /// <summary>
    /// Falls back to the executable's file name when the title attribute is missing or empty.
    /// </summary>
    public string AssemblyTitle {
      get {
        // Get all Title attributes on this assembly
        var attributes=
          Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute),false);
        // If there is at least one Title attribute
        if(attributes.Length>0) {
          // Select the first one
          var titleAttribute=(AssemblyTitleAttribute)attributes[0];
          // If it is not an empty string, return it
          if(titleAttribute.Title!="") {
            return titleAttribute.Title;
          }
        }
        // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
        return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
      }
    }

    public string AssemblyVersion {
      get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
    }

    public string AssemblyDescription {
      get {
        // Get all Description attributes on this assembly
        var attributes=
          Assembly.GetExecutingAssembly().GetCustomAttributes(
            typeof(AssemblyDescriptionAttribute),false);
        // If there aren't any Description attributes, return an empty string
        if(attributes.Length==0) {
          return "";
        }
        // If there is a Description attribute, return its value
        return ((AssemblyDescriptionAttribute)attributes[0]).Description;
      }
    }

    public string AssemblyProduct {
      get {
        // Get all Product attributes on this assembly
        var attributes=
          Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute),false);
        // If there aren't any Product attributes, return an empty string
        if(attributes.Length==0) {
          return "";
        }
        // If there is a Product attribute, return its value
        return ((AssemblyProductAttribute)attributes[0]).Product;
      }
    }

    public string AssemblyCopyright {
      get {
        // Get all Copyright attributes on this assembly
        var attributes=
          Assembly.GetExecutingAssembly().GetCustomAttributes(
            typeof(AssemblyCopyrightAttribute),false);
        // If there aren't any Copyright attributes, return an empty string
        if(attributes.Length==0) {
          return "";
        }
        // If there is a Copyright attribute, return its value
        return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
      }
    }

    public string AssemblyCompany {
      get {
        // Get all Company attributes on this assembly
        var attributes=
          Assembly.GetExecutingAssembly().GetCustomAttributes(
            typeof(AssemblyCompanyAttribute),false);
        // If there aren't any Company attributes, return an empty string
        if(attributes.Length==0) {
          return "";
        }
        // If there is a Company attribute, return its value
        return ((AssemblyCompanyAttribute)attributes[0]).Company;
      }
    }
    #endregion

    /// <summary>
    /// Read by the caller after the dialog closes; true only after OK.
    /// </summary>
    public bool IsOk;
    public string SelectedSysEx=string.Empty;


    private void okButton_Click(Object sender,EventArgs e) {
      IsOk=true;
      SelectedSysEx=string.Empty;
      // Takes the command of the chosen catalog entry.
      var command=((SysExCatalog)sysExList.SelectedItem).Command;
      // Joins the command entries with single spaces; for example, three entries give "a b c" once
      // the trailing space is dropped.
      foreach(var s in command) {
        SelectedSysEx+=s+" ";
      }
      // Drops the final trailing space.
      SelectedSysEx=SelectedSysEx.Remove(SelectedSysEx.Length-1);
      Close();
    }

    private void cancelButton_Click(Object sender,EventArgs e) {
      IsOk=false;
      Close();
    }

    private void SysExAddPanel_Load(object sender,EventArgs e) {
      // Enter triggers OK and Esc triggers Cancel.
      AcceptButton=okButton;
      CancelButton=cancelButton;
    }
  }
}
