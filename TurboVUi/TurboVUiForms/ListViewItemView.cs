/*
 * Builds a list row as a three-column grid: an icon cell showing either an image or a spinning
 * activity indicator, a text cell with title and time above the detail, and a context-menu button
 * on the right. The constructor creates the child views through the Get helpers, then binds them
 * to the binding context, which must be a ListViewItemModel. IconMode decides whether the image or
 * the indicator is shown.
 */
using System;
using Xamarin.Forms;

namespace TurboVUiForms
{
    public class ListViewItemView : Grid
    {

		/// <summary>
		/// Bindable form of IconMode: it defaults to Icon, flows one way from the source, and each
		/// change is copied into the IconMode setter so the icon cell updates.
		/// </summary>
		public static readonly BindableProperty ImageLabelIconModeProperty = BindableProperty.Create<ListViewItemView,ImageLabelIconMode>(p => p.IconMode, ImageLabelIconMode.Icon,BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => (bindable as ListViewItemView).IconMode=newValue);
        ImageLabelIconMode iconMode;
        Button contextButton;
        
		public CPLabel Title { get; private set; }
		public CPLabel Time { get; private set; }
        public Xamarin.Forms.Image Image { get; private set; }
        public CPLabel Detail { get; private set; }
		public ActivityIndicator AI { get; private set; }

        public ListViewItemView() : base()
        {
			
			// Fixed row height of 40, the same as the width of the icon column.
			HeightRequest = 40;

            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // Columns: a 40-unit icon cell, a star column that takes the remaining width for text,
            // and an auto column sized to the context button.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            // The Get helpers assign Image, AI, Title, Time, Detail and contextButton, so they
            // must run before the bindings and the IconMode call below touch those views.
            Children.Add(GetIconStack(), 0, 0);
            Children.Add(GetLines(), 1, 0);
            Children.Add(GetContextButton(), 2, 0);
			Padding = new Thickness(10, 0, 0, 0);
			HorizontalOptions = LayoutOptions.Center;
			VerticalOptions = LayoutOptions.Center;

            // Applied once here so the indicator starts hidden and stopped before any binding sets
            // a mode.
            IconMode = ImageLabelIconMode.Icon; 
            
            Title.SetBinding(Label.TextProperty, "Title");
            Title.SetBinding(Label.TextColorProperty, "TitleColor");
            Time.SetBinding(Label.TextProperty, "Time");
            Time.SetBinding(Label.TextColorProperty, "TimeColor");
            Detail.SetBinding(Label.TextProperty, "Detail");
            Detail.SetBinding(Label.TextColorProperty, "DetailColor");
            Image.SetBinding(Xamarin.Forms.Image.SourceProperty, "ImageSource");
            // Its change callback forwards the bound value into IconMode.
            this.SetBinding(ImageLabelIconModeProperty, "IconMode");
            this.SetBinding(ListViewItemView.BackgroundColorProperty, "BackgroundColor");
            contextButton.SetBinding(ListViewItemView.IsVisibleProperty, "IsContextMenuIconVisible");
            // The command is set by hand on each context change rather than bound; a null context
            // clears it, so a reused row keeps no earlier command.
            BindingContextChanged += (object sender, EventArgs e) =>
            {
                if (BindingContext != null)
                {
                    // Precondition: the context is a ListViewItemModel, since m is used without a
                    // check.
                    var m = (this.BindingContext as ListViewItemModel);
                    contextButton.Command = m.ContextMenuClickCommand;
                }
                else
                    contextButton.Command = null;
            };

        }

        private Button GetContextButton()
        {
            this.contextButton = new Button()
            {
                Image="contextmenu.png"
            };
            // iOS gets a 40-unit button, other platforms 50.
            if (Device.RuntimePlatform == "iOS")
                contextButton.WidthRequest = 40;
            else
                contextButton.WidthRequest = 50;
            contextButton.HorizontalOptions = LayoutOptions.End;
            contextButton.VerticalOptions = LayoutOptions.FillAndExpand;
            contextButton.BackgroundColor = Color.Transparent;
            return contextButton;
        }

        StackLayout GetIconStack()
        {
            // The indicator is fixed at 30 by 30 and sits beside the image in a zero-spacing
            // horizontal stack; IconMode keeps only one of the two visible.
            AI = new ActivityIndicator() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };  AI.WidthRequest = 30; AI.HeightRequest = 30; 
            Image = new Xamarin.Forms.Image() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect= Aspect.AspectFill };
            StackLayout sl = new StackLayout{ HorizontalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            sl.Children.Add(Image);
            sl.Children.Add(AI);
            sl.Spacing = 0;
            return sl;
        }

        View GetLines()
        {
            StackLayout sl = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(0, 0, 0, 0), 
                Spacing = 0
            };
            sl.Children.Add(GetTopLine());
            sl.Children.Add(GetBottomLine());
            return sl;
        }

        View GetTopLine()
        {
            
			// Title expands into the leftover width, which pushes Time to the right end of the
			// line.
			Title = new CPLabel()
			{
				XAlign = TextAlignment.Start,
				YAlign = TextAlignment.Center,                 
				HorizontalOptions = LayoutOptions.StartAndExpand,                   
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Medium)
            };
            Time = new CPLabel()
			{
				XAlign = TextAlignment.End,
				YAlign = TextAlignment.Center,                 
				HorizontalOptions = LayoutOptions.End,                   
                TextColor = Color.Gray,
                Font = Font.SystemFontOfSize(NamedSize.Micro)
            };
            // A right padding of 10 keeps Time apart from the button column.
            StackLayout sl = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand,VerticalOptions=LayoutOptions.Fill, Padding=new Thickness(0,0,10,0), Spacing = 0 };
            sl.Children.Add(Title);
            sl.Children.Add(Time);
            return sl;
        }

        View GetBottomLine()
        {
			Detail = new CPLabel()
			{
				XAlign = TextAlignment.Start,
				YAlign = TextAlignment.Center,                   
                TextColor = Color.Gray,
                Font = Font.SystemFontOfSize(NamedSize.Micro)
            };
            return Detail;
        }

        /// <summary>
        /// For Icon the setter shows the image and hides and stops the indicator; any other mode
        /// hides the image and shows a running indicator.
        /// </summary>
        public ImageLabelIconMode IconMode
        {
            get { return iconMode; }
            set
            {
                iconMode = value;
                if (value == ImageLabelIconMode.Icon)
                {
                    AI.IsVisible = false;
                    AI.IsRunning = false;
                    Image.IsVisible = true;
                }
                else
                {
                    Image.IsVisible = false;
                    AI.IsVisible = true;
                    AI.IsRunning = true;
                }
            }
        }
    }
}
