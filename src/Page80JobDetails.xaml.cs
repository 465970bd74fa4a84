/*
 * Shows a job's check instructions in a grid, or a label in its place when the list is empty, and
 * opens a file browser for one instruction's documents when its button is clicked. The constructor
 * binds the grid to the job's list, and the click handler finds the instruction again by the guid
 * the button carries as its CommandParameter.
 */
using PELRAZO.Models;
using PELRAZO.Storage;

using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace PELRAZO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page80JobDetails : PageBase
    {

		Job _job;

        public Page80JobDetails (DataManager data, Job j)
		{
            InitializeComponent ();
            _data = data;
            _job = j;

            GridCheckinstructions.GridStyle = new DataHeaderGrid();
            GridCheckinstructions.ItemsSource = _job.CheckInstructions;

            // Both visibility switches test the same zero count, so an empty list swaps the grid
            // for the label.
            if (_job.CheckInstructions.Count == 0) LabelNoCheckinstructions.IsVisible = true;
            if (_job.CheckInstructions.Count == 0) GridCheckinstructions.IsVisible = false;
            lblContext1.Text = "Auftrag: " + _job.jobnumber;


        }

        override protected Label GetConnectionStateLabel()
        {
            return lblConnectionStatus;
        }


        async void ButtonCheckinstructionDocuments_Clicked(object sender, System.EventArgs e)
        {
            SfButton b = sender as SfButton;
            string cguid = b.CommandParameter.ToString();

            // The loop does not stop at a match, so every instruction with this guid pushes its
            // own page.
            foreach (var ch in _job.CheckInstructions)
            {
                if (ch.guid == cguid)
                {
                    string info = "Auftrag: " + _job.jobnumber + "<br/>";
                    info += "Prüfanweisung: " + ch.DisplayName.Replace("\n\n", "\n");
                    // The header text is cut to 400 characters, plus an ellipsis, before it is
                    // passed to the file browser.
                    if (info.Length > 400) info = info.Substring(0, 400) + "...";
                    await Navigation.PushAsync(new Page90FileBrowser(_data, "checkinstructions", _job.jobid.ToString(), ch.guid, "", "Dateien zur Arbeits-/Prüfanweisung", info));
                }
            }

		}
    }
}
