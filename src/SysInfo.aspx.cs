/*
 * Serves a page where a user whose staff record has power 1 can save a form value through a
 * command, generate a request code, upload a registration file and see licence status. Any other
 * user is answered with a fixed message and the response stops. The type's licence is validated
 * once, in the static constructor, before any page use. AndexLabel fills the status labels on
 * first load and again after a successful upload.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.IO;

namespace BridaNix
{
	[System.ComponentModel.LicenseProvider(typeof(AppLicenseProvider))]
	public class SysInfo : System.Web.UI.Page
	{
		protected HtmlForm form1;
		protected UpdatePanel UpdatePanelMain;
		protected Button ButtonSubmit;
		protected Label LabelRegisterInfo;
		protected Label LabelCompanyName;
		protected HtmlInputText RegisterId;
		protected Button GenerateRequestCode;
		protected FileUpload FileUploadRegisterFile;
		protected Button ButtonRegister;

		static SysInfo()
		{
			// LicenseManager.Validate throws a LicenseException when the provider named in the
			// attribute grants no licence, so the page type can't be used.
			System.ComponentModel.LicenseManager.Validate(typeof(SysInfo));
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			DataTable dataTable = new Auth().GetValidatedStaffTable();
			// A null table gives power 0, which is rejected; a non-null table must have at least
			// one row.
			int power = dataTable == null ? 0 : (int)dataTable.Rows[0][StringTable.Get(2256)];
			if (power != 1)
			{
				base.Response.Write(StringTable.Get(198));
				// Ending the response here keeps a rejected user from reaching the label setup
				// below.
				base.Response.End();
			}
			if (!this.IsPostBack)
			{
				this.AndexLabel();
			}
		}
		protected void ButtonSubmit_Click(object sender, EventArgs e)
		{
			string value = base.Request.Form[StringTable.Get(15008)];
			// Single quotes are doubled so the posted value stays inside one quoted literal of the
			// built command, and a missing field becomes empty.
			string cmd = StringTable.Get(15026) + (value ?? string.Empty).Replace("'", "''") + StringTable.Get(7944);
			new Data().Edit(cmd);
			new Utils().WebMessageBox2(this.UpdatePanelMain, StringTable.Get(15100));
		}
		protected void GenerateRequestCode_Click(object sender, EventArgs e)
		{
			this.RegisterId.Value = HardwareInfo.GetRequestCode(false, true, false, true, true, false);
		}
		protected void ButtonRegister_Click(object sender, EventArgs e)
		{
			if (StringTable.GetFlag(220))
			{
				if (!this.FileUploadRegisterFile.HasFile)
				{
					new Utils().WebMessageBox2(this.UpdatePanelMain, StringTable.Get(12366));
				}
				else{
					string extension = Path.GetExtension(this.FileUploadRegisterFile.PostedFile.FileName);
					if (extension != StringTable.Get(15118))
					{
						new Utils().WebMessageBox2(this.UpdatePanelMain, StringTable.Get(15138));
					}else{
						string text = base.Server.MapPath(StringTable.Get(15158) + this.FileUploadRegisterFile.FileName);
						// An existing file of the same name is deleted first, so the upload
						// replaces it.
						if (System.IO.File.Exists(text))
						{
							System.IO.File.Delete(text);
						}
						this.FileUploadRegisterFile.SaveAs(text);
						new Utils().WebMessageBox2(this.UpdatePanelMain, StringTable.Get(15172));
						// Labels are refreshed so the new registration state shows at once.
						this.AndexLabel();
					}
				}
			}
		}
		protected string GetAnnouncement()
		{
			return new Data().Inquiry(StringTable.Get(15238)).Tables[0].Rows[0][StringTable.Get(3126)].ToString();
		}
		private void AndexLabel()
		{
			if (StringTable.GetFlag(224))
			{
				if (LicenseCheck.Instance().is_activated() == ActivationStatus.Actived)
				{
					this.LabelRegisterInfo.Text = StringTable.Get(15306);
					// If no key matches, the company label keeps its earlier text.
					for (int i = 0; i < LicenseCheck.Instance().GetData().Count; i++)
					{
						if (LicenseCheck.Instance().GetData().GetKey(i).ToString() == StringTable.Get(15316))
						{
							this.LabelCompanyName.Text = LicenseCheck.Instance().GetData().GetByIndex(i).ToString();
						}
					}
				}
				else
				{
					// Shows days left as ExpirationDays minus trial_days(), e.g. 30 - 12 = 18.
					this.LabelRegisterInfo.Text = StringTable.Get(15334) + (LicenseCheck.Instance().ExpirationDays - LicenseCheck.Instance().trial_days()) + StringTable.Get(15350);
				}
			}
		}
	}
}
