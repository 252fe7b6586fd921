/*
 * Window code that lets the user sort the networks list by clicking column headers, switch the
 * signal column between dBm and percent display, and report any mouse or key press through the
 * UserAction event. The view model is taken from the DataContext. Sorting works on the default
 * collection view of the list's items. The last clicked header and its direction are kept in two
 * fields, so repeated clicks on one header toggle the order.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using ZalrevelConnectionLib;

namespace TelviFen
{
	/// <summary>
	/// Interaction logic for NetworksView.xaml
	/// </summary>
	public partial class NetworksView : Window
	{
		public NetworksViewModel Manager
		{
			get
			{
				return this.DataContext as NetworksViewModel;
			}
		}

		public NetworksView()
		{
			InitializeComponent();

			AppTools.EnableHelp(this, helpImage, "TelviFen Help.swf", "Networks");
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
		}

		/// <summary>
		/// Remembered between clicks so that a second click on the same header reverses the order
		/// and the previous header's arrow can be cleared.
		/// </summary>
		GridViewColumnHeader lastHeaderClicked = null;
		ListSortDirection lastDirection = ListSortDirection.Ascending;

		void Sort(string sortBy, ListSortDirection direction)
		{
			// Clearing first keeps a single sort key, so each click replaces the earlier sort
			// instead of adding to it.
			ICollectionView dataView = CollectionViewSource.GetDefaultView(lv.ItemsSource);

			dataView.SortDescriptions.Clear();
			SortDescription sd = new SortDescription(sortBy, direction);
			dataView.SortDescriptions.Add(sd);
			dataView.Refresh();
		}

		void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
		{
			GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
			if (headerClicked != null)
			{
				// Clicks on the padding header past the last column are ignored.
				if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
				{
					ListSortDirection direction;
					if (headerClicked != lastHeaderClicked)
					{
						direction = ListSortDirection.Ascending;
					}
					else
					{
						if (lastDirection == ListSortDirection.Ascending)
						{
							direction = ListSortDirection.Descending;
						}
						else
						{
							direction = ListSortDirection.Ascending;
						}
					}

					// Columns that use a cell template have no DisplayMemberBinding, so their
					// HeaderStringFormat serves as the property name to sort by. Otherwise the
					// binding path is used.
					string header = "";
					if (headerClicked.Column.DisplayMemberBinding == null)
					{
						header = headerClicked.Column.HeaderStringFormat;
					}
					else
					{
						header = (headerClicked.Column.DisplayMemberBinding as Binding).Path.Path;
					}

					Sort(header, direction);

					if (direction == ListSortDirection.Ascending)
					{
						headerClicked.Column.HeaderTemplate =
						  Resources["HeaderTemplateArrowUp"] as DataTemplate;
					}
					else
					{
						headerClicked.Column.HeaderTemplate =
						  Resources["HeaderTemplateArrowDown"] as DataTemplate;
					}

					// Remove arrow from previously sorted header.
					if (lastHeaderClicked != null && lastHeaderClicked != headerClicked)
					{
						lastHeaderClicked.Column.HeaderTemplate = null;
					}

					lastHeaderClicked = headerClicked;
					lastDirection = direction;
				}
			}
		}

		/// <summary>
		/// An event that client applications can use to detect user actions.
		/// </summary>
		public event Action UserAction;

		/// <summary>
		/// Raised in the preview phase, before base handling, so a press anywhere in the window
		/// counts even when a child control handles it.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			Action action = UserAction;
			if (action != null)
			{
				action();
			}
			base.OnPreviewMouseDown(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			Action action = UserAction;
			if (action != null)
			{
				action();
			}
			base.OnPreviewKeyDown(e);
		}

		private void ShowDbm_Checked(object sender, RoutedEventArgs e)
		{
			DataTemplate t;

			if (Manager.ShowDbm)
			{
				t = (DataTemplate)this.FindResource("SignalDbmTemplate");
			}
			else
			{
				t = (DataTemplate)this.FindResource("SignalPercentTemplate");
			}

			GridViewColumnCollection collection = ((GridView)lv.View).Columns;
			foreach (GridViewColumn col in collection)
			{
				// Only the first column whose HeaderStringFormat matches gets the new template.
				// The dBm or percent choice follows Manager.ShowDbm at the time of the click.
				if (col.HeaderStringFormat == "SignalStrengthDBM")
				{
					col.CellTemplate = t;
					break;
				}
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
