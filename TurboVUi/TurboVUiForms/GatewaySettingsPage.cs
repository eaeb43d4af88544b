/*
 * Shows the saved gateways as an editable list, with an ObservableCollection of GatewayItemModel
 * bound to the list view. LoadClientData rebuilds that collection from stored ClientData, joining
 * each gateway's IP and port into one Address string. Tapping an item or the add toolbar button
 * opens an EditGatewayPage on a copy of the model, and that page's AddItem, DeleteItem and
 * EditedItem events call back here. Each change is saved through SaveFromViewModel, which turns
 * the collection back into Gateway records and writes them with the stored user preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TurboVUiAppController;
using Xamarin.Forms.Internals;
using System.Collections.ObjectModel;
using Microsoft.AppCenter.Analytics;
using ValneTia.Common.HelperObjects;

namespace TurboVUiForms
{
	public class GatewaySettingsPage : UIContentPage
    {
        BetterListView<GatewayItemModel> gatewayListView;

        /// <summary>
        /// Bound directly as ItemsSource, so adds and removes appear in the list without
        /// reassigning it; LoadClientData fills it without saving.
        /// </summary>
        ObservableCollection<GatewayItemModel> uiGateway = new ObservableCollection<GatewayItemModel>();

        readonly TurboVUIClient client;

        public GatewaySettingsPage(TurboVUIClient client) : base()
        {
            if (client == null)
                throw new ArgumentNullException("client");

			Title = "Edit";
            Icon = "connections.png";
            this.client = client;

            NavigationPage.SetBackButtonTitle(this, "");

            // Setup iOS padding
            if (Device.RuntimePlatform == Device.iOS)
                this.Padding = new Thickness(10, 20, 10, 5);
            else
                this.Padding = new Thickness(10, 0, 10, 5);

            // The add button opens the editor on a blank model in New mode.
            ToolbarItems.Add(new ToolbarItem("", "add.png", addGatewayCallback));

            gatewayListView = new BetterListView<GatewayItemModel>()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                ItemsSource = uiGateway,
                SeparatorColor = UIConstants.ListViewSeparatorColor,
                ItemTemplate = new DataTemplate(() =>
                {
                    return new GatewayItemView();
                })
            };
            gatewayListView.ItemTapped += gatewayListView_ItemSelected;

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = gatewayListView
            };

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,                    
                Children = 
                { 
                    scrollView
                }
            };

            this.Content = layout;

            Appearing += delegate
            {
                gatewayListView.IsEnabled = true;
                App.CurrentPage = App.AppPage.EditGatewaysPage;
            };
        }

        void EditGatewayPage_EditedItem(EditGatewayPage obj)
        {
            SaveFromViewModel();
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Returns a snapshot list, so a caller iterating it is not affected by later adds or
        /// removes on the page.
        /// </summary>
        public IEnumerable<GatewayItemModel> GetGatewayModels()
        {
            return new List<GatewayItemModel>(uiGateway);
        }

        /// <summary>
        /// Stored data is read first so its UserPreferences are written back unchanged; only the
        /// gateway list is replaced.
        /// </summary>
        void SaveFromViewModel()
        {
            var preferences = client.ReadClientData().UserPreferences;
            var data = new ClientData( ViewModelToSaveData() , preferences);
            client.WriteClientData(data);
        }

        void editGatewayPage_AddItem(EditGatewayPage page, GatewayItemModel model)
        {
            // New models get the same delete hookup as loaded ones, so their own delete command
            // removes and saves them.
            model.GatewayDeleteCommand.OnExecute += delegate (GatewayItemModel obj) { this.DeleteItem(obj); };  
            uiGateway.Add(model);
            SaveFromViewModel();
        }

        void editGatewayPage_DeleteItem(EditGatewayPage page)
        {
            // Deletes by OriginalGateway, the item held in the collection, not the copy the editor
            // was bound to.
            this.DeleteItem(page.OriginalGateway);
        }

        void DeleteItem(GatewayItemModel gatewayItem)
        {
            // Saves only when the item was in the collection, so deleting an item that is not
            // there writes nothing.
            if (uiGateway.Remove(gatewayItem))
                SaveFromViewModel();
        }

        IEnumerable<Gateway> ViewModelToSaveData()
        {
            List<TurboVUiAppController.Gateway> dataGateways = new List<Gateway>();
            foreach (var g in uiGateway)
            {
                string address = "";
                int port = 0;
                // Addresses that parse as an IP go through the endpoint builder, ones that parse
                // as a DNS name are split at ':', and anything else is saved with an empty address
                // and port 0; for example "myhost:4000" gives address "myhost" and port 4000.
                if (IPDNSHelper.CanParseToIp(g.Address))
                {
                    var endpointBuilder = new DrabeLio.Core.ApplicationModels.Objects.DrabeLioEndpoint.Builder(g.Address);
                    address = endpointBuilder.Endpoint.Address ?? "";
                    port = endpointBuilder.Endpoint.Port;
                }
                else if (IPDNSHelper.CanParseToDNS(g.Address))
                {
                    var parts = IPDNSHelper.GetDNSAndPort(g.Address).Split(':');
                    address = parts[0];
                    // A non-numeric port text leaves port at 0.
                    int.TryParse(parts[1], out port);
                }

                var gw = new Gateway(g.Alias, address, port, g.Username, g.Password, g.GatewayVersion, g.RadioVersion, g.LastConnected);
                dataGateways.Add(gw);
            }
            return dataGateways;
        }

        void gatewayListView_ItemSelected(object sender, ItemTappedEventArgs e)
        {
            // The tapped item itself is passed on; editGateway makes the copy.
            var gateway = (GatewayItemModel)e.Item;
            this.editGateway(gateway, EditGatewayPage.EditMode.Edit);
        }

        public void LoadClientData(ClientData clientData)
        {
            // Clearing first makes a reload replace the list instead of appending to it.
            uiGateway.Clear();

            // Load gateway data for UI
            foreach (var gw in clientData.Gateways.Select(s => { return new GatewayItemModel(s.Alias, s.IP + ":" + s.Port.ToString(), s.Username, s.Password, s.GWVersion, s.RadioVersion, s.LastConnected.ToLocalTime()); } ))
            {
                // The handler captures this gw, so an item's delete command removes that same item
                // and saves.
                gw.GatewayDeleteCommand.OnExecute += delegate { this.DeleteItem(gw); };
                uiGateway.Add(gw);
            }
        }

        void editGateway(GatewayItemModel model, EditGatewayPage.EditMode editMode)
        {
            // Lets make a copy of the model in case the user just cancels back
            var modelCopy = new GatewayItemModel(model.Alias, model.Address, model.Username, model.Password, model.GatewayVersion, model.RadioVersion, model.LastConnected);
            
            // A new editor, with new event subscriptions, is made for every tap or add.
            EditGatewayPage page = new EditGatewayPage(uiGateway);
            page.DeleteItem += new Action<EditGatewayPage>(editGatewayPage_DeleteItem);
            page.AddItem += new Action<EditGatewayPage, GatewayItemModel>(editGatewayPage_AddItem);

            page.EditedItem += EditGatewayPage_EditedItem;

            // Binding to the copy leaves the listed item untouched while the user edits;
            // OriginalGateway keeps the real item for deletion.
            page.BindingContext = modelCopy;
            page.OriginalGateway = model;
            page.GatewayEditMode = editMode;
           
            PushAsync(page); 
        }

        void addGatewayCallback()
        {
            var gw = new GatewayItemModel();
            this.editGateway(gw, EditGatewayPage.EditMode.New);
        }
    }
}
