/*
 * Code-behind for the main window. It never creates its model: it reads a MainViewModel from
 * DataContext, and only once the window first renders does it hook the model's events and call
 * Start. Model events then drive the wait cursor, the devices label and grid refresh. Mouse and
 * key input anywhere in the window is reported back as user action. Closing disposes the model,
 * and the ShowDbm command swaps the signal column between dBm and percent templates.
 */
using System;
using ZalrevelConnectionLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;

namespace TelviFen
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        Cursor defaultCursor;

        public MainView()
        {
            InitializeComponent();
            AppTools.EnableHelp(this, helpImage, "TelviFen Help.swf");
            // Saved so the wait cursor can be undone back to whatever cursor the window had when
            // it was built.
            this.defaultCursor = this.Cursor;
            // Start is deferred to ContentRendered because App assigns DataContext only after this
            // constructor returns, so Model would still be null here.
            this.ContentRendered += Start;
        }

        public MainViewModel Model
        {
            get
            {
                // The as-cast yields null when DataContext is unset or of another type; OnClosing
                // and the input previews check for that, but Start does not.
                return this.DataContext as MainViewModel;
            }
        }

        void Start(object sender, EventArgs e)
        {
            // Defaults to true when the setting is absent, so the disclaimer shows unless it is
            // configured off.
            bool showMessage = Tools.GetAppSettingOrDefault<bool>("ApplicationShowStartupMessage", true);
            if (showMessage)
            {
                MessageWindow.ShowNonModal("disclaimer", Properties.Resources.ProgramName, Properties.Resources.Disclaimer);
            }

            MainViewModel model = Model;
            model.SetWaitCursorEvent += Model_SetWaitCursorEvent;
            model.PropertyChanged += Model_PropertyChanged;
            model.ResetNowEvent += Model_ResetNowEvent;
            // Each request opens a new non-modal NetworksView owned by this window, whose user
            // actions reach the model just like input on this window.
            model.NetworksWindowRequested += networks =>
            {
                NetworksView view = new NetworksView { DataContext = networks, Owner = this };
                view.UserAction += model.NotifyUserAction;
                view.Show();
            };
            // Called last, so every handler above is attached before the model can raise events.
            model.Start();
        }
  
        void Model_SetWaitCursorEvent(bool wait)
        {
            if (wait)
                this.Cursor = Cursors.Wait;
            else
                this.Cursor = defaultCursor;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            AppTools.CloseHelp();
            if (Model != null)
                Model.Dispose();

            base.OnClosing(e);
        }

        void Model_ResetNowEvent(object sender, EventArgs e)
        {
            // Falls back to generic text; the adapter-specific text returns on the next property
            // change that finds a selected adapter.
            devicesInNetworkLabel.Content = "Devices in network:";
        }

        void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // All of this work touches window controls and is handed to AppTools.Dispatch rather
            // than run inline.
            AppTools.Dispatch(() =>
            {
                //Grab the first network adapter in the list, if available, and make it current
                if (Model.SelectedAdapter == null && Model.AdapterList.Count > 0)
                    Model.SelectedAdapter = Model.AdapterList[0];

                //Update the label on the Dvices In Network list
                if (Model.SelectedAdapter != null)
                    devicesInNetworkLabel.Content = string.Format(Properties.Resources.DevicesInNetwork, Model.SelectedAdapter.Name);

                // Re-evaluates the grid's default view so that sorting or grouping reflects
                // changed item values, not just added or removed items.
                CollectionViewSource.GetDefaultView(this.CurrentNetworkDataGrid.ItemsSource).Refresh();

                Model.UpdateNetworksWindowIfAny();
            });
        }

        private void CurrentNetworkDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first selected item is used; a non-ListView sender, an empty selection or a
            // non-AdapterData item leaves the selection unchanged.
            ListView senderObj = sender as ListView;

            if (senderObj == null || senderObj.SelectedItems.Count == 0)
                return;

            AdapterData adapter = senderObj.SelectedItems[0] as AdapterData;
            if (adapter == null)
                return;
            Model.SelectedAdapter = adapter;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public ICommand ShowDbmCommand
        {
            get
            {
                // Each read returns a new RelayCommand, and its parameter is ignored.
                return new RelayCommand(p =>
                {
                    this.ShowDbmChanged();
                });
            }
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Preview events tunnel down before child controls see them, so every click counts as
            // user action even if a control marks the event handled.
            if (Model != null)
                Model.NotifyUserAction();

            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (Model != null)
                Model.NotifyUserAction();
            base.OnPreviewKeyDown(e);
        }

        private void ShowDbmChanged()
        {

            DataTemplate template;
            // Reads the current ShowDbm value; this method only applies it and does not toggle it.
            if (this.Model.ShowDbm)
            {
                template = (DataTemplate)this.FindResource("SignalDbmTemplate");
            }
            else
            {
                template = (DataTemplate)this.FindResource("SignalPercentTemplate");
            }

            GridViewColumnCollection columns = (this.CurrentNetworkDataGrid.View as GridView).Columns;
            foreach (GridViewColumn column in columns)
            {
                // The column is found by its HeaderStringFormat value "SignalStrength", used as a
                // marker, and only the first match is changed; with no match nothing changes.
                if (column.HeaderStringFormat == "SignalStrength")
                {
                    column.CellTemplate = template;
                    break;
                }
            }


        }

    }
}
