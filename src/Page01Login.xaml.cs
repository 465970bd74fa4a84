/*
 * Runs the login page of a Xamarin.Forms app. On construction it fills the fields from values in
 * Application.Current.Properties, records the device model and id, prepares storage folders and
 * creates the data manager. Typing a client code of three or more characters fetches a portal
 * address over HTTP. The login handler checks the fields, sends a Login request, and on success
 * stores the token and options, starts the data manager and polls it for master data. It then
 * hands that same manager to the job selection page, so SetInitialData must have assigned _data
 * before a login is sent.
 */
#pragma warning disable 1591

namespace PELRAZO
{
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Syncfusion.XForms.Buttons;
	using System.Net;
	using Plugin.DeviceInfo;
	using System.Net.Security;

	public partial class Page01Login : PageBase
	{
		public Page01Login ()
		{
			// InitializeComponent must run first, because SetInitialData writes straight into the
			// XAML controls.
			InitializeComponent();
			// SetInitialData is async void, so the constructor returns before the folders are
			// ready and before _data is assigned.
			this.SetInitialData();
		}

		protected override bool CanMonitorConnection()
        {
			// Answers false to the base class's connection monitoring check for this page.
			return false;
        }

		public async void SetInitialData()
        {
			// A field is restored only when its key exists, so a first start keeps the XAML
			// defaults; only portalurl has a fixed fallback.
			if (Application.Current.Properties.ContainsKey("clientcode"))
			{
				txtClient.Text = Application.Current.Properties["clientcode"] as String;
			}

			if (Application.Current.Properties.ContainsKey("username"))
			{
				txtUsername.Text = Application.Current.Properties["username"] as String;
			}

			if (Application.Current.Properties.ContainsKey("password"))
			{
				txtPassword.Text = Application.Current.Properties["password"] as String;
			}

			if (Application.Current.Properties.ContainsKey("savelogindata"))
            {
				// The stored flags are the ints 1 or 0 written after login; Convert.ToBoolean
				// turns 1 into true and 0 into false.
				this.chkSaveLoginData.IsChecked = Convert.ToBoolean(Application.Current.Properties["savelogindata"]);
            }

			if (Application.Current.Properties.ContainsKey("usemultipartmode"))
            {
				this.chkUseMultiPartMode.IsChecked = Convert.ToBoolean(Application.Current.Properties["usemultipartmode"]);
            }

			if (Application.Current.Properties.ContainsKey("portalurl"))
            {
				this.txtPortalUrl.Text = Convert.ToString(Application.Current.Properties["portalurl"]);
            } else
            {
				this.txtPortalUrl.Text = "https://api.portal.example/interfaces/dispocloud_apps_data_receiver.php";
			}

			this.lblVersionInfo.Text = $"Version {Storage.DataManager.CurrentAppVersion}" + " - Erstellt von Beispiel Software GmbH als Teil der DispoCalc ERP-Plattform";
			
			// These values are overwritten on every run and reach storage only through the
			// SavePropertiesAsync call after a successful login.
			Application.Current.Properties["model"] = CrossDeviceInfo.Current.Model;
			Application.Current.Properties["devid"] = CrossDeviceInfo.Current.Id;
			Application.Current.Properties["appid"] = "DCMAPS";

			// Init folders
			await Storage.StoreManager.InitializeFolders();
			// Each run builds a fresh DataManager, including runs triggered by the "SetInitalData"
			// message, replacing the one used before.
			_data = new Storage.DataManager();
		}


		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Re-enables the button when the page shows again, for example after coming back from
			// job selection.
			this.btnLogin.IsEnabled = true;
			((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("f9ba66");
			((NavigationPage)Application.Current.MainPage).BarTextColor = Color.Black;

			// The message name must match the sender's spelling exactly, or the refill never runs.
			MessagingCenter.Subscribe<App>(this, "SetInitalData", (app) =>
			{
				SetInitialData();
			});
		}

		private void OnClientChanged (System.Object sender, System.EventArgs e)
        {
			// The lookup starts at the third character and repeats on every later change;
			// DownloadString blocks until the reply arrives.
			if (this.txtClient.Text.Length >= 3)
            {
				WebClient wc = new WebClient();
				// The lookup address is the "lookupurl" setting when one is stored, else the written one.
				string lookupUrl = "https://api.portal.example/interfaces/dispocloud_getportalurl.php";
				if (Application.Current.Properties.ContainsKey("lookupurl"))
					lookupUrl = Convert.ToString(Application.Current.Properties["lookupurl"]);

				// A lookup that fails (e.g. no connection) leaves the portal address as it is.
				try
				{
					// The whole response body becomes the portal address; escaping keeps
					// characters such as spaces or & in the code from splitting the query.
					txtPortalUrl.Text = wc.DownloadString($"{lookupUrl}?code={Uri.EscapeDataString(txtClient.Text)}");
				}
				catch (WebException)
				{
				}
            }
        }

		private async void ShowInfo (System.Object sender, System.EventArgs e)
        {
			await Navigation.PushAsync(new Page70Info());
        }

		private async void navigateToMenu (System.Object sender, System.EventArgs args)
		{
			Models.Person u = new Models.Person();

			if (string.IsNullOrEmpty(txtClient.Text))
			{
				await DisplayAlert("Fehler bei der Anmeldung", "Sie haben keinen Kundenname angegeben.", "OK");
				return;
			}

			if (string.IsNullOrEmpty(txtUsername.Text))
			{
				await DisplayAlert("Fehler bei der Anmeldung", "Sie haben keinen Benutzernamen angegeben.", "OK");
				return;
			}

			if (string.IsNullOrEmpty(txtPassword.Text))
			{
				await DisplayAlert("Fehler bei der Anmeldung", "Sie haben kein Kennwort angegeben.", "OK");
				return;
			}

			// Disabled before the first await so that a second tap cannot start a parallel login.
			this.btnLogin.IsEnabled = false;

			u.Username = txtUsername.Text;
			Application.Current.Properties["portalurl"] = txtPortalUrl.Text;

			// A stored password is the hash saved by an earlier login, so typed text equal to it
			// is sent unchanged; any other text is plain and gets hashed.
			if (Application.Current.Properties.ContainsKey("password"))
			{
				if ((string)Application.Current.Properties["password"] == txtPassword.Text)
				{
					u.Password = txtPassword.Text;
				} else
                {
					u.Password = Utils.Conv.Hash(txtPassword.Text);
				}
			}
			else
			{
				u.Password = Utils.Conv.Hash(txtPassword.Text);
			}

			// Stale error flags are cleared so that the poll loop below is not ended by an old
			// error.
			_data.isErrorOnLastRequest = false;
			_data.lastErrorMessage = "";
			WaitIndicator.IsVisible = true;

			Network.Requests.Login r = new Network.Requests.Login(u);
			r.RequestCustomerName = txtClient.Text;
			Application.Current.Properties["clientcode"] = r.RequestCustomerName;

			Models.Response resp = await r.SendRequest();

			// A login counts as successful only when the code is "200" and response_data2, the
			// token, is non-empty.
			if (resp.response_data2 != "" && resp.response_code == "200")
			{
				u.ClientCode = r.RequestCustomerName;
				Application.Current.Properties["token"] = resp.response_data2;

				if (chkSaveLoginData.IsChecked.GetValueOrDefault(false))
				{
					Application.Current.Properties["username"] = u.Username;
					Application.Current.Properties["password"] = u.Password;
					Application.Current.Properties["savelogindata"] = 1;
				} else
                {
					Application.Current.Properties.Remove("username");
					Application.Current.Properties.Remove("password");
					Application.Current.Properties.Remove("savelogindata");
				}

				if (chkUseMultiPartMode.IsChecked.GetValueOrDefault(false))
                {
					Application.Current.Properties["usemultipartmode"] = 1;
                } else
                {
					Application.Current.Properties["usemultipartmode"] = 0;
				}

				await Application.Current.SavePropertiesAsync();
				// Start begins loading in the background; the loop below only watches the
				// manager's flags.
				_data.Start();

				int maxCount = 0;

				// Polls every 100 ms until master data is ready or an error is flagged; maxCount
				// runs 0 to 450, so the wait is capped at 451 × 100 ms, about 45 seconds. Each
				// step is awaited, so the UI thread stays free meanwhile.
				while (_data.isMasterdataInitialized == false && _data.isErrorOnLastRequest == false && maxCount <= 450)
				{
					await System.Threading.Tasks.Task.Delay(100);
					maxCount = maxCount + 1;
				}

				// A flagged error wins even if master data arrived in the same window.
				if (_data.isErrorOnLastRequest == true)
                {
					await DisplayAlert("Fehler beim Datenabruf der Auftragsdaten", "Die Auftragsdaten konnten nicht aktualisiert werden." + Environment.NewLine + _data.lastErrorMessage, "OK");
				} else
                {
					if (_data.MasterData != null)
					{
						await Navigation.PushAsync(new Page02JobSelection(_data));
					}
					else
					{
						await DisplayAlert("Fehler bei der Anmeldung", "Die Anmeldung war nicht erfolgreich." + Environment.NewLine + Environment.NewLine + "Bitte starten Sie die Anwendung neu und versuchen Sie es erneut.", "OK");
						// Stops the manager that Start launched, since no page takes it over.
						_data.Stop();
					}
				}
			}
			else
			{
				await DisplayAlert("Fehler bei der Anmeldung", "Die Anmeldung war nicht erfolgreich." + Environment.NewLine + resp.response_message + Environment.NewLine + "Prüfen Sie Ihre Zugangsdaten und die Internet-Verbindung.", "OK");
			}
			// Runs after every branch that passed the field checks, so the button always comes
			// back.
			WaitIndicator.IsVisible = false;
			this.btnLogin.IsEnabled = true;
		}
	}
}
