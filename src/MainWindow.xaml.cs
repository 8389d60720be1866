/*
 * A window that converts log record sequence report files into plain text files. The constructor
 * points both folders at one default under local application data and shows how many .txt files
 * the source folder holds. The conversion handler lets the user pick files. It reads every record
 * of each file and writes the non-empty ones, one per line, to a "_conv_" copy in the destination
 * folder, counting the files it converted and the files it could not read. The two folder buttons
 * use GetFolder and then push the new path to their bound text boxes.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

using Microsoft.Win32;

using System.IO;
using System.IO.Log;

namespace ReportConverter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // Setting the window as its own DataContext lets the XAML bindings on the folder text
            // boxes read SourceFolder and DestinationFolder.
            DataContext = this;
            SourceFolder = DestinationFolder = 
                 Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\EventIDE\Reports";
            // When the default folder does not exist, the count shows 0 instead of calling
            // GetFiles on a missing path.
            tFileCount.Text = (Directory.Exists(SourceFolder) ? 
                 Directory.GetFiles(SourceFolder, "*.txt", SearchOption.TopDirectoryOnly).Length : 0) + 
                 " data reports are found in the selected folder";
        }

        public String SourceFolder { set; get; }
        public String DestinationFolder { set; get; }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.InitialDirectory = SourceFolder;
            fileDialog.Filter = "EventIDE Report files (*.txt)|*.txt|All files (*.*)|*.*";
            fileDialog.Title = "Select the data report files for conversion...";
            fileDialog.Multiselect = true;

            // Conversion runs only when the user confirms the dialog; cancelling changes nothing.
            if ((bool)fileDialog.ShowDialog())
            {
                // The button stays disabled during the loop so DoEvents cannot start a second
                // conversion.
                BStart.IsEnabled = false;
                String[] FileNames = fileDialog.FileNames;
                int total = 0, failed = 0;
                for (int i =0; i < FileNames.Length; i++)
                {
                    IRecordSequence recordsequence = null;
                    FileStream fs = null;
                    try {
                        // Opening a file as a record sequence throws for files not in that log
                        // format, so those land in the catch block and are counted as failed.
                        recordsequence = new FileRecordSequence(FileNames[i], FileAccess.Read);
                        Directory.CreateDirectory(DestinationFolder);
                        // Example: "a.txt" becomes "a_conv_.txt" in the destination folder, and
                        // FileMode.Create overwrites any earlier output.
                        fs = new FileStream(DestinationFolder +
                              @"\" + System.IO.Path.GetFileNameWithoutExtension(FileNames[i]) + "_conv_.txt", FileMode.Create);
                        byte[] CR = System.Text.Encoding.UTF8.GetBytes(Environment.NewLine);
                        // Starting at BaseSequenceNumber with Next walks every record in order
                        // from the first.
                        foreach (var record in recordsequence.ReadLogRecords(recordsequence.BaseSequenceNumber, 
                              LogRecordEnumeratorType.Next))
                        {
                            var bytearray = new byte[record.Data.Length];
                            record.Data.Read(bytearray, 0, (int)record.Data.Length);
                            // Records that decode to an empty string are skipped, so the output
                            // has no blank lines for them.
                            if (!String.IsNullOrEmpty(System.Text.Encoding.UTF8.GetString(bytearray)))
                            {
                                fs.Write(bytearray, 0, bytearray.Length);
                                fs.Write(CR, 0, CR.Length);
                            }
                        }
                        fs.Close();
                        fs.Dispose();
                        recordsequence.Dispose();
                        total++;
                    }
                    catch (Exception) {
                        failed++;
                        // The partly written output file is deleted, so a failed input leaves no
                        // output behind.
                        if (fs != null) { fs.Dispose(); File.Delete(fs.Name); }
                        if (recordsequence != null) recordsequence.Dispose();
                    }
                    BStart.Content = total + " converting, please wait...";
                    // The loop runs on the UI thread, so pending window messages are processed
                    // here to let the updated button text show.
                    System.Windows.Forms.Application.DoEvents();
                }
                BStart.Content = "Start";
                BStart.IsEnabled = true;

                System.Windows.Forms.Application.DoEvents();
                MessageBox.Show(total + " files are converted. " + failed + " files are not recorgnized and skipped.");

            }
        }


        private void bSetSourceFolder_Click(object sender, RoutedEventArgs e)
        {
            String Folder = GetFolder(SourceFolder);
            if (Folder != null) {
                SourceFolder = Folder;
                // The properties raise no change notification, so the binding target is refreshed
                // by hand.
                BindingExpression be = System.Windows.Data.BindingOperations.GetBindingExpression(tbSource, TextBox.TextProperty);
                be.UpdateTarget();
                tFileCount.Text = Directory.GetFiles(SourceFolder, "*.txt", SearchOption.TopDirectoryOnly).Length + 
                     " data reports are found in the selected folder";
            }
        }

        private void bSetDestinationFolder_Click(object sender, RoutedEventArgs e)
        {
            String Folder = GetFolder(DestinationFolder);
            if (Folder != null) {
                DestinationFolder = Folder;
                BindingExpression be = System.Windows.Data.BindingOperations.GetBindingExpression(tbDestination, TextBox.TextProperty);
                be.UpdateTarget();
            }
        }

        /// <summary>
        /// Returns the chosen path, or null if the dialog is cancelled; browsing starts at
        /// RootFolder.
        /// </summary>
        private String GetFolder(String RootFolder)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = RootFolder;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return (dlg.SelectedPath);
            }
            return (null);
        }
    }
}
