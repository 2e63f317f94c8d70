/*
 * Builds one screen, reused for four modes, that lists the projects storage folder and lets the
 * user check files out, check them in, import a picked file into a folder, or delete a file.
 * Prepare creates the heading, the add button and the list once, and Show then attaches them to
 * the main activity's root layout, stores the mode in OperationalData.CheckoutModeCheckout and
 * fills the list. RefreshFilesList and OnListItemClick both read that stored mode, so Prepare must
 * run before Show, and Show before any tap is handled. Taps on folders set CurrentFolderInfo and
 * reload the list, while taps on files call DocumentHandler and then re-read the folder on screen.
 * In mode 2, PickFile stores a source file, and AddFileClicked copies it into the folder the user
 * opened.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using static de.norrilin.welsalor.Konfiguration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;

namespace de.norrilin.welsalor
{
    public class CCheckout : Activity
    {
        /// <summary>
        /// Heading whose text Show sets per mode; IsPrepared tests only whether this view exists.
        /// </summary>
        TextView pUeberschriftText;
        RelativeLayout.LayoutParams UeberschriftTextParams;

        /// <summary>
        /// Container that holds the plus image and its caption; Show adds it to the root layout
        /// only in mode 2.
        /// </summary>
        private RelativeLayout AddFileButtonLayout;
        private RelativeLayout.LayoutParams AddFileButtonLayoutParams;

        private ListView FileView;
        private RelativeLayout.LayoutParams FileViewParams;
        /// <summary>
        /// Holds the rows shown in FileView; RefreshFilesList replaces its whole content on each
        /// reload.
        /// </summary>
        private FileListAdapter _adapter;
        private DirectoryInfo _directory;
        /// <summary>
        /// Supplies an optional first row for the folder being listed, added only when it reports
        /// Exists after SetCurrentDir.
        /// </summary>
        private FileSystemInfoBack BaseDir;
        /// <summary>
        /// Folder the user opened by tapping a row; it is null while the projects root is shown,
        /// and both the refresh after an action and AddFileClicked use it.
        /// </summary>
        FileSystemInfo CurrentFolderInfo;

        /// <summary>
        /// Source path and name of the file chosen in PickFile; Show clears both to empty strings
        /// before each pick in mode 2.
        /// </summary>
        private string AddFileSourceFullPath;
        private string AddFileSourceFileName;

        public CCheckout()
        {
            
        }

        /// <summary>
        /// Builds the views once on the main activity's context. Sizes are percentages of the
        /// screen, so the layout keeps its proportions on any display.
        /// </summary>
        public void Prepare( )
        {
            pUeberschriftText = new TextView(OperationalData.pMainActivity);
            if (pUeberschriftText != null)
            {
                pUeberschriftText.Text = OperationalData.Sprache.Button_Checkout;
                pUeberschriftText.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                pUeberschriftText.SetTextColor(Android.Graphics.Color.ParseColor("#ffaa00"));
                // Text size is 4 % of the screen height in pixels: a 2000 px high screen gives 80
                // px, and integer division drops any fraction.
                pUeberschriftText.SetTextSize(Android.Util.ComplexUnitType.Px, OperationalData.ScreenHeight * 4 / 100);
                UeberschriftTextParams = new RelativeLayout.LayoutParams(
                      ViewGroup.LayoutParams.WrapContent,
                      ViewGroup.LayoutParams.WrapContent);
                UeberschriftTextParams.AddRule(LayoutRules.CenterHorizontal);
                // The top margin is 3 % of the height, which is 60 px on a 2000 px screen.
                int MarginOben = (OperationalData.ScreenHeight * 3) / 100;
                UeberschriftTextParams.SetMargins(0, MarginOben, 0, 0);

            }

            var AddFileButton = new ImageButton(OperationalData.pMainActivity);
            var AddFileText = new TextView(OperationalData.pMainActivity);
            if (AddFileButton != null && AddFileText != null)
            {
                // Click and long click both start the import, so either gesture reaches
                // AddFileClicked.
                AddFileButton.Click += (e, i) =>
                {
                    AddFileClicked();
                };
                AddFileButton.LongClick += (e, i) =>
                {
                    AddFileClicked();
                };
                AddFileButton.SetImageResource(Resource.Drawable.plus_128);
                AddFileButton.Background = null;
                RelativeLayout.LayoutParams AddFileButtonParams = new RelativeLayout.LayoutParams(
                      ViewGroup.LayoutParams.WrapContent,
                      ViewGroup.LayoutParams.WrapContent);
                AddFileButtonParams.AddRule(LayoutRules.CenterHorizontal);
                AddFileButtonParams.AddRule(LayoutRules.CenterVertical);
                AddFileText.Text = OperationalData.Sprache.Button_Add;
                AddFileText.SetTextColor(Android.Graphics.Color.ParseColor("#FF0000"));
                RelativeLayout.LayoutParams AddFileTextParams = new RelativeLayout.LayoutParams(
                      ViewGroup.LayoutParams.WrapContent,
                      ViewGroup.LayoutParams.WrapContent);
                AddFileTextParams.AddRule(LayoutRules.CenterHorizontal);
                AddFileTextParams.AddRule(LayoutRules.CenterVertical);
                // The inner layout fills its parent, so the button and its caption, both centred,
                // lie on top of each other.
                AddFileButtonLayout = new RelativeLayout(OperationalData.pMainActivity)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(
                    ViewGroup.LayoutParams.FillParent,
                    ViewGroup.LayoutParams.FillParent)
                };

                AddFileButtonLayout.AddView(AddFileButton, AddFileButtonParams);
                AddFileButtonLayout.AddView(AddFileText, AddFileTextParams);
                AddFileButtonLayoutParams = new RelativeLayout.LayoutParams(
                      ViewGroup.LayoutParams.WrapContent,
                      ViewGroup.LayoutParams.WrapContent);
                AddFileButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                AddFileButtonLayoutParams.SetMargins(0, 0, 0, 0);

            }

            FileView = new ListView(OperationalData.pMainActivity);
            if (FileView != null)
            {

                // The adapter starts empty; rows appear only after RefreshFilesList runs from Show
                // or PickFile.
                _adapter = new FileListAdapter(OperationalData.pMainActivity, new FileSystemInfo[] { });
                BaseDir = new FileSystemInfoBack(OperationalData.StorageDirectoryProjects);

                FileView.Adapter = _adapter;
                // A row tap passes only the position, and OnListItemClick looks up the entry in
                // the adapter.
                FileView.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
                {
                    OnListItemClick(e.Position);
                };

                FileViewParams = new RelativeLayout.LayoutParams(
                      ViewGroup.LayoutParams.WrapContent,
                      ViewGroup.LayoutParams.WrapContent);
                FileViewParams.AddRule(LayoutRules.CenterHorizontal);
                // The list starts 15 % down, below the heading, with 3 % side margins: on a
                // 2000×1080 px screen that is 300 px at the top and 3240/100 = 32 px on each side.
                int MarginOben = (OperationalData.ScreenHeight * 15) / 100;
                int MarginSeite = (OperationalData.ScreenWidth * 3) / 100;
                FileViewParams.SetMargins(MarginSeite, MarginOben, MarginSeite, 0);
            }
        }

        /// <summary>
        /// Reports whether Prepare has run, judged by the heading alone.
        /// </summary>
        public bool IsPrepared()
        {
            if ( pUeberschriftText != null )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks DocumentHandler to check the file in and reports the result as the title of a
        /// dialog; the label comes from Sprache and differs for success and failure.
        /// </summary>
        private void Checkin( string Fullname, string Filename)
        {

            string Text = "";

            if (OperationalData.DocumentHandler.Checkin(Fullname, Filename))
            {
                // The :s specifier has no effect on string arguments, so a label L and a file
                // a.pdf give "L: a.pdf".
                Text = string.Format("{0:s}: {1:s}", OperationalData.Sprache.Common_FileCheckedIn, Filename);
            }
            else
            {
                Text = string.Format("{0:s}: {1:s}", OperationalData.Sprache.Error_FileCheckin, Filename);
            }

            // RunOnUiThread builds the dialog on the UI thread even when this method runs on
            // another thread; its OK button only closes it.
            RunOnUiThread(() =>
            {
                var alert = new Android.App.AlertDialog.Builder(OperationalData.pMainActivity);
                alert.SetTitle(Text);
                alert.SetPositiveButton(OperationalData.Sprache.Button_OK, (see, ess) =>
                {
                });
                alert.Show();
            });

        }

        /// <summary>
        /// Checks the file out through DocumentHandler.Checkout, whose boolean result picks the
        /// success or error label for the same kind of one-button dialog as Checkin.
        /// </summary>
        private void Checkout(string Fullname, string Filename)
        {

            string Text = "";

            if (OperationalData.DocumentHandler.Checkout(Fullname, Filename))
            {
                Text = string.Format("{0:s}: {1:s}", OperationalData.Sprache.Common_FileCheckedOut, Filename);
            }
            else
            {
                Text = string.Format("{0:s}: {1:s}", OperationalData.Sprache.Error_FileCheckout, Filename);
            }

            RunOnUiThread(() =>
            {
                var alert = new Android.App.AlertDialog.Builder(OperationalData.pMainActivity);
                alert.SetTitle(Text);
                alert.SetPositiveButton(OperationalData.Sprache.Button_OK, (see, ess) =>
                {
                });
                alert.Show();
            });

        }

        /// <summary>
        /// Deletes the file on disk, then deletes DocumentHandler's record only when
        /// DocumentHandler reports the path as checked out. File.Delete raises no error for a file
        /// that is already gone, so the handler step still runs in that case.
        /// </summary>
        private void Delete(string Fullname, string Filename)
        {
            System.IO.File.Delete(Fullname);
            if (OperationalData.DocumentHandler.GetFileAlreadyCheckedOut(Fullname))
            {
                OperationalData.DocumentHandler.Delete(Fullname, Filename);
            }
        }

        /// <summary>
        /// Acts on a row tap according to the stored mode. In modes 0, 1 and 3, a tap on a file
        /// checks it out, checks it in or deletes it, and a tap on a folder opens it. In mode 2
        /// only folders react, so the user can choose the target folder for an import.
        /// </summary>
        private void OnListItemClick(int position)
        {
            var file = _adapter.GetItem(position);

            if (OperationalData.CheckoutModeCheckout == 0 || OperationalData.CheckoutModeCheckout == 1 || OperationalData.CheckoutModeCheckout == 3)
            {
                if (file.IsFile())
                {

                    if (OperationalData.CheckoutModeCheckout == 0)
                    {

                        // A file that is already checked out needs confirmation before it is
                        // checked out again; OK runs the checkout and the refresh, and Cancel does
                        // nothing.
                        if (OperationalData.DocumentHandler.GetFileAlreadyCheckedOut(file.FullName))
                        {
                            var alert = new Android.App.AlertDialog.Builder(OperationalData.pMainActivity);
                            alert.SetTitle(OperationalData.Sprache.Common_FileCheckedOutAskOverride);
                            alert.SetPositiveButton(OperationalData.Sprache.Button_OK, (see, ess) =>
                            {
                                Checkout(file.FullName, file.Name);
                                // After the action, the folder on screen is read again; with no
                                // folder opened, the projects root is used, which is where Show
                                // started.
                                RefreshFilesList(CurrentFolderInfo?.FullName ?? OperationalData.StorageDirectoryProjects);
                            });
                            alert.SetNegativeButton(OperationalData.Sprache.Button_Cancel, (see, ess) =>
                            {
                            });
                            alert.Show();
                        }
                        else
                        {
                            Checkout(file.FullName, file.Name);
                            RefreshFilesList(CurrentFolderInfo?.FullName ?? OperationalData.StorageDirectoryProjects);
                        }
                    }

                    if (OperationalData.CheckoutModeCheckout == 1)
                    {
                        // Check-in goes ahead only for files that DocumentHandler reports as
                        // checked out; other files get an error dialog and no refresh.
                        if (OperationalData.DocumentHandler.GetFileAlreadyCheckedOut(file.FullName))
                        {
                            Checkin(file.FullName, file.Name);
                            RefreshFilesList(CurrentFolderInfo?.FullName ?? OperationalData.StorageDirectoryProjects);
                        }
                        else
                        {
                            var alert = new Android.App.AlertDialog.Builder(OperationalData.pMainActivity);
                            alert.SetTitle(OperationalData.Sprache.Error_FileNotCheckedout);
                            alert.SetPositiveButton(OperationalData.Sprache.Button_OK, (see, ess) =>
                            {
                            });
                            alert.Show();
                        }
                    }

                    if (OperationalData.CheckoutModeCheckout == 3)
                    {
                        // In delete mode each file tap asks first; only OK deletes the file and
                        // reloads the list.
                        var alert = new Android.App.AlertDialog.Builder(OperationalData.pMainActivity);
                        alert.SetTitle(OperationalData.Sprache.Common_FileAskDelete);
                        alert.SetPositiveButton(OperationalData.Sprache.Button_OK, (see, ess) =>
                        {
                            Delete(file.FullName, file.Name);
                            RefreshFilesList(CurrentFolderInfo?.FullName ?? OperationalData.StorageDirectoryProjects);
                        });
                        alert.SetNegativeButton(OperationalData.Sprache.Button_Cancel, (see, ess) =>
                        {
                        });
                        alert.Show();
                    }
                }
                else
                {
                    // Opening a folder records it, so later refreshes and AddFileClicked use it,
                    // and then its contents are listed.
                    CurrentFolderInfo = new DirectoryInfo(file.FullName);
                    RefreshFilesList(file.FullName);
                }
            }

            if (OperationalData.CheckoutModeCheckout == 2)
            {
                // File rows do nothing in mode 2; only taps on folders move to another folder.
                if (!file.IsFile())
                {
                    CurrentFolderInfo = new DirectoryInfo(file.FullName);
                    RefreshFilesList(file.FullName);
                }
            }

        }

        /// <summary>
        /// Rebuilds the rows for one folder. The BaseDir entry comes first when it exists, followed
        /// by the visible entries: every visible entry in modes 0, 1 and 3, and only folders in
        /// mode 2.
        /// </summary>
        public void RefreshFilesList(string directory)
        {

            IList<FileSystemInfo> directoryContents = new List<FileSystemInfo>();
            var dir = new DirectoryInfo(directory);
            // Any exception, such as a missing or unreadable folder, returns before the adapter is
            // touched, so the previous rows stay on screen.
            try
            {
                BaseDir.SetCurrentDir(directory);
                if ( BaseDir.Exists )
                {
                    directoryContents.Add(BaseDir.GetBaseDir());
                }

                foreach (var item in dir.GetFileSystemInfos().Where(item => item.IsVisible()))
                {

                    if (OperationalData.CheckoutModeCheckout == 0 || OperationalData.CheckoutModeCheckout == 1 || OperationalData.CheckoutModeCheckout == 3)
                    {
                        directoryContents.Add(item);
                    }

                    if (OperationalData.CheckoutModeCheckout == 2)
                    {
                        if (item.IsDirectory())
                        {
                            directoryContents.Add(item);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                exc.ToString();
                return;
            }

            // Rows are swapped only after the whole folder has been read, so a failed read never
            // leaves a partial list.
            _directory = dir;
            _adapter.AddDirectoryContents(directoryContents);
            FileView.RefreshDrawableState();
        }

        /// <summary>
        /// Show starts the pick without waiting for it, and the rest of this method runs when the
        /// picker returns. A cancelled pick yields null, so the source fields stay empty as Show
        /// left them.
        /// </summary>
        async void PickFile()
        {
            // Nothing awaits this async void method, so its exceptions are caught here rather than
            // left to escape.
            try
            {
                var file = await FilePicker.PickAsync(new PickOptions());

                if (file != null)
                {
                    AddFileSourceFullPath = file.FullPath;
                    AddFileSourceFileName = file.FileName;
                    // After a pick, the list shows the projects root so the user can move into the
                    // target folder.
                    RefreshFilesList(OperationalData.StorageDirectoryProjects);
                }
            }
            catch (Exception exc)
            {
                exc.ToString();
            }
        }

        /// <summary>
        /// Copies the picked file into the folder that is open. The name is built as the folder
        /// plus "/" plus the picked name. File.Copy does not overwrite, so an existing target (or
        /// no picked file) throws, and then nothing is imported and the screen stays.
        /// </summary>
        private void AddFileClicked()
        {
            string SourceFilename = AddFileSourceFullPath;
            // With no folder opened, CurrentFolderInfo is null and the folder part formats as
            // empty, giving "/a.pdf"; inside /p/A the result is "/p/A/a.pdf".
            string DestinationFilename = string.Format("{0:s}/{1:s}", CurrentFolderInfo?.FullName, AddFileSourceFileName);

            try
            {
                System.IO.File.Copy(SourceFilename, DestinationFilename);
            }
            catch (Exception exc)
            {
                exc.ToString();
                return;
            }

            var alert = new Android.App.AlertDialog.Builder(OperationalData.pMainActivity);
            alert.SetTitle(OperationalData.Sprache.Common_FileImported);
            alert.SetPositiveButton(OperationalData.Sprache.Button_OK, (see, ess) =>
            {
            });
            alert.Show();

            // A successful copy shows the dialog and then returns to the main view.
            ButtonZurueckClicked();

        }

        /// <summary>
        /// Rebuilds the main activity's root layout for the given mode: the heading text chosen per
        /// mode, the add button only in mode 2, and then the list.
        /// </summary>
        public void Show(int Mode)
        {

            // Stores the screen number and the mode in OperationalData, where RefreshFilesList and
            // OnListItemClick read the mode.
            OperationalData.MenuSeite = 7;
            OperationalData.CheckoutModeCheckout = Mode;
            // Each mode starts at the projects root, so no folder of an earlier visit is open.
            CurrentFolderInfo = null;
            OperationalData.pMainActivity.SetContentView(Resource.Layout.flist);

            OperationalData.pRootLayout.SetBackgroundResource(0);
            // The heading and the list are reused on every call, and Android adds a view only
            // while it has no parent, so the layouts are emptied first.
            OperationalData.pRootLayout.RemoveAllViews();
            OperationalData.pButtonLayout.RemoveAllViews();

            OperationalData.pRootLayout.AddView(pUeberschriftText, UeberschriftTextParams);
            if (Mode == 0)
            {
                pUeberschriftText.Text = OperationalData.Sprache.Button_Checkout;
            }
            if (Mode == 1)
            {
                pUeberschriftText.Text = OperationalData.Sprache.Button_Checkin;
            }
            if (Mode == 2)
            {
                pUeberschriftText.Text = OperationalData.Sprache.Button_Add;
                OperationalData.pRootLayout.AddView(AddFileButtonLayout, AddFileButtonLayoutParams);
            }
            if (Mode == 3)
            {
                pUeberschriftText.Text = OperationalData.Sprache.Button_Delete;
            }

            OperationalData.pRootLayout.AddView(FileView, FileViewParams);
            OperationalData.pMainActivity.SetContentView(OperationalData.pRootLayout);

            OperationalData.pRootLayout.SetBackgroundResource(Resource.Drawable.hintergrund);

            if (Mode == 0 || Mode == 1 || Mode == 3)
            {
                // Modes 0, 1 and 3 list the projects root at once, while mode 2 leaves the list to
                // PickFile, which fills it after a pick.
                RefreshFilesList(OperationalData.StorageDirectoryProjects);
            }

            if (Mode == 2)
            {
                // Clearing the source first means a cancelled pick leaves nothing for
                // AddFileClicked to copy.
                AddFileSourceFullPath = "";
                AddFileSourceFileName = "";
                this.PickFile();
            }

        }

        /// <summary>
        /// Hands the screen back to the main activity's main view; AddFileClicked calls this after
        /// an import.
        /// </summary>
        public void ButtonZurueckClicked()
        {
            OperationalData.pMainActivity.ShowMain(true);
        }

    }

}
