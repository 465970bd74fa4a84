/*
 * Lists server files for one scope and its three scope values, and opens a file when its grid row
 * is tapped. On each appearance the list is fetched on a background task. Then either the grid and
 * the no-files label are updated on the main thread, or an alert shows the failure. A tapped row
 * is downloaded with the same scope values, and the returned local path is handed to the platform
 * launcher.
 */
using GARVENOR.Models;
using GARVENOR.Network.Requests;
using PELRAZO.Storage;
using PELRAZO.Utils;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELRAZO
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page90FileBrowser : PageBase
	{
		/// <summary>
		/// Set once at construction and sent with both the list request and the download request.
		/// </summary>
		private string _scope;
		private string _scopedata1;
		private string _scopedata2;
		private string _scopedata3;
		private GARVENOR.Models.File _selectedFile;
		private FileList _fileList;

		public Page90FileBrowser(DataManager data, string scope, string scopedata1, string scopedata2, string scopedata3, string caption, string info)
        {
            _data = data;
			_scope = scope;
			_scopedata1 = scopedata1;
			_scopedata2 = scopedata2;
			_scopedata3 = scopedata3;
			InitializeComponent();
			LabelCaption.Text = caption;
			LabelInfo.Text = info;
			GridFiles.GridStyle = new DataHeaderGrid();

		}
		protected override void OnAppearing()
		{
			UpdateFiles();
			base.OnAppearing();
		}
		protected override Label GetConnectionStateLabel()
		{
			return lblConnectionStatus;
		}
		protected void UpdateFiles()
		{
			// Grid and alert changes go through Device because this body runs off the UI thread.
			Task.Run(async () =>
			{
				try
				{
					_fileList = await GetFileList();
				}
				catch (Exception e)
				{
					Device.BeginInvokeOnMainThread(() => { DisplayAlert("Fehler", e.Message, "OK"); });
					// Skipping the update leaves the grid showing its previous contents.
					return;
				}
                await Device.InvokeOnMainThreadAsync(
					() =>
					{
						GridFiles.GridStyle = new DataHeaderGrid();
						GridFiles.ItemsSource = _fileList.Files;
						GridFiles.IsBusy = false;
						// With zero files only the label shows; otherwise only the grid does.
						LabelNoFiles.IsVisible = (_fileList.Files.Count == 0);
						GridFiles.IsVisible = (_fileList.Files.Count > 0);

					}
				);

			});
		}
		async void OnGridTapped(object sender, GridTappedEventArgs e)
		{
			if (e.RowData != null)
			{
				await OnFileDownload((GARVENOR.Models.File)e.RowData);
			}
		}
		private async Task OnFileDownload(GARVENOR.Models.File f)
		{
			RequestGetFile request = new RequestGetFile(_scope, _scopedata1, _scopedata2, _scopedata3, f.guid, f.name);
			PELRAZO.Models.Response resp = await request.SendRequest();
			// Any code but 820 (file stored) carries an error text instead of a path; it is shown.
			if (resp.response_code != "820")
			{
				await DisplayAlert("Fehler", resp.response_message, "OK");
				return;
			}
			await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(resp.response_message) });

		}

		private async Task<FileList> GetFileList()
		{
			RequestGetFileList request = new RequestGetFileList(_scope, _scopedata1, _scopedata2, _scopedata3);
			PELRAZO.Models.Response resp = await request.SendRequest();
			// Only 200 counts as success, and the data node's XML is then turned into a FileList.
			// Any other code throws its message, which UpdateFiles shows as an alert.
			if (resp.response_code == "200")
			{
				return (FileList)Conv.XMLStringToObject(resp.GetData().OuterXml, typeof(FileList));
			}
			else throw new Exception(resp.response_message);

		}
	}
}
